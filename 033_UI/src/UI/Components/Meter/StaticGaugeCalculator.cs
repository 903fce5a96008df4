using System;

namespace dalnetix.UI.Components.Meter
{
    /// <summary>
    /// Maps [LowerBound, UpperBound] linearly onto [0, Range] and clamps outside it. It never
    /// recalibrates.
    /// </summary>
    public class StaticGaugeCalculator : BaseGaugeCalculator
    {
        private bool isBeyondLowerBound;
        private bool isBeyondUpperBound;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticGaugeCalculator"/> class.
        /// </summary>
        /// <param name="range">The total range to cover.</param>
        /// <param name="upperBound">The upper boundary.</param>
        /// <remarks>Lower bound will be defaulted to zero.</remarks>
        public StaticGaugeCalculator(double range, double upperBound)
            : this(range, 0, upperBound)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticGaugeCalculator"/> class.
        /// </summary>
        /// <param name="range">The total range to cover.</param>
        /// <param name="lowerBound">The lower boundary.</param>
        /// <param name="upperBound">The upper boundary.</param>
        public StaticGaugeCalculator(double range, double lowerBound, double upperBound)
            : base(range, lowerBound, upperBound)
        { }

        #endregion

        #region Properties

        public override bool IsBeyondLowerBound
        {
            get { return isBeyondLowerBound; }
        }

        public override bool IsBeyondUpperBound
        {
            get { return isBeyondUpperBound; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Calculates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The specified value.</returns>
        public override double Calculate(double value)
        {
            DetectExceedance(value);

            // Example: with a range of 270 and bounds 0..100, the pitch is 2.7. A value of 50
            // gives 135, 120 gives 270 and -5 gives 0.
            return IsBeyondLowerBound ? 0
                : IsBeyondUpperBound ? Range
                : Pitch * (value - LowerBound);
        }

        /// <summary>
        /// Tries to match the scale to the <i>value</i> given.
        /// </summary>
        /// <param name="value">The scale to match.</param>
        public override void Calibrate(double value)
        {
            // There is no need to calibrate a static gauge.
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Calculates the pitch.
        /// </summary>
        protected override void CalculatePitch()
        {
            // With both bounds negative the absolute width is used. For example, bounds -10 and
            // -30 give 20. Otherwise reversed bounds give a negative delta and a negative pitch.
            double delta = LowerBound < 0 && UpperBound < 0
                ? Math.Abs(LowerBound - UpperBound) : UpperBound - LowerBound;

            // Equal bounds give a pitch of 0 instead of an infinite one.
            Pitch = (delta != 0) ? Range / delta : 0;
        }

        /// <summary>
        /// Determines whether value boundaries has been exceeded. If so it sets some variables to true;
        /// typically <see cref="IsBeyondLowerBound" /> and <see cref="IsBeyondUpperBound" />.
        /// </summary>
        protected virtual void DetectExceedance(double value)
        {
            // Strict comparisons, so values equal to a bound count as inside.
            isBeyondLowerBound = value < LowerBound;
            isBeyondUpperBound = value > UpperBound;
        }

        #endregion
    }
}
