/*
 * Holds the start and end positions and text of one extracted substring, and keeps the previous
 * end position so a repeated search can continue after the last match.
 */
namespace Alnovo.Common
{
    public class CExtractStringResult
    {
        public int prev_pos2
        {
            get;
            private set;
        }

        public int pos1
        {
            get;
            set;
        }


        public int pos2
        {
            get;
            set;
        }

        public string str
        {
            get;
            set;
        }

        public void Clear()
        {
            // pos2 is saved before the reset so the next search can resume after it; ClearAll then
            // rewinds that saved value to 0.
            prev_pos2 = pos2;
            pos1 = -1;
            pos2 = -1;
            str = string.Empty;
        }

        public void ClearAll()
        {
            Clear();
            prev_pos2 = 0;
        }

        public bool HasResult()
        {
            // After Clear both positions are -1, so this is false until a match sets pos1 to 0 or
            // more and pos2 above 0.
            return pos1 >= 0 && pos2 > 0;
        }

        public bool NoResult()
        {
            return !HasResult();
        }

        public void UpdatePos2(int new_pos2)
        {
            pos2 = new_pos2;
            if (pos2 < 0)
            {
                pos2 = 0;
            }
        }
    }
}
