/*
 * CQueryParamBase is a base for query parameter objects that carry the active-records flag.
 * CGetValue is a base whose subclasses override GetValue. Every typed getter calls it and converts
 * the result through the matching CFuncs converter.
 */
using System;

namespace Alnovo.Common
{
    public class CQueryParamBase
    {
        public CQueryParamBase() { }

        public bool show_active_rec_only { get; set; }
    }

    public class CGetValue
    {
        public virtual object GetValue()
        {
            // The base returns an empty string, so in a subclass that does not override this, each
            // getter returns the CFuncs conversion of an empty string.
            object o = string.Empty;
            return o;
        }

        public int GetValueToInt()
        {
            int i = CFuncs.ToInt(GetValue());
            return i;
        }

        public long GetValueToLong()
        {
            long i = CFuncs.ToLong(GetValue());
            return i;
        }

        public string GetValueToStr()
        {
            string o = CFuncs.ToStr(GetValue());
            return o;
        }

        public DateTime GetValueToDate()
        {
            DateTime i = CFuncs.ToDate(GetValue());
            return i;
        }

        public Guid GetValueToGuid()
        {
            Guid i = CFuncs.ToGuid(GetValue());
            return i;
        }

        public double GetValueToDouble()
        {
            double i = CFuncs.ToDouble(GetValue());
            return i;
        }

        /// <summary>
        /// Calls the same CFuncs.ToDbl as GetValueToDecimal and returns a decimal, not a double;
        /// GetValueToDouble is the one that returns double.
        /// </summary>
        public decimal GetValueToDbl()
        {
            decimal i = CFuncs.ToDbl(GetValue());
            return i;
        }

        public decimal GetValueToDecimal()
        {
            decimal i = CFuncs.ToDbl(GetValue());
            return i;
        }

    }
}
