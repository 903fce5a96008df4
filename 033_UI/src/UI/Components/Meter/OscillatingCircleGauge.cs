using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace dalnetix.UI.Components.Meter
{
    /// <summary>
    /// Represents a circle gauge that can change spin direction and color depending on the sign of its value.
    /// </summary>
    public sealed class OscillatingCircleGauge : CircleGauge
    {
        /// <summary>
        /// Derived from a string hash, so the value may differ between processes on runtimes that
        /// randomize string hashing.
        /// </summary>
        public static readonly int ID = typeof(OscillatingCircleGauge).FullName.GetHashCode();

        private Color negativeColor;
        private Color positiveColor;

        // Estos valores representan la aceleración del
        // componente para los valores positivos.
        private double accelerationRatio1;
        /// <summary>
        /// Captured in OnInitialized and swapped by SwitchAcceleration during the return leg.
        /// </summary>
        private double decelerationRatio1;
        /// <summary>
        /// Set when the sign flips. OnMeterMoveCompleted then runs a second move from zero to
        /// Target.
        /// </summary>
        private bool oscillate;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OscillatingCircleGauge"/> class.
        /// </summary>
        public OscillatingCircleGauge()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OscillatingCircleGauge"/> class with a custom calculator.
        /// </summary>
        /// <param name="calculator">The calculator.</param>
        public OscillatingCircleGauge(IGaugeCalculation calculator)
            : base(calculator)
        {
        }

        #endregion

        #region Properties

        public Color NegativeColor
        {
            get { return negativeColor; }
            set { negativeColor = value; }
        }

        public Color PositiveColor
        {
            get { return positiveColor; }
            set { positiveColor = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Causes the gauge to display the specified value.
        /// </summary>
        /// <param name="to">The value to move the gauge to.</param>
        public override void Move(double to)
        {
            // Calls arriving while IsChanging is set are dropped, not queued.
            if (!IsChanging)
            {
                IsChanging = true;

                try
                {
                    // Target is stored before branching so the second leg in OnMeterMoveCompleted
                    // can reach it.
                    Target = Calculator.Calculate(to);

                    // A sign change goes to zero first. A current value of zero counts as the same
                    // side, so it moves directly.
                    if (to < 0)
                    {
                        if (Value > 0)
                        {
                            oscillate = true;

                            // Forzamos una retirada a cero.
                            Meter.Move(0);
                        }
                        else
                        {
                            SwitchSpinAndColor(false);

                            Meter.Move(Target);
                        }
                    }
                    else
                    {
                        if (Value < 0)
                        {
                            oscillate = true;

                            // Forzamos una retirada a cero.
                            Meter.Move(0);
                        }
                        else
                        {
                            SwitchSpinAndColor(true);

                            Meter.Move(Target);
                        }
                    }
                }
                finally
                {
                    // In finally, so Value records the raw requested value even if Calculate
                    // throws. Later sign checks compare raw values, not angles.
                    Value = to;
                }
            }
        }

        /// <summary>
        /// Sets the stages.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <exception cref="NotImplementedException"></exception>
        public override void SetStages(params KeyValuePair<double, string>[] values)
        {
            throw new NotImplementedException("Stages are not supported.");
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Raises the <see cref="E:Initialized"/> event.
        /// </summary>
        /// <param name="args">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        protected override void OnInitialized(EventArgs args)
        {
            base.OnInitialized(args);

            // SwitchSpinAndColor casts Fill to SolidColorBrush, so a fully transparent one is
            // installed when Fill is anything else.
            if (!(Meter.Fill is SolidColorBrush))
                Meter.Fill = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));

            // Captures the original ratios before any swap can alter them.
            accelerationRatio1 = Meter.AngleAccelerationRatio;
            decelerationRatio1 = Meter.AngleDecelerationRatio;
        }

        /// <summary>
        /// Allows setting the sweep angle length after load.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(object sender, RoutedEventArgs args)
        {
            base.OnLoad(sender, args);

            // Starts at -90 degrees. An oscillating calculator shifts this by its Midpoint.
            Meter.StartAngle = -90;

            if (Calculator is OscillatingGaugeCalculator)
            {
                // Add a midpoint.
                Meter.StartAngle += (Calculator as OscillatingGaugeCalculator).Midpoint;
            }

            if (UsePointer)
            {
                Pointer.StartAngle = Meter.StartAngle;
            }
        }

        /// <summary>
        /// Core method of calculation.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnMeterMoveCompleted(object sender, EventArgs args)
        {
            // Por defecto arrancamos de forma natural.
            SwitchSpinAndColor(Target >= 0);

            // Second leg after reaching zero: acceleration and deceleration are swapped, then
            // restored on the final completion. Base completion runs only after the final leg.
            if (oscillate)
            {
                SwitchAcceleration(false);

                Meter.Move(Target);

                oscillate = false;
            }
            else
            {
                SwitchAcceleration(true);

                base.OnMeterMoveCompleted(sender, args);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Passing false swaps the two captured ratios.
        /// </summary>
        private void SwitchAcceleration(bool positive)
        {
            if (positive)
            {
                Meter.AngleAccelerationRatio = accelerationRatio1;
                Meter.AngleDecelerationRatio = decelerationRatio1;
            }
            else
            {
                Meter.AngleAccelerationRatio = decelerationRatio1;
                Meter.AngleDecelerationRatio = accelerationRatio1;
            }
        }

        /// <summary>
        /// Relies on OnInitialized having made Fill a SolidColorBrush.
        /// </summary>
        private void SwitchSpinAndColor(bool positive)
        {
            if (positive)
            {
                Meter.SpinDirection = SweepDirection.Clockwise;

                (Meter.Fill as SolidColorBrush).Color = positiveColor;
            }
            else
            {
                Meter.SpinDirection = SweepDirection.Counterclockwise;

                (Meter.Fill as SolidColorBrush).Color = negativeColor;
            }
        }

        #endregion
    }
}
