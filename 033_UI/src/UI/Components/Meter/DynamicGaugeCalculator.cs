/*
 * Maps a value onto a gauge whose upper bound rescales itself. Each Calculate first calls
 * Calibrate, which multiplies or divides UpperBound by the scale factor until the value lies
 * between the decrease and increase thresholds, and then returns Pitch times the value. Set is the
 * one place that stores a new upper bound, derives both thresholds from the bound ratios and
 * recomputes the pitch, so every bound or ratio change goes through it. Each rescaling step raises
 * a change event carrying the direction flags and the scale factor. CheckBounds rejects a positive
 * lower bound.
 */
using System;

namespace dalnetix.UI.Components.Meter
{
    public class DynamicGaugeCalculator : BaseGaugeCalculator
    {
        /// <summary>
        /// With these defaults and a start boundary of 100, the scale grows once a value exceeds
        /// 100 and shrinks once a value is at or below 50.
        /// </summary>
        private const double ScaleFactorDefault = 2;
        private const double LowerBoundRatioDefault = 0.5;
        private const double UpperBoundRatioDefault = 1;

        /// <summary>
        /// Calibrate multiplies or divides the bound by this on each step. The growth loop ends
        /// only because each step enlarges the bound, which holds while this is above 1 and the
        /// bound is positive.
        /// </summary>
        private double scaleFactor;
        /// <summary>
        /// These ratios are fractions of UpperBound; Set turns them into decreaseBound and
        /// increaseBound.
        /// </summary>
        private double lowerBoundRatio;
        private double upperBoundRatio;

        /// <summary>
        /// Calibrate shrinks the scale when a value is at or below this threshold.
        /// </summary>
        private double decreaseBound;
        /// <summary>
        /// Calibrate grows the scale when a value is above this threshold.
        /// </summary>
        private double increaseBound;

        /// <summary>
        /// These flags record the direction of the most recent rescaling step. A Calibrate call
        /// that changes nothing leaves the earlier values in place.
        /// </summary>
        private bool isBeyondLowerBound;
        private bool isBeyondUpperBound;
        /// <summary>
        /// This is true only if the latest Calibrate call rescaled at least once.
        /// </summary>
        private bool calibrationChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicGaugeCalculator"/> class.
        /// </summary>
        /// <param name="range">The total range to cover.</param>
        /// <param name="startBoundary">The upper boundary.</param>
        /// <remarks>Lower bound will be defaulted to zero.</remarks>
        public DynamicGaugeCalculator(double range, double startBoundary)
            : base(range, startBoundary)
        {
            scaleFactor = ScaleFactorDefault;

            lowerBoundRatio = LowerBoundRatioDefault;
            upperBoundRatio = UpperBoundRatioDefault;

            // Set derives the thresholds and the pitch from the ratios, so the ratios must be
            // assigned before this call.
            Set(StartBoundary);
        }

        #region Properties

        public override double ScaleFactor
        {
            get { return scaleFactor; }
            set
            {
                scaleFactor = value;

                // This recomputes only the ratios. lowerBoundRatio becomes the old upper ratio
                // divided by the new factor (1 / 4 = 0.25 for a factor of 4), and upperBoundRatio
                // resets to 1. The thresholds keep their old values until Set runs again.
                SetBoundRatio();
            }
        }

        public double UpperBoundRatio
        {
            get { return upperBoundRatio; }
            set
            {
                upperBoundRatio = value;

                // Reapplying the current bound makes both thresholds follow the new ratio.
                // Validation runs afterwards, so a rejected ratio is already stored when the
                // exception is thrown.
                Set(UpperBound);

                ValidateBoundRatio();
            }
        }

        public double LowerBoundRatio
        {
            get { return lowerBoundRatio; }
            set
            {
                lowerBoundRatio = value;

                // This follows the same order as UpperBoundRatio: the thresholds are rebuilt
                // before validation runs.
                Set(UpperBound);

                ValidateBoundRatio();
            }
        }

        public override bool MayDecreaseScale
        {
            // Shrinking stops once the bound has come back down to the start boundary.
            get { return UpperBound > StartBoundary; }
        }
        public override bool MayIncreaseScale
        {
            get { return true; }
        }

