/*
 * Pairs a data object with a ShouldContinue flag that stays true unless a caller sets it false.
 */
namespace Alnovo.DB.OODB
{
    public class CMatch
    {
        private object _data_obj;
        private bool _should_continue = true; // 缺省是 yes

        public CMatch() { }

        public object DataObject { get { return _data_obj; } set { _data_obj = value; } }
        public bool ShouldContinue { get { return _should_continue; } set { _should_continue = value; } }
    }
}
