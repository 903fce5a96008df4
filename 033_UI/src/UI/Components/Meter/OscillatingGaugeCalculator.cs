namespace dalnetix.UI.Components.Meter
{
    /// <summary>
    /// Represents gauge calculator with origin on zero-center.
    /// </summary>
    public sealed class OscillatingGaugeCalculator : StaticGaugeCalculator
    {
        private double midpoint;
        private double low;
        private double high;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OscillatingGaugeCalculator"/> class
        /// using a symmetric scale (<i>lower bound</i> is <i>upper bound</i> with reversed sign)
        /// </summary>
        /// <param name="range">The total range to cover.</param>
        /// <param name="upperBound">The upper boundary.</param>
        /// <remarks>Lower bound will be set to <i>upper bound</i> with reversed sign; e.g. if upper bound is
        /// 5, lower bound will be -5.</remarks>
        public OscillatingGaugeCalculator(double range, double upperBound) : this(range, -upperBound, upperBound)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="OscillatingGaugeCalculator"/> class.
        /// </summary>
        /// <param name="range">The total range to cover.</param>
        /// <param name="lowerBound">The lower boundary.</param>
        /// <param name="upperBound">The upper boundary.</param>
        public OscillatingGaugeCalculator(double range, double lowerBound, double upperBound)
            : base(range, lowerBound, upperBound)
        {
            // Needs the bounds and Pitch already set by the base constructor.
            CalculateLimits();
        }

        #endregion

        #region Properties

        public override double LowerBound
        {
            get { return base.LowerBound; }
            set
            {
                // Low, high and midpoint depend on both bounds and Pitch, so they are recomputed
                // after each bound change.
                base.LowerBound = value;

                // Recalculamos los límites tras la actualiación
                // de la cota inferior.
                CalculateLimits();
            }
        }

        public override double UpperBound
        {
            get { return base.UpperBound; }
            set
            {
                base.UpperBound = value;

                // Recalculamos los límites tras la actualiación
                // de la cota superior.
                CalculateLimits();
            }
        }

        public double Midpoint
        {
            get { return midpoint; }
        }

        public override bool IsOscillating
        {
            get { return true; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Calculates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Specified value or limits if value has exceeded bounds.</returns>
        public override double Calculate(double value)
        {
            DetectExceedance(value);

            // Out-of-range values clamp to the limit angles instead of being scaled.
            return IsBeyondLowerBound
                   ? low
                   : IsBeyondUpperBound
                         ? high
                         : Pitch*value;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Calculates the <i>oscillation</i> limits.
        /// </summary>
        private void CalculateLimits()
        {
            // Example: with a range of 180 and bounds -20..80, the pitch is 1.8. The midpoint is
            // (144 - 36) / 2 = 54, low is -36 and high is 144. Midpoint is then exposed as -54.
            double angle = Range / 2;

            midpoint = (Pitch * UpperBound + Pitch * LowerBound)/2;
            low = -(angle - midpoint);
            high = angle + midpoint;

            // Negated after low and high have used it. OnLoad adds this value to the start angle.
            if (LowerBound < UpperBound)
                midpoint = -midpoint;
        }

        #endregion
    }
}
