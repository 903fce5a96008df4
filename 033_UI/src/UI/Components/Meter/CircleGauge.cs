/*
 * Drives a WPF gauge drawn from circle sectors: a background sector, a movable meter sector whose
 * sweep angle shows the current value, and an optional peak-hold pointer. It also manages a value
 * label, bound labels and a state area for out-of-bounds icons. OnInitialized takes named children
 * declared in markup or creates them, then sets up an IGaugeCalculation that maps values to
 * angles. OnLoad copies the meter's geometry to the other sectors and subscribes to calculator and
 * meter events. Move animates the meter and refuses further calls until the meter reports
 * completion, while Shift sets the angle at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using dalnetix.UI.Shape;

namespace dalnetix.UI.Components.Meter
{
    public class CircleGauge : Grid, ICircleGauge, IGauge
    {
        /// <summary>
        /// Identifier derived from the hash of the type's full name; subclasses hide it with their
        /// own.
        /// </summary>
        public static readonly int ID = typeof(CircleGauge).FullName.GetHashCode();

        public static readonly DependencyProperty CircleProperty = DependencyProperty.Register("Circle", typeof(CircleSector), typeof(CircleGauge));
        public static readonly DependencyProperty MeterProperty = DependencyProperty.Register("Meter", typeof(MovableCircleSector), typeof(CircleGauge));
        public static readonly DependencyProperty PointerProperty = DependencyProperty.Register("Pointer", typeof(MovableCircleSector), typeof(CircleGauge));

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(TextBlock), typeof(CircleGauge));
        public static readonly DependencyProperty UnitLabelProperty = DependencyProperty.Register("UnitLabel", typeof(TextBlock), typeof(CircleGauge));
        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(string), typeof(CircleGauge));
        public static readonly DependencyProperty DatumFormatProperty = DependencyProperty.Register("DatumFormat", typeof(string), typeof(CircleGauge));

        /// <summary>
        /// Changes after loading re-run Update, which applies bound-label visibility; the labels
        /// themselves are created in OnInitialized only if this is true then.
        /// </summary>
        public static readonly DependencyProperty BoundLabelsVisibleProperty = DependencyProperty.Register("BoundLabelsVisible", typeof(bool),
            typeof(CircleGauge), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnDependencyPropertyChanged));
        public static readonly DependencyProperty LowerBoundLabelProperty = DependencyProperty.Register("LowerBoundLabel", typeof(TextBlock), typeof(CircleGauge));
        public static readonly DependencyProperty UpperBoundLabelProperty = DependencyProperty.Register("UpperBoundLabel", typeof(TextBlock), typeof(CircleGauge));

        /// <summary>
        /// Also routed to Update, which only touches bound-label visibility; the state area itself
        /// is created only in OnInitialized when this is true.
        /// </summary>
        public static readonly DependencyProperty UseStateAreaProperty = DependencyProperty.Register("UseStateArea", typeof(bool),
            typeof(CircleGauge), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnDependencyPropertyChanged));
        public static readonly DependencyProperty StateIcon1Property = DependencyProperty.Register("StateIcon1", typeof(string), typeof(CircleGauge));
        public static readonly DependencyProperty StateIcon2Property = DependencyProperty.Register("StateIcon2", typeof(string), typeof(CircleGauge));

        /// <summary>
        /// Given to an injected calculator as its StartBoundary in OnInitialized.
        /// </summary>
        protected const int DefaultStartBoundary = 250;
        /// <summary>
        /// Number of pointer updates at or under the peak tolerated before the pointer drops to the
        /// current value; see MovePointer.
        /// </summary>
        protected const byte DefaultBelowPeakThreshold = 3;
        /// <summary>
        /// Minimum number of stage values every SetStages and UpdateStages overload demands.
        /// </summary>
        protected const byte StagesCount = 3;

        /// <summary>
        /// Culture captured at construction, used for the value label and the bound labels.
        /// </summary>
        private IFormatProvider formatProvider;

        /// <summary>
        /// Two slots: index 0 is shown when the calculator reports a lower-bound breach, index 1
        /// for an upper-bound breach.
        /// </summary>
        private Canvas[] stateAreaIcons;
        private Viewbox stateArea;

        private IGaugeCalculation calculator;
        /// <summary>
        /// Stage thresholds mapped to meter colours; GetColor and UpdateStages read them in the
        /// dictionary's enumeration order.
        /// </summary>
        private Dictionary<double, Color> stages;
        /// <summary>
        /// peak is the value the pointer currently marks, target the last angle computed by Move,
        /// value the last value passed to Move or Shift.
        /// </summary>
        private double peak, target, value;
        private byte belowPeakCounter, belowPeakThreshold;
        /// <summary>
        /// isLoaded holds back property-change callbacks until OnLoad has run.
        /// </summary>
        private bool isLoaded, usePointer, useStages, scaleStages;
        /// <summary>
        /// Set by Move and cleared in OnMeterMoveCompleted, so it blocks new moves while an
        /// animation runs.
        /// </summary>
        private volatile bool changing;

        public CircleGauge()
        {
            stateAreaIcons = new Canvas[2];

            formatProvider = System.Globalization.NumberFormatInfo.CurrentInfo;
            belowPeakThreshold = CircleGauge.DefaultBelowPeakThreshold;

            // Event wiring to the calculator and meter happens in these handlers, so subscriptions
            // exist only while the control is loaded.
            Loaded += OnLoad;
            Unloaded += OnUnload;
        }

        public CircleGauge(IGaugeCalculation calculator) : this()
        {
            // Assigns the field directly, bypassing the Calculator setter, so peak stays 0 here.
            this.calculator = calculator;
        }

        /// <summary>
        /// Static metadata callback; hands over to the instance only after OnLoad has set isLoaded.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            CircleGauge gauge = sender as CircleGauge;
            if (gauge != null && gauge.isLoaded)
            {
                gauge.OnDependencyPropertyChanged(args);
            }
        }

        private void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            Update();
        }

        public CircleSector Circle
        {
            get { return (CircleSector)GetValue(CircleProperty); }
            set { SetValue(CircleProperty, value); }
        }

        public MovableCircleSector Meter
        {
            get { return (MovableCircleSector)GetValue(MeterProperty); }
            set { SetValue(MeterProperty, value); }
        }

        public MovableCircleSector Pointer
        {
            get { return (MovableCircleSector)GetValue(PointerProperty); }
            set { SetValue(PointerProperty, value); }
        }

        public IGaugeCalculation Calculator
        {
            get { return calculator; }
            set
            {
                calculator = value;
                // Resets the peak to the new lower bound, or 0 without a calculator, so the
                // pointer starts from the bottom of the new scale.
                peak = (calculator != null) ? calculator.LowerBound : 0;
            }
        }

        public TextBlock Label
        {
            get { return (TextBlock)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public TextBlock UnitLabel
        {
            get { return (TextBlock)GetValue(UnitLabelProperty); }
            set { SetValue(UnitLabelProperty, value); }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public string DatumFormat
        {
            get { return (string)GetValue(DatumFormatProperty); }
            set { SetValue(DatumFormatProperty, value); }
        }

        public bool BoundLabelsVisible
        {
            get { return (bool)GetValue(BoundLabelsVisibleProperty); }
            set { SetValue(BoundLabelsVisibleProperty, value); }
        }

        public TextBlock LowerBoundLabel
        {
            get { return (TextBlock)GetValue(LowerBoundLabelProperty); }
            set { SetValue(LowerBoundLabelProperty, value); }
        }

        public TextBlock UpperBoundLabel
        {
            get { return (TextBlock)GetValue(UpperBoundLabelProperty); }
            set { SetValue(UpperBoundLabelProperty, value); }
        }

        /// <summary>
        /// Exposes the array itself, so callers fill its two slots to supply the icons the state
        /// area shows.
        /// </summary>
        public Canvas[] StateAreaIcons
        {
            get { return stateAreaIcons; }
        }

        public Viewbox StateArea
        {
            get { return stateArea; }
        }

        public bool UseStateArea
        {
            get { return (bool)GetValue(UseStateAreaProperty); }
            set { SetValue(UseStateAreaProperty, value); }
        }

        public string StateIcon1
        {
            get { return (string)GetValue(StateIcon1Property); }
            set { SetValue(StateIcon1Property, value); }
        }

        public string StateIcon2
        {
            get { return (string)GetValue(StateIcon2Property); }
            set { SetValue(StateIcon2Property, value); }
        }

        /// <summary>
        /// Set only by the KeyValuePair overload of SetStages; nothing in this class clears it.
        /// </summary>
        public bool UseStages
        {
            get { return useStages; }
        }

        /// <summary>
        /// When true, a DynamicGaugeCalculator's recalibration also rescales the stage thresholds;
        /// a static calculator rescales them regardless.
        /// </summary>
        public bool ScaleStages
        {
            get { return scaleStages; }
            set { scaleStages = value; }
        }

        /// <summary>
        /// Read in OnInitialized to decide whether a pointer is created, so set it before
        /// initialization; OnLoad forces it false when no pointer exists.
        /// </summary>
        public bool UsePointer
        {
            get { return usePointer; }
            set { usePointer = value; }
        }

        public byte BelowPeakThreshold
        {
            get { return belowPeakThreshold; }
            set { belowPeakThreshold = value; }
        }

        /// <summary>
        /// True while a Move animation is pending; subclasses set it through the protected setter.
        /// </summary>
        public bool IsChanging
        {
            get { return changing; }
            protected set { changing = value; }
        }

        protected double Target
        {
            get { return target; }
            set { target = value; }
        }

        protected double Value
        {
            get { return value; }
            set { this.value = value; }
        }

        protected Dictionary<double, Color> Stages
        {
            get { return stages; }
        }

        public double[] GetStages()
        {
            // Keys only, in enumeration order; null before any stages are set.
            return (stages == null) ? null : stages.Keys.ToArray();
        }

        /// <summary>
        /// Every threshold gets the text of a default Color, so the resulting stages all carry that
        /// same colour.
        /// </summary>
        public virtual void SetStages(params double[] values)
        {
            if (values == null || values.Length < CircleGauge.StagesCount)
            {
                throw new ArgumentException("At least three stage values are required.", "values");
            }

            KeyValuePair<double, string>[] pairs = new KeyValuePair<double, string>[values.Length];
            for (int i = 0; i < values.Length; ++i)
            {
                pairs[i] = new KeyValuePair<double, string>(values[i], new Color().ToString());
            }

            SetStages(pairs);
        }

        /// <summary>
        /// Adds or overwrites entries without clearing existing ones, so repeated calls accumulate
        /// thresholds, and a duplicate key keeps the last colour given. Colour text goes through
        /// ColorConverter, which throws on text it can't parse.
        /// </summary>
        public virtual void SetStages(params KeyValuePair<double, string>[] values)
        {
            if (values == null || values.Length < CircleGauge.StagesCount)
            {
                throw new ArgumentException("At least three stage values are required.", "values");
            }

            if (stages == null)
            {
                stages = new Dictionary<double, Color>(CircleGauge.StagesCount);
            }

            foreach (KeyValuePair<double, string> pair in values)
            {
                stages[pair.Key] = (Color)ColorConverter.ConvertFromString(pair.Value);
            }

            useStages = true;
        }

        /// <summary>
        /// Replaces thresholds by position while keeping colours: the i-th existing colour gets
        /// values[i]. Does nothing without stages or with fewer values than stages. Example: {30:
        /// green, 70: yellow, 100: red} with (40, 80, 120) gives {40: green, 80: yellow, 120: red}.
        /// </summary>
        public virtual void UpdateStages(params double[] values)
        {
            if (values == null || values.Length < CircleGauge.StagesCount)
            {
                throw new ArgumentException("At least three stage values are required.", "values");
            }

            if (stages != null)
            {
                // Keys and colours are snapshotted before Clear because the dictionary is rebuilt
                // in place; equal new values collapse into one entry.
                double[] keys = stages.Keys.ToArray();
                Color[] colors = stages.Values.ToArray();

                if (keys != null && keys.Length >= CircleGauge.StagesCount && values.Length >= keys.Length)
                {
                    stages.Clear();

                    for (int i = 0; i < keys.Length; ++i)
                    {
                        stages[values[i]] = colors[i];
                    }
                }
            }
        }

        /// <summary>
        /// Components are resolved before the calculator is configured because the range is derived
        /// from Meter.StartAngle.
        /// </summary>
        protected override void OnInitialized(EventArgs args)
        {
            base.OnInitialized(args);

            // CreateComponent reuses a child named in markup or creates a bare one, so these
            // properties end up non-null.
            Circle = CreateComponent<CircleSector>("circle");
            Meter = CreateComponent<MovableCircleSector>("meter");
            Label = CreateComponent<TextBlock>("label");
            UnitLabel = CreateComponent<TextBlock>("unitLabel");

            if (calculator == null)
            {
                // Without an injected calculator, a StaticGaugeCalculator is built with 180, 0 and
                // 100, and the meter's start angle is not consulted.
                calculator = new StaticGaugeCalculator(180, 0, 100);
            }
            else
            {
                // Range is twice the start angle's magnitude minus 180: StartAngle -225 gives 225
                // + 225 - 180 = 270 degrees.
                double angle = Math.Abs(Meter.StartAngle); 
                double range = angle + angle - 180;

                calculator.StartBoundary = CircleGauge.DefaultStartBoundary;
                calculator.Range = range;
            }

            // usePointer must already be true here; setting it later leaves Pointer null, and
            // OnLoad then turns the feature off.
            if (usePointer)
            {
                Pointer = CreateComponent<MovableCircleSector>("pointer");
            }

            // Defaults to the standard numeric format, e.g. 1234.5 shows as 1,234.50 under an
            // en-US culture.
            if (string.IsNullOrEmpty(DatumFormat))
            {
                DatumFormat = "N";
            }

            // Bound labels and the state area exist only if enabled at initialization, though
            // UpdateBoundLabels can still create the labels later.
            if (BoundLabelsVisible)
            {
                LowerBoundLabel = CreateComponent<TextBlock>("lowerBoundLabel");
                UpperBoundLabel = CreateComponent<TextBlock>("upperBoundLabel");
            }

            if (UseStateArea)
            {
                stateArea = CreateComponent<Viewbox>("stateArea");
            }
        }

        /// <summary>
        /// Both overrides forward to Grid, so the visual children are exactly the panel's Children.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return base.GetVisualChild(index);
        }

        protected override int VisualChildrenCount
        {
            get { return base.VisualChildrenCount; }
        }

        /// <summary>
        /// Jumps the meter to the value's angle without animation, ignoring the changing guard and
        /// the pointer. With stages on, the brush is cloned, recoloured and reassigned, so a frozen
        /// or shared brush is never modified in place.
        /// </summary>
        public virtual void Shift(double to)
        {
            value = to;

            try
            {
                Meter.Angle = calculator.Calculate(to);

                if (useStages)
                {
                    var brush = Meter.Fill as SolidColorBrush;
                    if (brush != null)
                    {
                        var clone = brush.CloneCurrentValue();
                        clone.Color = GetColor(to);
                        Meter.Fill = clone;
                    }
                }
            }
            catch (ArgumentException e)
            {
                // An ArgumentException for parameter to is taken as a value the calculator
                // rejects, and the meter is animated to the full range; any other
                // ArgumentException propagates and skips the label update.
                if (e.ParamName == "to")
                {
                    Meter.Move(calculator.Range);
                }
                else
                {
                    throw e;
                }
            }

            UpdateLabel();
        }

        /// <summary>
        /// Calls made while changing is set are dropped, not queued, so during an animation later
        /// values are lost. The flag is cleared by OnMeterMoveCompleted, or here before an
        /// unexpected ArgumentException is rethrown.
        /// </summary>
        public virtual void Move(double to)
        {
            if (!changing)
            {
                changing = true;

                value = to;

                try
                {
                    // The angle is kept in target so MovePointer can send the pointer to the same
                    // angle.
                    target = Calculator.Calculate(to);

                    if (!useStages)
                    {
                        Meter.Move(target);
                    }
                    else
                    {
                        // With stages, the meter animates its colour to the value's stage colour
                        // along with the angle.
                        Meter.Move(target, GetColor(to));
                    }

                    if (usePointer)
                    {
                        MovePointer();
                    }
                }
                catch (ArgumentException e)
                {
                    // On a rejected value the meter swings to the full range; changing stays set
                    // until that animation completes.
                    if (e.ParamName == "to")
                    {
                        Meter.Move(calculator.Range);
                    }
                    else
                    {
                        changing = false;
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// A value above the peak moves the pointer at once. Otherwise the counter rises, and once
        /// it passes belowPeakThreshold the peak drops to the current value. With threshold 3, the
        /// fourth such call moves the pointer down; the counter is reset only there, so calls that
        /// set a new peak don't clear it.
        /// </summary>
        protected void MovePointer()
        {
            if (value > peak)
            {
                peak = value;

                Pointer.Move(target);
            }
            else if (++belowPeakCounter > belowPeakThreshold)
            {
                peak = value;

                Pointer.Move(target);
                belowPeakCounter = 0;
            }
        }

        /// <summary>
        /// Looks up a child by name first so markup can supply styled parts; otherwise creates one,
        /// names it and adds it to Children.
        /// </summary>
        protected T CreateComponent<T>(string name) where T : FrameworkElement, new()
        {
            T component = FindName(name) as T;

            if (component == null)
            {
                component = new T();
                component.Name = name;
                Children.Add(component);
            }

            return component;
        }

        /// <summary>
        /// Detaches the named element from the logical and visual tree; does nothing if the name
        /// isn't found.
        /// </summary>
        protected void ClearComponent<T>(string name) where T : FrameworkElement, new()
        {
            T component = FindName(name) as T;

            if (component != null)
            {
                RemoveLogicalChild(component);
                RemoveVisualChild(component);
            }
        }

        protected virtual void OnLoad(object sender, RoutedEventArgs args)
        {
            // Meter geometry is copied onto Circle first, so the background matches the meter's
            // size, centre and angles.
            Synchronize(Meter, Circle);

            // No pointer element turns the feature off; an enabled pointer takes the meter's
            // geometry and stroke style; a pointer present but not enabled is detached.
            if (Pointer == null)
            {
                usePointer = false;
            }
            else if (usePointer)
            {
                SynchronizePointer();
            }
            else
            {
                ClearComponent<MovableCircleSector>("pointer");
            }

            // Update runs once here before isLoaded is set; only afterwards do property changes
            // call it again.
            Update();
            isLoaded = true;

            UpdateLabel();
            UpdateBoundLabels();

            UnitLabel.Text = Unit;

            if (calculator != null)
            {
                // The state area is first filled from the calculator's current bound state, then
                // kept current through its change events.
                UpdateStateArea(new MeterEventArgs(calculator.BoundExceeded, calculator.IsBeyondLowerBound, calculator.IsBeyondUpperBound));
                calculator.ChangeEvent += OnCalibrationChanged;
            }

            if (Meter != null)
            {
                Meter.CompletionEvent += OnMeterMoveCompleted;
            }
        }

        protected virtual void OnUnload(object sender, RoutedEventArgs args)
        {
            // Mirrors the subscriptions made in OnLoad, so a control that is loaded again doesn't
            // receive each event twice.
            if (calculator != null)
            {
                calculator.ChangeEvent -= OnCalibrationChanged;
            }

            if (Meter != null)
            {
                Meter.CompletionEvent -= OnMeterMoveCompleted;
            }
        }

        /// <summary>
        /// Only BaseGaugeCalculator senders are handled, and the peak is reset to 0 so the pointer
        /// restarts on the new scale. Dynamic calculators rescale stages only when ScaleStages is
        /// on; static ones always refresh the bound labels and rescale.
        /// </summary>
        protected virtual void OnCalibrationChanged(object sender, MeterEventArgs args)
        {
            if (sender is BaseGaugeCalculator)
            {
                peak = 0;

                if (sender is DynamicGaugeCalculator)
                {
                    if (ScaleStages)
                    {
                        UpdateStages(args);
                    }
                }
                else if (sender is StaticGaugeCalculator)
                {
                    UpdateBoundLabels();
                    UpdateStages(args);
                }
            }
        }

        /// <summary>
        /// Runs when a meter animation ends; the finally block clears changing so the next Move is
        /// accepted even if a label update throws.
        /// </summary>
        protected virtual void OnMeterMoveCompleted(object sender, EventArgs args)
        {
            try
            {
                UpdateLabel();

                if (calculator.CalibrationChanged)
                {
                    UpdateBoundLabels();
                }

                // The state area is refreshed from the calculator only when MayScale is false.
                if (!calculator.MayScale)
                {
                    UpdateStateArea();
                }
            }
            finally
            {
                changing = false;
            }
        }
        
        /// <summary>
        /// Returns the colour of the first stage, in enumeration order, whose threshold is above
        /// the value, else the last stage's colour; a match whose colour equals a default Color
        /// counts as no match. Example with {30: green, 70: yellow, 100: red}: 50 and 30 give
        /// yellow, 120 gives red. Needs stages to be set.
        /// </summary>
        protected Color GetColor(double value)
        {
            Color color = new Color();
            KeyValuePair<double, Color> pair = stages.FirstOrDefault(x => value < x.Key);

            color = pair.Value;
            if (color == new Color())
            {
                color = stages.LastOrDefault().Value;
            }

            return color;
        }

        /// <summary>
        /// Recolours an existing SolidColorBrush in place, or installs a new brush when the fill is
        /// absent or not a solid brush.
        /// </summary>
        protected void SetColor(CircleSector circle, string hexcolor)
        {
            Color color = (Color)ColorConverter.ConvertFromString(hexcolor);
            SolidColorBrush circleColor = circle.Fill as SolidColorBrush;

            if (circleColor == null)
            {
                circleColor = new SolidColorBrush(color);
                circle.Fill = circleColor;
            }
            else
            {
                circleColor.Color = color;
            }
        }

        /// <summary>
        /// Size and centre are always copied; the other properties are copied only while the target
        /// still holds the value compared (-90, false, 1, 0.5 or 1000), so other values set on the
        /// target are kept.
        /// </summary>
        protected void Synchronize(CircleSector source, CircleSector target)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.Diameter = source.Diameter;
            target.Radius = source.Radius;
            target.Center = source.Center;
            target.Width = source.Width;
            target.Height = source.Height;

            if (target.StartAngle == -90)
            {
                target.StartAngle = source.StartAngle;
            }
            if (!target.HasGap)
            {
                target.HasGap = source.HasGap;
            }
            if (target.GapScale == 1)
            {
                target.GapScale = source.GapScale;
            }

            MovableCircleSector movableSource = source as MovableCircleSector;
            MovableCircleSector movableTarget = target as MovableCircleSector;

            // Animation settings are copied only when both sides are movable sectors.
            if (movableSource != null && movableTarget != null)
            {
                if (movableTarget.AngleAccelerationRatio == 0.5)
                {
                    movableTarget.AngleAccelerationRatio = movableSource.AngleAccelerationRatio;
                }
                if (movableTarget.AngleDecelerationRatio == 0.5)
                {
                    movableTarget.AngleDecelerationRatio = movableSource.AngleDecelerationRatio;
                }
                if (movableTarget.AngleAnimationDuration == 1000)
                {
                    movableTarget.AngleAnimationDuration = movableSource.AngleAnimationDuration;
                }
                if (movableTarget.ColorAccelerationRatio == 0.5)
                {
                    movableTarget.ColorAccelerationRatio = movableSource.ColorAccelerationRatio;
                }
                if (movableTarget.ColorDecelerationRatio == 0.5)
                {
                    movableTarget.ColorDecelerationRatio = movableSource.ColorDecelerationRatio;
                }
                if (movableTarget.ColorAnimationDuration == 1000)
                {
                    movableTarget.ColorAnimationDuration = movableSource.ColorAnimationDuration;
                }
            }
        }

        /// <summary>
        /// The pointer takes the meter's geometry but strokes only its end line among the outline
        /// parts.
        /// </summary>
        private void SynchronizePointer()
        {
            Synchronize(Meter, Pointer);

            Pointer.Stroked = true;
            Pointer.StartLineStroked = false;
            Pointer.InnerArcStroked = false;
            Pointer.OuterArcStroked = false;
            Pointer.EndLineStroked = true;
        }

        private void Update()
        {
            // Hidden rather than Collapsed keeps the labels' layout space, so toggling them
            // doesn't shift the rest of the gauge.
            Visibility visibility = (BoundLabelsVisible) ? Visibility.Visible : Visibility.Hidden;

            if (LowerBoundLabel != null)
            {
                LowerBoundLabel.Visibility = visibility; 
                LowerBoundLabel.InvalidateVisual();
            }

            if (UpperBoundLabel != null)
            {
                UpperBoundLabel.Visibility = visibility;
                UpperBoundLabel.InvalidateVisual();
            }
        }

        private void UpdateLabel()
        {
            // Formats the last value with DatumFormat in the captured culture; Label must already
            // exist from OnInitialized.
            Label.Text = value.ToString(DatumFormat, formatProvider);
        }

        /// <summary>
        /// Creates missing labels on demand, so bound labels switched on after initialization still
        /// appear on recalibration or after a move.
        /// </summary>
        private void UpdateBoundLabels()
        {
            if (BoundLabelsVisible && calculator != null)
            {
                if (LowerBoundLabel == null)
                {
                    LowerBoundLabel = CreateComponent<TextBlock>("lowerBoundLabel");
                }

                if (UpperBoundLabel == null)
                {
                    UpperBoundLabel = CreateComponent<TextBlock>("upperBoundLabel");
                }

                LowerBoundLabel.Text = calculator.LowerBound.ToString(formatProvider);
                UpperBoundLabel.Text = calculator.UpperBound.ToString(formatProvider);
            }
        }

        /// <summary>
        /// Rescales thresholds after recalibration, keeping colours by position: multiplied by
        /// ScaleFactor beyond the upper bound, divided beyond the lower, unchanged otherwise.
        /// Example: factor 2 with an upper-bound breach turns 30, 70, 100 into 60, 140, 200. A zero
        /// or negative factor leaves the stages as they are.
        /// </summary>
        private void UpdateStages(MeterEventArgs args)
        {
            if (args != null && args.ScaleFactor > 0 && stages != null)
            {
                double[] keys = stages.Keys.ToArray();
                Color[] colors = stages.Values.ToArray();

                if (keys != null && keys.Length >= CircleGauge.StagesCount)
                {
                    stages.Clear();

                    if (args.IsBeyondUpperBound)
                    {
                        for (int i = 0; i < keys.Length; ++i)
                        {
                            keys[i] *= args.ScaleFactor;
                        }
                    }
                    else if (args.IsBeyondLowerBound)
                    {
                        for (int i = 0; i < keys.Length; ++i)
                        {
                            keys[i] /= args.ScaleFactor;
                        }
                    }

                    for (int i = 0; i < keys.Length; ++i)
                    {
                        stages[keys[i]] = colors[i];
                    }
                }
            }
        }

        /// <summary>
        /// Shows icon 0 for a lower-bound breach or icon 1 for an upper one, keeping the previous
        /// child if that slot is empty; with no breach the child is cleared and the area hidden.
        /// Needs stateArea, which exists only if UseStateArea was true at initialization.
        /// </summary>
        private void UpdateStateArea(MeterEventArgs args)
        {
            if (UseStateArea)
            {
                if (args.BoundExceeded)
                {
                    if (args.IsBeyondLowerBound)
                    {
                        if (stateAreaIcons[0] != null)
                        {
                            stateArea.Child = stateAreaIcons[0];
                        }
                    }
                    else if (args.IsBeyondUpperBound)
                    {
                        if (stateAreaIcons[1] != null)
                        {
                            stateArea.Child = stateAreaIcons[1];
                        }
                    }

                    stateArea.Visibility = Visibility.Visible;
                }
                else
                {
                    if (stateAreaIcons.Length > 0)
                    {
                        stateArea.Child = null;
                    }

                    stateArea.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Works like the overload above but reads the bound state from the calculator directly;
        /// used after a meter move completes.
        /// </summary>
        private void UpdateStateArea()
        {
            if (UseStateArea)
            {
                if (calculator.BoundExceeded)
                {
                    if (calculator.IsBeyondLowerBound)
                    {
                        if (stateAreaIcons[0] != null)
                        {
                            stateArea.Child = stateAreaIcons[0];
                        }
                    }
                    else if (calculator.IsBeyondUpperBound)
                    {
                        if (stateAreaIcons[1] != null)
                        {
                            stateArea.Child = stateAreaIcons[1];
                        }
                    }

                    stateArea.Visibility = Visibility.Visible;
                }
                else
                {
                    if (stateAreaIcons[0] != null)
                    {
                        stateArea.Child = null;
                    }

                    stateArea.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
