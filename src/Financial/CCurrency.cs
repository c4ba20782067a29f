/*
 * Converts between foreign and local amounts with an exchange rate expressed as local units per
 * foreign unit, rounding each result; the overloads without a rounding argument use the class
 * default.
 */
using Alnovo.Common;

namespace Alnovo.Financial
{
    public sealed class CCurrency
    {
        private const CRounding.RoundingEnum _default_rounding = CRounding.RoundingEnum.Rounding_up_to_nearest_0_0001;

        public static decimal CalcExchRate( decimal dForeign_amt, decimal dLocal_amt )
        {
            return CalcExchRate( dForeign_amt, dLocal_amt, _default_rounding );
        }
        public static decimal CalcForeginAmt( decimal dLocal_amt, decimal dExch_rate )
        {
            return CalcForeginAmt( dLocal_amt, dExch_rate, _default_rounding );
        }
        public static decimal CalcLocalAmt( decimal dForeign_amt, decimal dExch_rate )
        {
            return CalcLocalAmt( dForeign_amt, dExch_rate, _default_rounding );
        }
        /// <summary>
        /// Example: foreign 100 and local 135 give 1.35 before rounding; a zero foreign amount
        /// throws DivideByZeroException.
        /// </summary>
        public static decimal CalcExchRate( decimal dForeign_amt, decimal dLocal_amt, CRounding.RoundingEnum eRounding )
        {
            /* Important... The exchange_rate was considered as a foreign to local rate. */
            return CRounding.Round( dLocal_amt / dForeign_amt, ( int )eRounding );
        }
        /// <summary>
        /// Divides by the rate: local 135 at rate 1.35 gives foreign 100; a zero rate throws
        /// DivideByZeroException.
        /// </summary>
        public static decimal CalcForeginAmt( decimal dLocal_amt, decimal dExch_rate, CRounding.RoundingEnum eRounding )
        {
            return CRounding.Round( dLocal_amt / dExch_rate, ( int )eRounding );
        }
        
        /// <summary>
        /// Inverse of CalcForeginAmt: foreign 100 at rate 1.35 gives local 135.
        /// </summary>
        public static decimal CalcLocalAmt( decimal dForeign_amt, decimal dExch_rate, CRounding.RoundingEnum eRounding )
        {
            return CRounding.Round( dForeign_amt * dExch_rate, ( int )eRounding );
        }
    }
}
