using System;

namespace dalnetix.UI.Components.Meter
{
    /// <summary>
    /// Represents a static gauge calculator with an inverted scale.
    /// </summary>
    /// <remarks>Descending counterclockwise but starting at the global maximum.</remarks>
    public class StaticInverseGaugeCalculator : StaticGaugeCalculator
    {
        /// <summary>
        /// Midpoint of the bounds, refreshed whenever either bound changes.
        /// </summary>
        private double half;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticInverseGaugeCalculator"/> class.
        /// </summary>
        /// <param name="range">The total range to cover.</param>
        /// <param name="upperBound">The upper boundary.</param>
        /// <remarks>Lower bound will be defaulted to zero.</remarks>
        public StaticInverseGaugeCalculator(double range, double upperBound)
            : this(range, 0, upperBound)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticInverseGaugeCalculator"/> class.
        /// </summary>
        /// <param name="range">The total range to cover.</param>
        /// <param name="lowerBound">The lower boundary.</param>
        /// <param name="upperBound">The upper boundary.</param>
        public StaticInverseGaugeCalculator(double range, double lowerBound, double upperBound)
            : base(range, lowerBound, upperBound)
        {
            CalculateHalf();
        }

        #endregion

        #region Properties

        public override double LowerBound
        {
            get { return base.LowerBound; }
            set
            {
                base.LowerBound = value;

                CalculateHalf();
            }
        }

        public override double UpperBound
        {
            get { return base.UpperBound; }
            set
            {
                base.UpperBound = value;

                CalculateHalf();
            }
        }

        #endregion

        #region Public Methods

        public override double Calculate(double value)
        {
            DetectExceedance(value);

            // Above the upper bound the result is 0. At or below the lower bound it is -Range.
            if (IsBeyondUpperBound) return 0;

            if (IsBeyondLowerBound || value == LowerBound) return -Range;

            // Example: with a range of 270 and bounds 0..100, the pitch is 2.7 and half is 50. A
            // value of 80 gives -(270 - 216) = -54, and 20 gives 54 - 270 = -216. Each branch
            // yields delta - Range.
            double delta = Pitch * (value - LowerBound);

            if (value > half)
            {
                return -(Range - delta);
            }
            else if (value < half)
            {
                return delta - Range;
            }

            return -delta;
        }

        #endregion

        #region Private Methods

        private void CalculateHalf()
        {
            half = (UpperBound + LowerBound) / 2;
        }

        #endregion
    }
}
