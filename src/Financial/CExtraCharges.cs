/*
 * Computes an extra charge as a rounded percentage of an amount plus a fixed fee, optionally also
 * in foreign currency by converting each part with CCurrency.
 */
using Alnovo.Common;

namespace Alnovo.Financial
{
    public sealed class CExtraCharges
    {
        public static decimal Calculate( decimal dAmt, decimal dPercentage, decimal dFixedChargesAmt )
        {
            return Calculate( dAmt, dPercentage, dFixedChargesAmt, CRounding.RoundingEnum.Rounding_up_to_nearest_0_0001 );
        }
        public static decimal Calculate( decimal dAmt, decimal dPercentage, decimal dFixedChargesAmt, CRounding.RoundingEnum eRounding )
        {
            decimal dCharges = 0;
            // Zero or negative percentages add nothing. Example: 200 at 2.5% gives 5, plus a fixed
            // 1 gives 6; the fixed fee itself is not rounded.
            if( dPercentage > 0 )
            {
                dCharges = CRounding.Round( dAmt * ( dPercentage / 100 ), ( int )eRounding );
            }
            dCharges += dFixedChargesAmt;
            return dCharges;
        }
        public static void Calculate( decimal dAmt, decimal dPercentage, decimal dFixedChargesAmt, decimal dExch_rate, ref decimal dLocalAmt, ref decimal dForeignAmt )
        {
            Calculate( dAmt, dPercentage, dFixedChargesAmt, dExch_rate, ref dLocalAmt, ref dForeignAmt, CRounding.RoundingEnum.Rounding_up_to_nearest_0_0001 );
        }
        /// <summary>
        /// Treats dAmt and the fixed fee as local; each part is converted and rounded separately,
        /// so the foreign total can differ from converting the local total once, and a zero rate
        /// throws even with no percentage.
        /// </summary>
        public static void Calculate( decimal dAmt, decimal dPercentage, decimal dFixedChargesAmt, decimal dExch_rate, ref decimal dLocalAmt, ref decimal dForeignAmt, CRounding.RoundingEnum eRounding )
        {
            dLocalAmt = 0;
            dForeignAmt = 0;
            if( dPercentage > 0 )
            {
                decimal dCharges = CRounding.Round( dAmt * ( dPercentage / 100 ), ( int )eRounding );
                dLocalAmt = dCharges;
                dForeignAmt = CCurrency.CalcForeginAmt( dCharges, dExch_rate, eRounding );
            }
            dLocalAmt += dFixedChargesAmt;
            dForeignAmt += CCurrency.CalcForeginAmt( dFixedChargesAmt, dExch_rate, eRounding );
        }
    }
}
