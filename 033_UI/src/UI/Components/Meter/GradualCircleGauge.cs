/*
 * Paints the gauge scale as three fixed coloured sectors instead of recolouring the meter.
 * SetStages turns three thresholds into sector angles through the calculator, laying the sectors
 * end to end from the background circle's start angle, and UpdateStages moves the boundaries while
 * keeping each sector's colour. After base loading, OnLoad copies the background circle's geometry
 * to the sectors and makes the meter spin counterclockwise. Move animates the meter without stage
 * colours.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using dalnetix.UI.Shape;

namespace dalnetix.UI.Components.Meter
{
    public sealed class GradualCircleGauge : CircleGauge
    {
        /// <summary>
        /// Hides the base identifier with one derived from this type's full name.
        /// </summary>
        public static readonly new int ID = typeof(GradualCircleGauge).FullName.GetHashCode();

        public static readonly DependencyProperty Circle1Property = DependencyProperty.Register("Circle1", typeof(CircleSector), typeof(GradualCircleGauge));
        public static readonly DependencyProperty Circle2Property = DependencyProperty.Register("Circle2", typeof(CircleSector), typeof(GradualCircleGauge));
        public static readonly DependencyProperty Circle3Property = DependencyProperty.Register("Circle3", typeof(CircleSector), typeof(GradualCircleGauge));

        public GradualCircleGauge()
        {
        }

        public GradualCircleGauge(IGaugeCalculation calculator) : base(calculator)
        {
        }

        public CircleSector Circle1
        {
            get { return (CircleSector)GetValue(Circle1Property); }
            set { SetValue(Circle1Property, value); }
        }

        public CircleSector Circle2
        {
            get { return (CircleSector)GetValue(Circle2Property); }
            set { SetValue(Circle2Property, value); }
        }

        public CircleSector Circle3
        {
            get { return (CircleSector)GetValue(Circle3Property); }
            set { SetValue(Circle3Property, value); }
        }

        /// <summary>
        /// Same guard and error handling as the base Move, but the meter keeps its colour and a
        /// rejected value sends it to the negated range, matching the counterclockwise spin.
        /// </summary>
        public override void Move(double to)
        {
            if (!IsChanging)
            {
                IsChanging = true;
                Value = to;

                try
                {
                    Target = Calculator.Calculate(to);

                    Meter.Move(Target);

                    if (UsePointer)
                    {
                        MovePointer();
                    }
                }
                catch (ArgumentException e)
                {
                    if (e.ParamName == "to")
                    {
                        Meter.Move(-Calculator.Range);
                    }
                    else
                    {
                        IsChanging = false;
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Doesn't call the base, so useStages stays false and the stage dictionary is untouched;
        /// only the first three pairs are used. Example: Circle.Angle 270, Range 270, calculated
        /// angles -200 and -110 give sectors of 70, 90 and 110 degrees, starting at the circle's
        /// start angle, 70 later and 160 later.
        /// </summary>
        public override void SetStages(params KeyValuePair<double, string>[] values)
        {
            if (values == null || values.Length < CircleGauge.StagesCount)
            {
                throw new ArgumentException("At least three stage values are required.", "values");
            }

            double startAngle = Circle.StartAngle;

            double maxAngle1 = Calculator.Calculate(values[0].Key);
            Circle1.Angle = Circle.Angle - Math.Abs(maxAngle1);
            Circle1.StartAngle = startAngle;

            double maxAngle2 = Calculator.Calculate(values[1].Key);
            double beforeAngle = Circle1.Angle;
            Circle2.Angle = Math.Abs(Math.Abs(maxAngle2) - Math.Abs(maxAngle1));
            Circle2.StartAngle = startAngle + beforeAngle;

            beforeAngle = Circle1.Angle + Circle2.Angle;
            // The third sector takes whatever range remains after the first two.
            Circle3.Angle = Calculator.Range - beforeAngle;
            Circle3.StartAngle = startAngle + beforeAngle;

            SetColor(Circle1, values[0].Value);
            SetColor(Circle2, values[1].Value);
            SetColor(Circle3, values[2].Value);
        }

        public override void UpdateStages(params double[] values)
        {
            if (values == null || values.Length < StagesCount)
            {
                throw new ArgumentException("At least three stage values are required.", "values");
            }
           
            // Each sector's current fill text is reused as its colour, so only the boundaries
            // move.
            KeyValuePair<double, string> pair1 = new KeyValuePair<double, string>(values[0], Circle1.Fill.ToString());
            KeyValuePair<double, string> pair2 = new KeyValuePair<double, string>(values[1], Circle2.Fill.ToString());
            KeyValuePair<double, string> pair3 = new KeyValuePair<double, string>(values[2], Circle3.Fill.ToString());

            SetStages(pair1, pair2, pair3);
        }

        protected override void OnInitialized(EventArgs args)
        {
            base.OnInitialized(args);

            Circle1 = CreateComponent<CircleSector>("circle1");
            Circle2 = CreateComponent<CircleSector>("circle2");
            Circle3 = CreateComponent<CircleSector>("circle3");
        }

        protected override void OnLoad(object sender, RoutedEventArgs args)
        {
            // Base loading runs first so Circle already carries the meter's geometry before it is
            // copied to the sectors.
            base.OnLoad(sender, args);

            SynchronizeCircle(Circle, Circle1);
            SynchronizeCircle(Circle, Circle2);
            SynchronizeCircle(Circle, Circle3);

            Meter.SpinDirection = SweepDirection.Counterclockwise;

            if (UsePointer)
            {
                // The pointer starts at the negated range, the same angle a rejected value sends
                // the meter to.
                Pointer.Angle = -Calculator.Range;
            }
        }

        /// <summary>
        /// Unlike Synchronize, leaves StartAngle alone because SetStages places each sector's
        /// start.
        /// </summary>
        private void SynchronizeCircle(CircleSector source, CircleSector target)
        {
            target.Diameter = source.Diameter;
            target.Radius = source.Radius;
            target.Center = source.Center;
            target.Width = source.Width;
            target.Height = source.Height;

            if (!target.HasGap)
            {
                target.HasGap = source.HasGap;
            }
            if (target.GapScale == 1)
            {
                target.GapScale = source.GapScale;
            }
        }
    }
}
