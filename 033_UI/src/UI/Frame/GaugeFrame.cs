/*
 * Shows Tag1's value on a circular gauge and lets the user edit the gauge's bounds and stage
 * thresholds in a popup. A nested Configuration parses the calibration mode, bounds, scale and
 * stages from XML attributes and keeps hashes of the user-editable values. Start builds a grid and
 * a gauge whose kind and calculator depend on the calibration mode, and each Tag1 change stores
 * the value and queues Move on the dispatcher. In configuration mode a panel opens the
 * ConfigPopup, which validates input, compares hashes to tell a change from a return to the
 * initial values, and reports Apply, Reset, Clear or Abort through the configuration callback.
 * LoadConfiguration later reloads the user values and pushes them into the calculator, and
 * StoreConfiguration writes them back only when marked changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;
using dalnetix.Core;
using dalnetix.Core.Extension;
using dalnetix.UI.Components;
using dalnetix.UI.Components.Meter;
using dalnetix.UI.Popup;

namespace dalnetix.UI.Frame
{
    using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace
    using ColorSet = dalnetix.UI.Components.Meter.ColorSet; // not dalnetix.UI.Popup.ColorSet
    public class GaugeFrame : CTagFrame, IConfigurable
    {
        /// <summary>
        /// Factory ID under which the gauge's grid is created, derived from this type's full name
        /// joined with "Grid".
        /// </summary>
        public static readonly int GridID = string.Concat(typeof(GaugeFrame).FullName, typeof(Grid).Name).GetHashCode();
        /// <summary>
        /// Combined with config.Scale to build the gauge's number format, e.g. Scale 2 gives "F2",
        /// so 3.14159 shows as "3.14".
        /// </summary>
        private const string FormatSpecifier = "F";

        private Grid grid;
        /// <summary>
        /// Holds whichever gauge kind CreateCircleGauge chose; null before Start, after Stop, or
        /// when creation failed before assignment.
        /// </summary>
        private ICircleGauge circleGauge;

        private ConfigPopup configPopup;

        private ConfigPanel configPanel;
        /// <summary>
        /// Typed view of the base configuration, set in LoadConfigurationData; null when the
        /// configuration is of another type.
        /// </summary>
        private Configuration config;

        /// <summary>
        /// Cached delegate for Move, so every BeginInvoke reuses one instance instead of allocating
        /// a new one.
        /// </summary>
        private System.Action moveAction;
        private bool isConfigurable;
        /// <summary>
        /// Receives the popup's actions together with the configuration ID; when null the frame is
        /// not configurable.
        /// </summary>
        private Action<ConfigurationAction, Guid> configurationAction;
        private string origin;

        #region Construction

        public GaugeFrame(int id, XmlReader xml, Action<ConfigurationAction, Guid> configurationAction)
            : this(id, xml, configurationAction, null)
        { }

        public GaugeFrame(int id, XmlReader xml, Action<ConfigurationAction, Guid> configurationAction, string origin)
            : this(id, xml)
        {
            this.configurationAction = configurationAction;
            // Configurability follows solely from the presence of the callback, which also
            // guarantees ConfigPopup's non-null check on it passes.
            this.isConfigurable = (this.configurationAction != null);
            this.origin = origin;
        }

        /// <summary>
        /// Component ID used when creating the gauge; the default is replaced by the constructor
        /// argument.
        /// </summary>
        int id = CircleGauge.ID;
        public GaugeFrame(int id, XmlReader xml)
            : base(xml)
        {
            this.id = id;
            moveAction = Move;
        }

        #endregion


        public Guid ConfigurationID
        {
            get
            {
                // Guid.Empty stands for no typed configuration; it is also the value LoadData
                // stores for a missing or invalid "guid".
                if (config == null) return Guid.Empty;
                else return config.ID;
            }
        }

        #region CTagFrame

        protected override void ApplyConfigurationData()
        {
            if (configuration != null)
            {
                // The caption comes from any configuration; the icon, value format and unit are
                // applied only for this class's Configuration.
                LabelCaption._text = configuration.Caption;

                Area.Active = false;
                if (config != null)
                {
                    Icon._icon = config.Icon;

                    /* UI configuration */
                    DatumFormat = string.Concat("{0:N", config.Scale, "} {1}");
                    Tag1.Unit = config.Unit;
                }
            }
        }

        protected override void LoadConfigurationData(XmlReader xml)
        {
            if (configuration == null)
            {
                configuration = new Configuration(xml);
            }
            // The cast runs even when a configuration already existed, so config always reflects
            // the current configuration object.
            config = configuration as Configuration;
        }

        protected override void OnLoad(object sender, RoutedEventArgs args)
        {
            // Replaces the base load handling: Tag1 is registered only when Start has produced a
            // gauge with a calculator, since the handler ends in Move, which dereferences the
            // gauge.
            if (circleGauge != null && circleGauge.Calculator != null)
            {
                Tag1.Register(OnTag1Changed);
            }
        }


        public override void Start()
        {
            base.Start();

            // The gauge is built after base.Start(), and the caption is then narrowed by the
            // area's height, e.g. width 200 with height 40 becomes 160.
            CreateCircleGauge();
            LabelCaption._width -= (int)Area.Height;
        }

        public override void Stop()
        {
            try
            {
                if (grid != null)
                {
                    // The gauge is detached from the grid before the grid is detached from Area,
                    // and both fields are nulled so Update and Move cannot reach the old gauge.
                    if (circleGauge != null)
                    {
                        grid.Children.Remove(circleGauge as UIElement);
                        circleGauge = null;
                    }

                    Area.Children.Remove(grid);
                    grid = null;
                }
            }
            finally
            {
                // The finally block runs base.Stop() even if removing the elements throws.
                base.Stop();
            }
        }

        #endregion


        #region Configuration

        public void SetConfigurationMode(bool enable)
        {
            // A configurable frame shows or hides its own panel; any other frame passes the
            // request to the base handling.
            if (isConfigurable)
            {
                if (enable) ShowConfigPanel();
                else HideConfigPanel();
            }
            else OnConfigurationMode(enable);
        }

        public void LoadConfiguration(XmlReader xml)
        {
            if (config != null)
            {
                // Reloads only the user values (bounds and stages), then marks the configuration
                // as changed so StoreConfiguration will write it.
                config.LoadUserData(xml);
                config.Changed = true;

                // Equivalent to circleGauge != null && State != Reset: the calculator is updated
                // only when a gauge exists and no reset is pending.
                Update((circleGauge == null || (config.State == ConfigurationAction.Reset)) ? false : true);
                if (configPopup != null && configPopup.IsVisible)
                {
                    // An open popup re-reads the reloaded values so its fields match the
                    // configuration.
                    configPopup.Update();
                }
            }
        }

        public void StoreConfiguration(XmlWriter xml)
        {
            if (config != null)
            {
                config.StoreUserData(xml);
            }
        }


        private void ShowConfigPanel()
        {
            // ShowConfiguration is passed as the panel's callback; the popup is not created here.
            configPanel = ConfigPanel.Create(Area, ShowConfiguration);
        }

        private void HideConfigPanel()
        {
            ConfigPanel.Dispose(ref configPanel);
        }

        private void ShowConfiguration()
        {
            // The on-screen keyboard is shown before the popup, and HideConfiguration hides it
            // again.
            CTastatur._item.show();

            // HideConfiguration becomes the popup's finish callback; configurationAction is
            // non-null here because the panel exists only when isConfigurable is true.
            configPopup = new ConfigPopup(CQuadEnvironment._item.mainCanvas, HideConfiguration, configurationAction, config, origin);
            configPopup.Show();
        }

        private void HideConfiguration(CPopup.PopupResult result)
        {
            CTastatur._item.hide();

            // The popup clears its children inside Hide, then the reference is dropped; the result
            // value is not used.
            configPopup.Hide();
            configPopup = null;
        }

        #endregion


        #region Display

        protected override void Show(Point point)
        {
            /* nothing special to do */
        }

        #endregion


        #region Tag1

        protected override void OnTag1Changed(int tagID, double numericValue, string textValue)
        {
            // The text value is ignored; only the number is kept, and Move reads it later when the
            // dispatcher runs the queued delegate.
            Tag1.Value = numericValue;
            // BeginInvoke runs Move on the dispatcher's thread; if several changes arrive before
            // it runs, each Move reads the latest Tag1.Value.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, moveAction);
        }

        #endregion


        #region Gauge
        
        private void CreateCircleGauge()
        {
            try
            {
                // The grid is created inside Area, and the gauge below is created inside the grid,
                // which is the nesting Stop takes apart.
                grid = ComponentFactory.Create<Grid>(GridID, Area);

                // The calibration mode picks both the gauge kind and its calculator; any other
                // mode leaves circleGauge null, so the access at the pointer settings throws a
                // NullReferenceException, which is caught and logged.
                switch (config.Calibration)
                {
                    case CalibrationMode.Static:
                        circleGauge = ComponentFactory.Create<CircleGauge>(id, grid);
                        // Static calibration maps the value between both configured bounds onto
                        // the gauge's angle.
                        circleGauge.Calculator = new StaticGaugeCalculator(circleGauge.Circle.Angle, config.LowerBound, config.UpperBound);
                        break;
                    case CalibrationMode.Dynamic:
                        circleGauge = ComponentFactory.Create<CircleGauge>(id, grid);

                        // Dynamic calibration takes only the upper bound; the scale factor and
                        // both bound ratios from the configuration are applied afterwards.
                        var calculator = new DynamicGaugeCalculator(circleGauge.Circle.Angle, config.UpperBound);
                        if (calculator != null)
                        {
                            calculator.ScaleFactor = config.ScaleFactor;
                            calculator.LowerBoundRatio = config.LowerBoundRatio;
                            calculator.UpperBoundRatio = config.UpperBoundRatio;
                        }
                        circleGauge.Calculator = calculator;
                        // Stage scaling is read from XML only for Dynamic calibration, so it is
                        // applied only here.
                        circleGauge.ScaleStages = config.ScaleStages;
                        break;
                    case CalibrationMode.Oscillating:
                        circleGauge = ComponentFactory.Create<OscillatingCircleGauge>(id, grid);
                        // Oscillating calibration takes only the upper bound; the popup's
                        // validation treats the lower bound as the negated upper bound for this
                        // mode.
                        circleGauge.Calculator = new OscillatingGaugeCalculator(circleGauge.Circle.Angle, config.UpperBound);
                        break;
                    case CalibrationMode.Gradual:
                        circleGauge = ComponentFactory.Create<GradualCircleGauge>(id, grid);
                        // Gradual calibration uses its own gauge kind with an inverse calculator
                        // over both bounds.
                        circleGauge.Calculator = new StaticInverseGaugeCalculator(circleGauge.Circle.Angle, config.LowerBound, config.UpperBound);
                        break;
                }

                // Pointer and threshold are skipped for Oscillating, which matches LoadData
                // reading them only for Dynamic, Static and Gradual.
                if (config.Calibration != CalibrationMode.Oscillating)
                {
                    circleGauge.UsePointer = config.UsePointer;
                    circleGauge.BelowPeakThreshold = config.BelowPeakThreshold;
                }

                if (circleGauge == null || circleGauge.Calculator == null)
                {
                    throw new NullReferenceException("CircleGauge or Calculator is null.");
                }

				// Fixed-point format from the configured scale, e.g. Scale 2 gives "F2".
				circleGauge.DatumFormat = string.Concat(FormatSpecifier, config.Scale);
                circleGauge.Unit = Tag1.Unit;

                // Both state icons are loaded by the names the gauge supplies and placed in the
                // two state-area slots in their normal order.
                var icon1 = GraphicsLoader.Load(circleGauge.StateIcon1);
                var icon2 = GraphicsLoader.Load(circleGauge.StateIcon2);
                circleGauge.StateAreaIcons[0] = icon1;
                circleGauge.StateAreaIcons[1] = icon2;

                if (config.UseStages)
                {
                    circleGauge.SetStages(config.Stages);
                    // With the InverseSignal color set and stages enabled, the two icons trade
                    // slots.
                    if (config.ColorSet == ColorSet.InverseSignal)
                    {
                        circleGauge.StateAreaIcons[0] = icon2;
                        circleGauge.StateAreaIcons[1] = icon1;
                    }
                }
            }
            catch (KeyNotFoundException knfex)
            {
                CLog.logError(GetType().FullName, knfex); 
            }
            catch (XamlParseException xpex)
            {
                CLog.logError(GetType().FullName, xpex);
            }
            catch (ArgumentException aex)
            {
                CLog.logError(GetType().FullName, aex);
            }
            catch (NullReferenceException nrex)
            {
                CLog.logError(GetType().FullName, nrex);
            }
        }

        private void Update(bool changed)
        {
            // Callers pass true only when circleGauge is non-null, which these dereferences
            // require.
            if (changed)
            {
                // Bounds are written only when they differ from the calculator's current values.
                if (circleGauge.Calculator.UpperBound != config.UpperBound) circleGauge.Calculator.UpperBound = config.UpperBound;
                if (circleGauge.Calculator.LowerBound != config.LowerBound) circleGauge.Calculator.LowerBound = config.LowerBound;
                // Uses the first three stage keys, which LoadUserData provides by always
                // allocating three stages when useStages is set.
                if (config.UseStages) circleGauge.UpdateStages(config.Stages[0].Key, config.Stages[1].Key, config.Stages[2].Key);

                // ContextIdle is a lower priority than the Normal used for tag changes, so the
                // redraw after a configuration change waits for more urgent dispatcher work.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, moveAction);
            }
        }

        /// <summary>
        /// Moves the gauge to the value stored when the tag last changed.
        /// </summary>
        private void Move()
        {
            circleGauge.Move(Tag1.Value);
        }

        #endregion

        #region Class Configuration

        /// <summary>
        /// Holds the gauge settings read from XML, where only the bounds and stages count as user
        /// data that can be reloaded, stored and hashed.
        /// </summary>
        private class Configuration : CTagFrame.Configuration
        {
            private Guid id;
            private CalibrationMode calibration;
            private ColorSet colorSet;
            private KeyValuePair<double, string>[] stages;
            private string type, unit;
            private double lowerBound, upperBound, scaleFactor, lowerBoundRatio, upperBoundRatio;
            private byte scale, belowPeakThreshold;
            private bool changed, usePointer, scaleStages, useStages;

            public Configuration(XmlReader xml)
                : base(xml)
            { }

            /// <summary>
            /// Read from the "guid" attribute; used as the key in every configuration callback.
            /// </summary>
            public Guid ID { get { return id; } }

            /// <summary>
            /// Snapshot of CurrentHash taken after the first full load; the popup compares against
            /// it to detect a return to the initial values.
            /// </summary>
            public int InitialHash { get; private set;}
            public int CurrentHash { get { return GetUserConfigurationHashCode(); } }
            /// <summary>
            /// Set by LoadConfiguration and the popup's Confirm; StoreUserData writes nothing
            /// unless it is true.
            /// </summary>
            public bool Changed { get { return changed; } protected internal set { changed = value; } }

            /// <summary>
            /// Reset is set by the popup's F1 action and reverted to None by Confirm or Abort.
            /// </summary>
            public ConfigurationAction State { get; internal set; }




            public CalibrationMode Calibration { get { return calibration; } }
            public ColorSet ColorSet { get { return colorSet; } }

            /// <summary>
            /// List of key/value pairs for staging a complete gauge circle.
            /// </summary>
            /// <remarks>
            /// Keys and values have to fulfill the following conditions:
            /// 
            /// In the array, keys have to be in ascending order.
            /// Keys represent minimum values, which causes the key of array index 0 to be 
            /// the overall minimum, which causes the key of array index 0 to be the same as the LowerBound parameter.
            /// Keys also have to fulfill the condition: LowerBound <= Overall minimum <= Overall maximum <= UpperBound.
            /// Values represent state icon colors by value in ARGB hex codes.
            /// </remarks>
            public KeyValuePair<double, string>[] Stages { get { return stages; } set { stages = value; } }
            public string Unit { get { return unit; } }
            public double LowerBound { get { return lowerBound; } set { lowerBound = value; } }
            public double UpperBound { get { return upperBound; } set { upperBound = value; } }
            /// <summary>
            /// Number of decimal places; defaults to 2 when the attribute is missing or not a byte.
            /// </summary>
            public byte Scale { get { return scale; } }
            public bool UsePointer { get { return usePointer; } }
            public byte BelowPeakThreshold { get { return belowPeakThreshold; } }
            public bool UseStages { get { return useStages; } }
            public double ScaleFactor { get { return scaleFactor; } }
            public double LowerBoundRatio { get { return lowerBoundRatio; } set { lowerBoundRatio = value; } }
            public double UpperBoundRatio { get { return upperBoundRatio; } set { upperBoundRatio = value; } }
            public bool ScaleStages { get { return scaleStages; } }
            


            #region User Data

            /// <summary>
            /// Without attributes nothing is read and InitialHash stays 0.
            /// </summary>
            public override void LoadData(XmlReader xml)
            {
                base.LoadData(xml);

                if (xml.HasAttributes)
                {
                    type = xml.GetAttribute("type");
                    try
                    {
                        // The Guid constructor throws ArgumentNullException for a missing
                        // attribute and FormatException for bad text; those, and
                        // OverflowException, give Guid.Empty. Any other SystemException is caught
                        // too but leaves id unchanged.
                        id = new Guid(xml.GetAttribute("guid"));
                    }
                    catch (SystemException sex)
                    {
                        Type exceptionType = sex.GetType();
                        if (exceptionType == typeof(ArgumentNullException) || exceptionType == typeof(FormatException) || exceptionType == typeof(OverflowException))
                        {
                            /* set to invalid in case of ... */
                            id = Guid.Empty;
                        }
                    }
                    if (!byte.TryParse(xml.GetAttribute("scale"), out scale))
                    {
                        scale = 2; /* default value by use case definition */
                    }
                    unit = xml.GetAttribute("unit");

                    // Parse is called on the field's current value, which by default is the enum's
                    // zero value.
                    calibration = calibration.Parse<CalibrationMode>(xml.GetAttribute("calibration"));
                    switch (calibration)
                    {
                        case CalibrationMode.Dynamic:
                            {
                                // Each failed TryParse leaves the field at 0 or false; Dynamic
                                // then jumps to the Static case so it also reads the pointer
                                // settings.
                                double.TryParse(xml.GetAttribute("scaleFactor"), NumberStyles.Any,
                                                NumberFormatInfo.InvariantInfo, out scaleFactor);
                                double.TryParse(xml.GetAttribute("lowerBoundRatio"), NumberStyles.Any,
                                                NumberFormatInfo.InvariantInfo, out lowerBoundRatio);
                                double.TryParse(xml.GetAttribute("upperBoundRatio"), NumberStyles.Any,
                                                NumberFormatInfo.InvariantInfo, out upperBoundRatio);
                                bool.TryParse(xml.GetAttribute("scaleStages"), out scaleStages);
                            } goto case CalibrationMode.Static;
                        case CalibrationMode.Static:
                        case CalibrationMode.Gradual:
                            {
                                // Oscillating reaches neither case, so its pointer and threshold
                                // stay false and 0.
                                bool.TryParse(xml.GetAttribute("usePointer"), out usePointer);
                                byte.TryParse(xml.GetAttribute("belowPeakThreshold"), out belowPeakThreshold);
                            } break;
                    }

                    /* load within data */
                    LoadUserData(xml);

                    /* store initial user configuration hash */
                    InitialHash = CurrentHash;
                }
            }

            /// <summary>
            /// A missing or unparsable bound becomes 0, since TryParse sets its out value on
            /// failure, so a reload without an attribute overwrites the earlier value. When
            /// useStages is false, colorSet and stages keep their earlier values.
            /// </summary>
            internal void LoadUserData(XmlReader xml)
            {
                if (xml.HasAttributes)
                {
                    double.TryParse(xml.GetAttribute("lowerBound"), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out lowerBound);
                    double.TryParse(xml.GetAttribute("upperBound"), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out upperBound);

                    bool.TryParse(xml.GetAttribute("useStages"), out useStages);
                    if (useStages)
                    {
                        colorSet = colorSet.Parse<ColorSet>(xml.GetAttribute("colorSet"));
                        // Always three stages; Update and the popup rely on indexes 0 to 2.
                        stages = new KeyValuePair<double, string>[3];
                        ReadStages(xml, stages);
                    }
                }
            }

            internal void StoreUserData(XmlWriter xml)
            {
                // Writes one "item" element only when changed; the attribute names match those
                // LoadData and LoadUserData read.
                if (changed)
                {
                    xml.WriteStartElement("item");
                    xml.WriteAttributeString("type", type);
                    xml.WriteAttributeString("guid", id.ToString());
                    xml.WriteAttributeString("calibration", calibration.ToString());
                    xml.WriteAttributeString("lowerBound", lowerBound.ToString(NumberFormatInfo.InvariantInfo));
                    xml.WriteAttributeString("upperBound", upperBound.ToString(NumberFormatInfo.InvariantInfo));
                    // useStages is written only when true; on reload a missing attribute parses as
                    // false, which is the same value.
                    if (useStages)
                    {
                        xml.WriteAttributeString("useStages", useStages.ToString());
                        WriteStages(xml, stages);
                    }
                    xml.WriteEndElement();
                }
            }
            
            /// <summary>
            /// Loads the staging configuration from a gauge configuration into the target staging configuration container.
            /// </summary>
            /// <param name="xml">The gauge configuration resource.</param>
            /// <param name="stages">The target staging configuration container.</param>
            private void ReadStages(XmlReader xml, KeyValuePair<double, string>[] stages)
            {
                // Stage n is read from attributes "stage" + n and "color" + n, counting from 1,
                // for as many entries as the array holds; a missing key becomes 0.
                for (int index = 0, number = 1; index < stages.Length; ++index, ++number)
                {
                    double key;
                    double.TryParse(xml.GetAttribute(string.Concat("stage", number)), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out key);
                    string value = xml.GetAttribute(string.Concat("color", number));
                    if (string.IsNullOrEmpty(value))
                    {
                        value = "#00FFFFFF"; // transparent (white)
                    }
                    stages[index] = new KeyValuePair<double, string>(key, value);
                }
            }

            /// <summary>
            /// Writes the staging configuration to a gauge configuration.
            /// </summary>
            /// <param name="xml">The gauge configuration resource.</param>
            /// <param name="stages">The staging configuration.</param>
            private void WriteStages(XmlWriter xml, KeyValuePair<double, string>[] stages)
            {
                for (int index = 0, number = 1; index < stages.Length; ++index, ++number)
                {
                    var stage = stages[index];
                    // Keys use the invariant culture so LoadUserData, which also parses with
                    // InvariantInfo, reads them back unchanged.
                    xml.WriteAttributeString(string.Concat("stage", number), stage.Key.ToString(NumberFormatInfo.InvariantInfo));
                    xml.WriteAttributeString(string.Concat("color", number), stage.Value.ToString(NumberFormatInfo.InvariantInfo));
                }
            }

            /// <summary>
            /// Returns a hash code value for the active user configuration.
            /// </summary>
            private int GetUserConfigurationHashCode()
            {
                // XOR of the value hashes: Oscillating uses only the upper bound, other modes both
                // bounds. With stages, the first two keys are added but not the third, which
                // Confirm always sets to the upper bound. Because XOR ignores order, the popup's
                // GetHashCode over the same values yields the same number.
                int hash = (calibration == CalibrationMode.Oscillating) ? (upperBound.GetHashCode()) : (lowerBound.GetHashCode() ^ upperBound.GetHashCode());
                if (useStages)
                {
                    hash ^= stages[0].Key.GetHashCode() ^ stages[1].Key.GetHashCode();
                }
                return hash;
            }

            #endregion
        }

        #endregion

        #region Class Configuration Popup

        /// <summary>
        /// Modal editor for the bounds and stage thresholds of one Configuration; its result is
        /// written into that object and announced through the configuration callback.
        /// </summary>
        private sealed class ConfigPopup : CAlphaPopupBase
        {
            private Configuration settings;

            private CAlphaPopupHeader header;

            private CAlphaPopupField lowerBoundField, upperBoundField;
            private CAlphaPopupField stage1Field, stage2Field;

            private CPopupClickArea okayButton, cancelButton, resetButton;
            
            private CTextPopup popup;

            private Action<CPopup.PopupResult> onFinish;
            private Action<ConfigurationAction, Guid> configurationAction;
            private string origin;
            private string title;

            public ConfigPopup(Canvas display, Action<CPopup.PopupResult> onFinish, Action<ConfigurationAction, Guid> configurationAction, Configuration settings, string origin)
                :
                base()
            {
                // origin is the one argument allowed to be null, in which case the title is the
                // caption alone.
                if (display == null) throw new ArgumentNullException("display");
                if (onFinish == null) throw new ArgumentNullException("onFinish");
                if (configurationAction == null) throw new ArgumentNullException("configurationAction");
                if (settings == null) throw new ArgumentNullException("settings");

                this.onFinish = onFinish;
                this.configurationAction = configurationAction;
                this.settings = settings;
                this.origin = origin;

                // run creates the header and fields that Initialize then fills, so the order is
                // required.
                run(display);
                Initialize();
            }


            #region CPopupBase

            /// <summary>
            /// Hides the base run: builds the header, three buttons and the input fields. Button
            /// IDs 1, 2 and 5 are the key codes onKeyUp handles. An exception is logged, leaving
            /// later controls null.
            /// </summary>
            public new void run(Canvas display)
            {
                try
                {
                    base.run(display);

                    header = new CAlphaPopupHeader(_defaultHeaderData);
                    header.run(this);
                    header._title = CTranslate.translate("#item.config.title");
                    header._hint = CTranslate.translate("#item.config.hint");

                    okayButton = CPopupClickArea.create(this, _defaultClickOkData, this, 1);
                    cancelButton = CPopupClickArea.create(this, _defaultClickEscData, this, 2);
                    resetButton = CPopupClickArea.create(this, ClickButtonData[2, 0], this, 5);       // F1
                    resetButton._text = CTranslate.translate("#item.config.reset");

                    lowerBoundField = myInputList.createInputField(InputFieldData[0]);
                    lowerBoundField._caption = CTranslate.translate("#meter.config.lowerBound");
                    upperBoundField = myInputList.createInputField(InputFieldData[1]);
                    upperBoundField._caption = CTranslate.translate("#meter.config.upperBound");
                    switch (settings.Calibration)
                    {
                        case CalibrationMode.Dynamic:
                        case CalibrationMode.Oscillating:
                            // Dynamic and Oscillating take no user lower bound, matching their
                            // calculators, which are built from the upper bound alone.
                            lowerBoundField._isDisabled = true;
                            break;
                    }

                    // Stage fields exist only with stages enabled; Update, Validate and clear all
                    // respect this.
                    if (settings.UseStages)
                    {
                        string label = CTranslate.translate("#meter.config.stage");
                        stage1Field = myInputList.createInputField(InputFieldData[3]);
                        stage1Field._caption = label + " #1";
                        stage2Field = myInputList.createInputField(InputFieldData[4]);
                        stage2Field._caption = label + " #2";
                    }
                }
                catch (Exception ex)
                {
                    CLog.logError(GetType().FullName, ex);
                }
            }

            /// <summary>
            /// The null checks let clear run even after run failed partway or after an earlier
            /// clear; settings are kept.
            /// </summary>
            public new void clear()
            {
                try
                {
                    base.clear();

                    if (header != null)
                    {
                        header.clear();
                        header = null;
                    }

                    if (lowerBoundField != null)
                    {
                        lowerBoundField.clear();
                        lowerBoundField = null;
                    }
                    if (upperBoundField != null)
                    {
                        upperBoundField.clear();
                        upperBoundField = null;
                    }
                    
                    if (stage1Field != null)
                    {
                        stage1Field.clear();
                        stage1Field = null;
                    }
                    if (stage2Field != null)
                    {
                        stage2Field.clear();
                        stage2Field = null;
                    }

                    if (resetButton != null)
                    {
                        resetButton.clear();
                        resetButton = null;
                    }
                    if (okayButton != null)
                    {
                        okayButton.clear();
                        okayButton = null;
                    }
                    if (cancelButton != null)
                    {
                        cancelButton.clear();
                        cancelButton = null;
                    }

                    popup = null;

                    onFinish = null;
                    configurationAction = null;
                }
                catch (Exception ex)
                {
                    CLog.logError(GetType().FullName, ex);
                }
            }

            #endregion


            #region Interface

            internal void Show()
            {
                show();

                /* default input field */
                CTastatur._item._focus = upperBoundField;
            }

            internal void Hide()
            {
                // Child controls are cleared before the popup is hidden.
                clear();
                hide();
            }

            #endregion


            #region Interface: ITagReceiver

            public override void onKeyUp(int key, bool isPrimary)
            {
                try
                {
                    // Only primary key events are handled; the codes are the IDs given to the
                    // buttons in run.
                    if (isPrimary)
                    {
                        switch (key)
                        {
                            // Okay: return result
                            case 1:
                                {
                                    Confirm();
                                } break;
                            // Cancel: return nothing
                            case 2:
                                {
                                    Abort();
                                } break;
                            // F1: reset configuration
                            case 5:
                                {
                                    Reset();
                                } break;
                            default:
                                {
                                    // do nothing ...
                                } break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLog.logError(GetType().FullName, ex);
                }
            }

            #endregion


            private void Initialize()
            {
                // The title is also reused as the suffix of the validation failure title.
                title = (string.IsNullOrEmpty(origin)) ? settings.Caption : string.Concat(origin, ": ", settings.Caption);
                header._title = title;

                Update();
            }

            /// <summary>
            /// Values are written with the current culture, which the popup's TryParse tries first,
            /// so unchanged fields parse back to the same numbers. The third stage has no field
            /// because Confirm sets it to the upper bound.
            /// </summary>
            internal void Update()
            {
                lowerBoundField._value = settings.LowerBound.ToString();
                upperBoundField._value = settings.UpperBound.ToString();
                if (settings.UseStages && settings.Stages != null && settings.Stages.Length > 1)
                {
                    stage1Field._value = settings.Stages[0].Key.ToString();
                    stage2Field._value = settings.Stages[1].Key.ToString();
                }
            }

            private void Confirm()
            {
                string text = null;
                double lowerBound = 0, upperBound = 0, stage1 = 0, stage2 = 0;
                int hash = 0;
                // Validate fills the parsed values and their hash, or the failure text.
                if (Validate(ref lowerBound, ref upperBound, ref stage1, ref stage2, ref hash, ref text))
                {
                    // A hash equal to the current one means nothing was edited; a new hash that
                    // also differs from the initial one marks the settings as changed.
                    if (hash != settings.CurrentHash)
                    {
                        if (hash != settings.InitialHash)
                        {
                            settings.Changed = true;
                        }
                    }

                    if (settings.Changed)
                    {
                        /* reset to default settings */
                        if (hash == settings.InitialHash)
                        {
                            settings.Changed = false;
                            settings.State = ConfigurationAction.Reset;
                        }
                        else
                        /* new settings */
                        {
                            // For Oscillating, Validate has already set lowerBound to the negated
                            // upper bound.
                            settings.LowerBound = lowerBound;
                            settings.UpperBound = upperBound;
                            if (settings.UseStages)
                            {
                                settings.Stages[0] = new KeyValuePair<double, string>(stage1, settings.Stages[0].Value);
                                settings.Stages[1] = new KeyValuePair<double, string>(stage2, settings.Stages[1].Value);
                                // The last stage always ends at the upper bound, keeping the
                                // ordering rule in the Stages documentation.
                                settings.Stages[2] = new KeyValuePair<double, string>(settings.UpperBound, settings.Stages[2].Value);
                            }
                        }
                    }

                    /* apply and store */
                    configurationAction(ConfigurationAction.Apply, settings.ID);

                    /* clear */
                    if (settings.State == ConfigurationAction.Reset)
                    {
                        settings.State = ConfigurationAction.None;
                        configurationAction(ConfigurationAction.Clear, settings.ID);
                    }
                    onFinish(CPopup.PopupResult.Save);
                }
                else
                {
                    string failureTitle = string.Format("{0} - {1}", CTranslate.translate("#item.config.validation.title"), title);
                    ShowPopup(failureTitle, text);
                }
            }

            /// <summary>
            /// Only marks and announces the reset; Confirm completes it with Clear, and Abort
            /// undoes it.
            /// </summary>
            private void Reset()
            {
                settings.State = ConfigurationAction.Reset;
                configurationAction(ConfigurationAction.Reset, settings.ID);
            }

            private void Abort()
            {
                // Abort is sent only when a reset is pending, so a plain cancel sends no action.
                if (settings.State == ConfigurationAction.Reset)
                {
                    settings.State = ConfigurationAction.None;
                    configurationAction(ConfigurationAction.Abort, settings.ID);
                }
                onFinish(CPopup.PopupResult.Abort);
            }

            /// <summary>
            /// XOR of each value's hash, in the same manner as
            /// Configuration.GetUserConfigurationHashCode, so equal inputs give equal hashes; no
            /// values give 0.
            /// </summary>
            private int GetHashCode(params double[] values)
            {
                int hashCode = 0;
                foreach (double value in values)
                {
                    hashCode ^= value.GetHashCode();
                }
                return hashCode;
            }

            /// <summary>
            /// Checks run in a fixed order and stop at the first failure, setting text; the ref
            /// outputs may then be partly filled. The lower field is parsed even when disabled, but
            /// it then holds the value Update wrote.
            /// </summary>
            private bool Validate(ref double lowerBound, ref double upperBound, ref double stage1, ref double stage2, ref int hash, ref string text)
            {
                /* check lower bounds */
                if (!TryParse(lowerBoundField._value, out lowerBound))
                {
                    text = GetFormatFailureText(lowerBoundField._caption, lowerBoundField._value);
                    return false;
                }
                /* check upper bounds */
                if (!TryParse(upperBoundField._value, out upperBound))
                {
                    text = GetFormatFailureText(upperBoundField._caption, upperBoundField._value);
                    return false;
                }

                /* check value range for static and dynamic calibrations */
                CalibrationMode calibration = settings.Calibration;
                if (calibration != CalibrationMode.Oscillating)
                {
                    // Other modes need the upper bound strictly above the lower, e.g. 100 and 100
                    // fail.
                    if (upperBound <= lowerBound)
                    {
                        text = GetValueFailureText(lowerBoundField._caption, upperBoundField._caption, lowerBound, upperBound);
                        return false;
                    }
                    if (settings.UseStages)
                    {
                        if (!TryParse(stage1Field._value, out stage1))
                        {
                            text = GetFormatFailureText(stage1Field._caption, stage1Field._value);
                            return false;
                        }
                        if (!TryParse(stage2Field._value, out stage2))
                        {
                            text = GetFormatFailureText(stage2Field._caption, stage2Field._value);
                            return false;
                        }
                        // Requires lower ≤ stage1 ≤ stage2 ≤ upper, e.g. with bounds 0/100, stages
                        // 60 and 40 fail because stage2 is below stage1.
                        if (stage1 < lowerBound || stage2 < lowerBound || stage2 < stage1 || stage1 > upperBound || stage2 > upperBound)
                        {
                            text = GetValueFailureText(stage1Field._caption, stage2Field._caption, stage1, stage2);
                            return false;
                        }

                        hash = GetHashCode(lowerBound, upperBound, stage1, stage2);
                    }
                    else
                    {
                        hash = GetHashCode(lowerBound, upperBound);
                    }
                }
                else
                {
                    // Oscillating needs a positive upper bound and sets the lower bound to its
                    // negative, e.g. 25 gives -25; only the upper bound is hashed.
                    if (upperBound <= 0)
                    {
                        text = GetValueFailureText(upperBoundField._caption, upperBound);
                        return false;
                    }

                    lowerBound = -upperBound;
                    hash = GetHashCode(upperBound);
                }
                return true;
            }

            private bool TryParse(string text, out double value)
            {
                // Tries the current culture first, then the invariant culture, and fails only when
                // both reject the text.
                if (!double.TryParse(text, NumberStyles.Any, NumberFormatInfo.CurrentInfo, out value))
                {
                    if (!double.TryParse(text, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out value)) return false;
                }
                return true;
            }

            private string GetFormatFailureText(string field, string value)
            {
                // Translated heading, a line break, then the field caption with the rejected text
                // in brackets.
                return string.Format("{0}{1}{2} [{3}]", CTranslate.translate("#meter.config.validation.invalidFormat"), Environment.NewLine, field, value);
            }

            private string GetValueFailureText(string field, double value)
            {
                return string.Format("{0}{1}{2} [{3}]", CTranslate.translate("#meter.config.validation.invalidValue"), Environment.NewLine, field, value);
            }

            private string GetValueFailureText(string field1, string field2, double value1, double value2)
            {
                // Two lines, one per field, each with its caption, a tab and the value in
                // brackets.
                return string.Format("{0}{1}{2}\t [{3}]{1}{4}\t [{5}]", CTranslate.translate("#meter.config.validation.invalidValue"), Environment.NewLine, field1, value1, field2, value2);
            }

            private void ShowPopup(string title, string text)
            {
                // The failure popup is created once, on the parent panel when there is one and on
                // this popup otherwise, then reused for later failures until clear drops it.
                if (popup == null)
                {
                    popup = new CTextPopup();
                    Panel owner = Parent as Panel;
                    Panel display = owner ?? this;
                    popup.Run(display);
                }
                popup.Show(title, text, OnPopupFinish);
            }

            private void OnPopupFinish(CPopup.PopupResult result)
            {
                // Only hides the message; the instance is kept for the next failure.
                popup.Hide();
            }
        }

        #endregion
    }
}