        public override bool IsBeyondLowerBound
        {
            get { return isBeyondLowerBound; }
        }
        public override bool IsBeyondUpperBound
        {
            get { return isBeyondUpperBound; }
        }
        public override bool CalibrationChanged
        {
            get { return calibrationChanged; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Calculates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public override double Calculate(double value)
        {
            // Rescaling comes first so that Pitch reflects the bound chosen for this value.
            Calibrate(value);

            // A value below the lower bound returns the bound itself instead of a scaled position.
            if (value >= LowerBound)
                return Pitch * value;
            else
                return LowerBound;
        }

        /// <summary>
        /// Tries to match the scale to the <i>value</i> given.
        /// </summary>
        /// <param name="value">The scale to match.</param>
        public override void Calibrate(double value)
        {
            calibrationChanged = false;

            // A trace with the defaults and a bound of 100: the value 250 grows the bound to 200,
            // then to 400, raising two events. The shrink loop then sees that 250 is above 200 and
            // does nothing.
            while (MayIncreaseScale && value > increaseBound)
            {
                Calibrate(MeterScalingTrend.Progression);

                calibrationChanged = true;
                isBeyondLowerBound = false;
                isBeyondUpperBound = true;

                // This uses the overload that takes two flags and a scale factor, so the event's
                // bounds and BoundExceeded keep their default values.
                RaiseChange(new MeterEventArgs(isBeyondLowerBound, isBeyondUpperBound, scaleFactor));
            }

            // From a bound of 400, the value 30 shrinks the bound to 200, then to 100. It stops
            // there because MayDecreaseScale is false at the start boundary, even though 30 is
            // still below 50.
            while (MayDecreaseScale && value <= decreaseBound)
            {
                Calibrate(MeterScalingTrend.Degression);

                calibrationChanged = true;
                isBeyondLowerBound = true;
                isBeyondUpperBound = false;

                RaiseChange(new MeterEventArgs(isBeyondLowerBound, isBeyondUpperBound, scaleFactor));
            }
        }

        #endregion

        #region Private Methods

        private void Calibrate(MeterScalingTrend direction)
        {
            // Any other trend keeps the current bound, so Set only refreshes the thresholds and
            // the pitch.
            double boundary = UpperBound;

            switch (direction)
            {
                case (MeterScalingTrend.Progression):
                    boundary = UpperBound * scaleFactor;
                    break;
                case (MeterScalingTrend.Degression):
                    boundary = UpperBound / scaleFactor;
                    break;
            }
            Set(boundary);
        }

        /// <summary>
        /// Every bound change in this class passes through here. The pitch is recomputed against
        /// the new bound after both thresholds are updated.
        /// </summary>
        private void Set(double boundary)
        {
            UpperBound = boundary;

            decreaseBound = UpperBound * lowerBoundRatio;
            increaseBound = UpperBound * upperBoundRatio;

            CalculatePitch();
        }

        /// <summary>
        /// Checks the bounds.
        /// </summary>
        /// <param name="lower">The lower.</param>
        /// <param name="upper">The upper.</param>
        protected override void CheckBounds(double lower, double upper)
        {
            base.CheckBounds(lower, upper);

            // This adds to the base check: a positive lower bound is rejected here.
            if (lower > 0)
                throw new ArgumentOutOfRangeException("lowerBound", "Lower bound must be zero.");
        }

        private void SetBoundRatio()
        {
            // The old upper ratio must be read before it is reset to 1.
            lowerBoundRatio = upperBoundRatio / scaleFactor;
            upperBoundRatio = 1;
        }

        private void ValidateBoundRatio()
        {
            // The check passes when the upper ratio is at least 1 and the lower ratio is no more
            // than upper divided by the factor. For example, factor 2 with ratios 1 and 0.5
            // passes.
            if (upperBoundRatio >= 1)
                if (lowerBoundRatio <= upperBoundRatio / scaleFactor)
                {
                    return;
                }

            // Otherwise the ratios are rejected only for factors above 2. Factor 2 with a lower
            // ratio of 0.6 is accepted, while factor 3 with 0.5 (above 1/3) throws.
            if (scaleFactor > 2)
            {
                throw new ArgumentOutOfRangeException("LowerBoundRatio", lowerBoundRatio, "Invalid bound ratio!");
            }
        }
        #endregion
    }
}
