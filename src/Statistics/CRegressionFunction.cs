/*
 * Fits a least-squares straight line y = a + b·x to the x/y points held in the list itself, then
 * derives predictions, bounds and spread figures from it. Plain sums and means feed the centred
 * sums Sxx, Sxy and Syy, which give the slope, then the intercept, which CalculateY, CalculateX,
 * the bound helpers and ToString all use. Each aggregate is cached in a field the first time it is
 * computed, and a field holding zero counts as not yet computed. Only Clear resets these caches,
 * so all points should be added before any result is read, or Clear used to start over.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Alnovo.Statistics
{
    /// <summary>
    /// Simple Linear Regression function class.
    /// 
    /// </summary>
    public class CRegressionFunction : List<CRegressionFunction.Data>
    {

        /// <summary>
        /// Result caches shared by the getters below; a stored zero is treated as empty, so a
        /// result that really is zero is recomputed on every call.
        /// </summary>
        private decimal _x_mean = 0;
        private decimal _y_mean = 0;
        private decimal _std_xy = 0;
        private decimal _std_xx = 0;
        private decimal _std_yy = 0;
        private decimal _slope = 0;
        private decimal _intercept = 0;
        private decimal _x_sum = 0;
        private decimal _y_sum = 0;
        private decimal _xy_sum = 0;
        private decimal _xx_sum = 0;
        private decimal _yy_sum = 0;
        /// <summary>
        /// These two hold the same sums as _xx_sum and _yy_sum but are filled by their own getters,
        /// so either pair may be set independently.
        /// </summary>
        private decimal _sum_x_square = 0;
        private decimal _sum_y_square = 0;

        public CRegressionFunction()
        {

        }

        /// <summary>
        /// Used as the sample points (1,2), (2,4), (3,5) in the examples below, the sum of x is 6.
        /// </summary>
        public decimal GetSumX()
        {
            if ( _x_sum != 0 )
                return _x_sum;

            decimal sum = 0;
            foreach (var data in this)
            {
                sum = sum + data.x;
            }
            _x_sum = sum;
            return sum;
        }

        /// <summary>
        /// Computes Σx², the same value as GetSumXX, but caches it in its own field.
        /// </summary>
        public decimal GetSumXSquare()
        {
            if ( this._sum_x_square != 0 )
            {
                return this._sum_x_square;
            }
            decimal sum = 0;
            foreach (var data in this)
            {
                sum = sum + (data.x * data.x);
            }
            this._sum_x_square = sum;
            return sum;    
        }

        public decimal GetSumYSquare()
        {
            if ( this._sum_y_square != 0 )
            {
                return this._sum_y_square;
            }
            decimal sum = 0;
            foreach (var data in this)
            {
                sum = sum + (data.y * data.y);
            }
            this._sum_y_square = sum;
            return sum;    
        }

        public decimal GetSumXY()
        {
            if (this._xy_sum != 0)
                return this._xy_sum;

            decimal sum = 0;
            foreach ( var data in this )
            {
                sum = sum + (data.x * data.y);
            }
            this._xy_sum = sum;
            return sum;
        }

        public decimal GetSumXX()
        {
            if (this._xx_sum != 0)
                return this._xx_sum;

            decimal sum = 0;
            foreach (var data in this)
            {
                sum = sum + (data.x * data.x);
            }
            this._xx_sum = sum;
            return sum;
        }
        
        public decimal GetSumYY()
        {
            if (this._yy_sum != 0)
                return this._yy_sum;

            decimal sum = 0;
            foreach (var data in this)
            {
                sum = sum + (data.y * data.y);
            }
            this._yy_sum = sum;
            return sum;
        }

        /// <summary>
        /// An empty list yields 0 instead of dividing by zero; for the sample points the mean of x
        /// is 6 / 3 = 2 and the mean of y is 11 / 3 ≈ 3.667.
        /// </summary>
        public decimal GetMeanX()
        {
            if ( _x_mean != 0 )
                return _x_mean;

            var sum = GetSumX();
            decimal mean = 0;

            if (this.Count > 0)
            {
                mean = sum / this.Count;
            }
            _x_mean = mean;
            return mean;
        }

        public decimal GetSumY()
        {
            if ( this._y_sum != 0 )
                return this._y_sum;

            decimal sum = 0;
            foreach (var data in this)
            {
                sum = sum + data.y;
            }
            _y_sum = sum;
            return sum;
        }

        public decimal GetMeanY()
        {
            if ( _y_mean != 0 )
                return _y_mean;

            var sum = GetSumY();
            decimal mean = 0;

            if (this.Count > 0)
            {
                mean = sum / this.Count;
            }
            _y_mean = mean;
            return mean;
        }

        /// <summary>
        /// Sums the centred cross products Σ(x − x̄)(y − ȳ); for the sample points this is
        /// (−1)(−1.667) + 0 + (1)(1.333) = 3.
        /// </summary>
        private decimal GetStdXY()
        {
            if ( _std_xy != 0 )
                return _std_xy;
            decimal sum = 0;
            foreach (var data in this)
            {
                sum = sum + ((data.x - GetMeanX()) * (data.y - GetMeanY()));
            }
            _std_xy = sum;
            return sum;
        }
 
        /// <summary>
        /// Sums Σ(x − x̄)²; each term is squared through Math.Pow on double, so it carries double
        /// precision back into decimal. The sample points give 1 + 0 + 1 = 2.
        /// </summary>
        private decimal GetStdXX()
        {
            if ( _std_xx != 0 )
                return _std_xx;
            decimal sum = 0;
            foreach (var data in this)
            {
                sum = sum + (decimal)Math.Pow((double)(data.x - GetMeanX()), 2);
            }
            _std_xx = sum;
            return sum;
        }

        /// <summary>
        /// Sums Σ(y − ȳ)² with the mean read once before the loop; the sample points give about
        /// 2.778 + 0.111 + 1.778 = 4.667.
        /// </summary>
        private decimal GetStdYY()
        {
            if ( _std_yy != 0 )
                return _std_yy;
            decimal sum = 0;
            decimal y_mean = this.GetMeanY();

            foreach (var data in this)
            { 
                sum = sum + (decimal)Math.Pow((double)(data.y - y_mean), 2);
            }

            _std_yy = sum;

            return sum;
        }

        /// <summary>
        /// Slope is Sxy / Sxx, for example 3 / 2 = 1.5; when every x is equal Sxx is 0 and the
        /// slope stays 0 rather than dividing by zero.
        /// </summary>
        public decimal GetSlope()
        {
            if ( _slope != 0 )
                return _slope;
            decimal slope = 0;
            decimal xx = GetStdXX();
            if (xx != 0)
            {
                slope = (GetStdXY() / xx);
            }

            _slope = slope;

            return slope;
        }

        /// <summary>
        /// The line passes through the mean point, so a = ȳ − b·x̄, for example 3.667 − 1.5 × 2 ≈
        /// 0.667.
        /// </summary>
        public decimal GetIntercept()
        {
            if ( _intercept != 0 )
                return _intercept;

            decimal ret = GetMeanY() - (GetSlope() * GetMeanX());
            _intercept = ret;
            return ret; 
        }

        public decimal CalculateY(decimal x)
        {
            decimal ret = GetIntercept() + (GetSlope() * x);
            return ret;
        }

        /// <summary>
        /// Inverts the fitted line; a zero slope means a horizontal line with no single x, and the
        /// method then returns 0.
        /// </summary>
        public decimal CalculateX(decimal y)
        {
            decimal ret = 0;
            decimal slope = GetSlope();
            if (slope != 0)
            {
                ret = (y - GetIntercept()) / slope;
            }
            return ret;
        }

        /// <summary>
        /// The first point seeds the running minimum, so lists of only negative values work; an
        /// empty list returns 0. The other three extreme getters follow the same pattern.
        /// </summary>
        public decimal GetMinX()
        {
            bool first = true;
            decimal min_x = 0;

            foreach (var data in this)
            {
                if (first)
                {
                    first = false;
                    min_x = data.x;
                }
                else if (data.x < min_x)
                {
                    min_x = data.x;
                }
            }//foreach

            return min_x;

        }

        public decimal GetMinY()
        {
            bool first = true;
            decimal min_y = 0;

            foreach (var data in this)
            {
                if (first)
                {
                    first = false;
                    min_y = data.y;
                }
                else if (data.y < min_y)
                {
                    min_y = data.y;
                }
            }//foreach

            return min_y;
        }

        public decimal GetMaxX()
        {
            bool first = true;
            decimal max_x = 0;

            foreach (var data in this)
            {
                if (first)
                {
                    first = false;
                    max_x = data.x;
                }
                else if (data.x > max_x)
                {
                    max_x = data.x;
                }
            }//foreach

            return max_x;
        }

        public decimal GetMaxY()
        {
            bool first = true;
            decimal max_y = 0;

            foreach (var data in this)
            {
                if (first)
                {
                    first = false;
                    max_y = data.y;
                }
                else if (data.y > max_y)
                {
                    max_y = data.y;
                }
            }//foreach

            return max_y;
        }


        #region x and y coordinates structure

        /// <summary>
        /// Encapsulate x and y coordinates
        /// </summary>
        public struct Data
        {
            /// <summary>
            /// Hiding the backing fields leaves only the x and y properties visible in the
            /// debugger.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            decimal _x;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            decimal _y;

            /// <summary>
            /// Data is a value type, so each Add into the list stores its own copy.
            /// </summary>
            public Data(decimal px, decimal py)
            {
                _x = px;
                _y = py;
            }

            public decimal x
            {
                [DebuggerHidden] 
                get
                {
                    return this._x;
                }
                [DebuggerHidden] 
                set
                {
                    this._x = value;
                }
            }

            public decimal y
            {
                [DebuggerHidden] 
                get
                {
                    return this._y;
                }
                [DebuggerHidden] 
                set
                {
                    this._y = value;
                }
            }

            public override string ToString()
            {
                return String.Format("x={0}, y={1}", _x, _y);
            }
        }

        #endregion

        /// <summary>
        /// The slope sign picks "+" or "−" and the absolute slope is printed, so slope −1.5 with
        /// intercept 2 reads "y = 2 - 1.5x", and slope 0 with intercept 2 reads "y = 2".
        /// </summary>
        public override string ToString()
        {
            // A zero intercept is left out of the text.
            if (GetIntercept() != 0)
            { 
                if (GetSlope() > 0)
                { 
                    return string.Format("y = {0} + {1}x", GetIntercept(), GetSlope());
                }
                else if (GetSlope() < 0)
                {
                    return string.Format("y = {0} - {1}x", GetIntercept(), Math.Abs(GetSlope()));
                }
                else
                { 
                    return string.Format("y = {0}", GetIntercept());
                }
            }
            else
            {
                return string.Format("y = {1}x", GetIntercept(), GetSlope());
            }
        }

        /// <summary>
        /// Derive two points of the regression line,
        /// the point with lowest x and y as well as point with highest x and y
        /// </summary>
        public CRegressionFunction GetRegressLine()
        {
            // Both endpoints are computed on the fitted line at the smallest and largest x, giving
            // a two-point segment across the data range; the sample points give (1, 2.167) and (3,
            // 5.167).
            var line = new CRegressionFunction();
            var data = new Data(0, 0);
            data.x = this.GetMinX();
            data.y = this.CalculateY(data.x);
            // Because Add stores a copy of the struct, replacing data below does not alter this
            // first point.
            line.Add(data);

            //
            // Get bigger    
            //
            data = new Data();
            data.x = this.GetMaxX();
            data.y = this.CalculateY(data.x);
            line.Add(data);

            this.CalcStdDeviation();  
            this.CalcStdError();
            return line;
        }

        /// <summary>
        /// Clear all sum and returns the list in initial form
        /// </summary>
        public new void Clear()
        {
            // This method hides List.Clear with new, so Clear called through a List<Data>
            // reference clears the points but keeps the caches; every cache field must be reset
            // here.
            base.Clear();
            this._intercept = 0;
            this._slope = 0;
            this._std_xx = 0;
            this._std_xy = 0;
            this._std_yy = 0;
            this._x_mean = 0;
            this._y_mean = 0;
            this._x_sum = 0;
            this._y_sum = 0;
            this._xy_sum = 0;
            this._xx_sum = 0;
            this._yy_sum = 0;
            this._sum_x_square = 0;
            this._sum_y_square = 0;  
            this._std_deviation = 0;
        }

        private decimal _std_deviation = 0;
        /// <summary>
        /// Sample standard deviation of x with an n − 1 divisor; the sample x values 1, 2, 3 give
        /// √(2 / 2) = 1. With fewer than two points, or once a nonzero value is cached, the stored
        /// field is returned instead.
        /// </summary>
        public decimal CalcStdDeviation()
        {
            decimal std_dev = 0;

            decimal mean = this.GetMeanX();
            int std_deviation_val = this.Count - 1;
            if ( this._std_deviation == 0 && std_deviation_val > 0 )
            {
                foreach ( var item in this )
                {
                    std_dev = std_dev + ( ( item.x - mean ) * ( item.x - mean ) );
                }
                std_dev = std_dev * 1 / ( std_deviation_val );
                if ( std_dev != 0 )
                {
                    std_dev = (decimal) Math.Sqrt ( ( double ) std_dev );
                }
                this._std_deviation = std_dev;
            }
            else
            {
                std_dev = this._std_deviation;
            }
            return std_dev; 
        }

        /// <summary>
        /// Standard error of the estimate, √(RSS / (n − 2)) with RSS = Syy − Sxy² / Sxx. The value
        /// is not cached, although the centred sums it reads are.
        /// </summary>
        public decimal CalcStdError()
        {
            decimal std_err = 0;
            if (this.Count > 0)
            {
                double syy = (double) this.GetStdYY();
                double sxy = (double) this.GetStdXY();
                double sxx = (double) this.GetStdXX();

                double rss_values = 0;

                if ( sxx > 0 )
                {
                    // Rounding can push the difference slightly below zero, so it is clamped at 0
                    // before the square root; the sample points give 4.667 − 9 / 2 ≈ 0.167.
                    rss_values = Math.Max ( 0.0, syy - Math.Pow ( sxy, 2 ) / sxx );
                }

                // Fewer than three points leave no degrees of freedom and return 0; the sample
                // gives √(0.167 / 1) ≈ 0.408.
                var std_err_val = this.Count - 2;
                if (std_err_val > 0)
                {
                    std_err = ( decimal ) Math.Sqrt ( rss_values / ( std_err_val ) );
                }
            }
            return std_err;
        }

        /// <summary>
        /// Shifts the fitted y by a whole number of standard errors, for example at x = 2 with 2
        /// errors 3.667 + 2 × 0.408 ≈ 4.483; the lower bound subtracts the same amount.
        /// </summary>
        public decimal CalculateYForUpperBound(decimal x, int no_of_std_err)
        {
            decimal y = this.CalculateY(x);
            decimal y_upper_bound = y + this.CalcStdError() * no_of_std_err;
            return y_upper_bound;
        }

        public decimal CalculateYForLowerBound(decimal x, int no_of_std_err)
        {
            decimal y = this.CalculateY(x);
            decimal y_upper_bound = y - this.CalcStdError() * no_of_std_err;
            return y_upper_bound;
        }

        /// <param name="pct">Pass 70 to mean 70%, Pass 10 to mean 10%</param>
        public decimal CalculateYForTargetLine(decimal x, int pct)
        {
            decimal y = this.CalculateY(x);
            // The 100.0m literal makes the division decimal, so 70 becomes 0.7 rather than integer
            // 0; pct 70 scales y by 0.3, 100 gives 0 and values above 100 change the sign.
            decimal y_target_line = y * (1 - (pct / 100.0m));
            return y_target_line;
        }

        /// <summary>
        /// 97.5% of the distribution is above a Z-score of 1.96
        /// </summary>
        public static readonly decimal DISTRIBUTION_97_PERCENTILE = 1.96m;
    }
}
