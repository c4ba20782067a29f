/*
 * Rounds a number up or down to a power-of-ten step chosen from RoundingEnum. Each Round overload
 * funnels into Round(double, RoundingEnum). Its switch turns the enum value into a count of
 * decimal places (negative for tens) plus a direction, then hands off to RoundUp or RoundDown.
 * Decimal inputs are converted to double on the way in and back to decimal on the way out.
 */
using System;
using System.ComponentModel; // for Data Binding

namespace Alnovo.Common
{
    /// <summary>
    /// DataObject marks the class for design-time data-source tools in System.ComponentModel.
    /// </summary>
    [DataObject(true)]
    public sealed class CRounding
    {
        /// <summary>
        /// Ceiling moves toward positive infinity, so negative numbers round toward zero: -1.25 at
        /// one place gives -12.5, ceiling -12, result -1.2.
        /// </summary>
        public static double RoundUp(double dInput, int no_of_decimal)
        {
            try
            {
                if (no_of_decimal < 0)
                {
                    // Negative places mean tens or coarser and are done in double: -1 gives factor
                    // 10, and 123 becomes Ceiling(12.3) times 10, which is 130.
                    double factor = Math.Pow(10, -no_of_decimal);
                    return Math.Ceiling(dInput / factor) * factor;
                }
                // Positive places go through decimal so the decimal digits are scaled exactly:
                // 1.231 at two places becomes 123.1, ceiling 124, result 1.24. Convert.ToDecimal
                // throws OverflowException for NaN, infinity or values beyond decimal range, and
                // the catch rethrows it unchanged.
                return (double)(Math.Ceiling(Convert.ToDecimal(dInput) * (decimal)Math.Pow(10, no_of_decimal)) / (decimal)Math.Pow(10, no_of_decimal));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes places as a double and has no separate branch for negative places. -1 still works
        /// through decimal because 10 to the power -1 is 0.1: 123 times 0.1 is 12.3, floor 12,
        /// divided by 0.1 gives 120. Floor moves toward negative infinity, so -1.25 at one place
        /// becomes -1.3.
        /// </summary>
        public static double RoundDown(double dInput, double no_of_decimal)
        {
            try
            {
                return (double)(Math.Floor(Convert.ToDecimal(dInput) * (decimal)Math.Pow(10, no_of_decimal)) / (decimal)Math.Pow(10, no_of_decimal));
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        public static double Round(double dInput, int iRounding)
        {
            // The int is cast to RoundingEnum without a check, so it must follow the enum's
            // declaration order. A number naming no member falls through the switch to its
            // defaults and rounds down to a whole number.
            return Round(dInput, (RoundingEnum)iRounding);
        }

        public static decimal Round(decimal dInput, int iRounding)
        {
            // Decimal input is rounded through double, so digits beyond double precision can
            // change before rounding.
            return (decimal)Round(Convert.ToDouble(dInput), (RoundingEnum)iRounding);
        }

        public static decimal Round(decimal dInput, RoundingEnum i)
        {
            return (decimal)Round(Convert.ToDouble(dInput), i);
        }

        public static double Round(double dInput, RoundingEnum i)
        {
            // These defaults apply when no case matches: zero places, rounding down.
            int iRounding = 0;
            bool bIsRoundDown = true;
            switch (i)
            {
                case RoundingEnum.Rounding_up_to_nearest_1:
                    iRounding = 0;
                    bIsRoundDown = false;
                    break;
                case RoundingEnum.Rounding_up_to_nearest_10:
                    iRounding = -1;
                    bIsRoundDown = false;
                    break;
                case RoundingEnum.Rounding_up_to_nearest_0_1:
                    iRounding = 1;
                    bIsRoundDown = false;
                    break;
                case RoundingEnum.Rounding_up_to_nearest_0_01:
                    iRounding = 2;
                    bIsRoundDown = false;
                    break;
                case RoundingEnum.Rounding_up_to_nearest_0_001:
                    iRounding = 3;
                    bIsRoundDown = false;
                    break;
                case RoundingEnum.Rounding_up_to_nearest_0_0001:
                    iRounding = 4;
                    bIsRoundDown = false;
                    break;


                case RoundingEnum.Rounding_down_to_nearest_1:
                    iRounding = 0;
                    bIsRoundDown = true;
                    break;
                case RoundingEnum.Rounding_down_to_nearest_10:
                    iRounding = -1;
                    bIsRoundDown = true;
                    break;
                case RoundingEnum.Rounding_down_to_nearest_0_1:
                    iRounding = 1;
                    bIsRoundDown = true;
                    break;
                case RoundingEnum.Rounding_down_to_nearest_0_01:
                    iRounding = 2;
                    bIsRoundDown = true;
                    break;
                case RoundingEnum.Rounding_down_to_nearest_0_001:
                    iRounding = 3;
                    bIsRoundDown = true;
                    break;
                case RoundingEnum.Rounding_down_to_nearest_0_0001:
                    iRounding = 4;
                    bIsRoundDown = true;
                    break;
                case RoundingEnum.Rounding_down_to_nearest_0_00001:
                    iRounding = 5;
                    bIsRoundDown = true;
                    break;
                case RoundingEnum.Rounding_down_to_nearest_0_000001:
                    iRounding = 6;
                    bIsRoundDown = true;
                    break;
                case RoundingEnum.Rounding_up_to_nearest_0_00001:
                    iRounding = 5;
                    bIsRoundDown = false;
                    break;
                case RoundingEnum.Rounding_up_to_nearest_0_000001:
                    iRounding = 6;
                    bIsRoundDown = false;
                    break;
            }
            double dReturnValue;
            if (bIsRoundDown)
            {
                dReturnValue = RoundDown(dInput, iRounding);
            }
            else
            {
                dReturnValue = RoundUp(dInput, iRounding);
            }
            return dReturnValue;
        }

        /// <summary>
        /// Members take implicit values by position from 0, and the int overloads rely on them: 6
        /// is Rounding_down_to_nearest_1, and 14 and 15 are the 0.00001 and 0.000001 round-up steps
        /// placed after the round-down ones. Inserting a member shifts every later number.
        /// </summary>
        public enum RoundingEnum
        {
            Rounding_up_to_nearest_1,
            Rounding_up_to_nearest_10,
            Rounding_up_to_nearest_0_1,
            Rounding_up_to_nearest_0_01,
            Rounding_up_to_nearest_0_001,
            Rounding_up_to_nearest_0_0001,

            Rounding_down_to_nearest_1,
            Rounding_down_to_nearest_10,
            Rounding_down_to_nearest_0_1,
            Rounding_down_to_nearest_0_01,
            Rounding_down_to_nearest_0_001,
            Rounding_down_to_nearest_0_0001,
            Rounding_down_to_nearest_0_00001,
            Rounding_down_to_nearest_0_000001,
            Rounding_up_to_nearest_0_00001,
            Rounding_up_to_nearest_0_000001
        }
    }
}
