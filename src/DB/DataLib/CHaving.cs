namespace Alnovo.DB.DataLib {
    /// <summary>
    /// HAVING conditions, which take the same form as WHERE conditions.
    /// </summary>
    public class CHaving : CWhereFields {
        public CHaving() {
        }
    } //end class CHaving
} //end namespace
