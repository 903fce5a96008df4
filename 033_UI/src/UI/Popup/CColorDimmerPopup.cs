/*
 * Shows a color popup that adds brightness minus/plus buttons and an optional white-channel
 * slider, with its own minus/plus buttons, on top of the base color picker. Layout comes from a
 * static Data object that LoadDesignData fills once from XML. Run then builds the extra buttons
 * and the hidden white slider. The long Show overload picks one of two layouts, positions the
 * controls and hands off to the short Show. Button presses arrive in onKeyUp as key codes 100,
 * 101, 110 and 111. Brightness steps and white-slider clicks end by calling ToKNX, while slider
 * drags only refresh the preview.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using dalnetix.Data;
using dalnetix.Translation;
using dalnetix.UI.Components;
using dalnetix.UI.Extension;
using dalnetix.Core.Extension;

namespace dalnetix.UI.Popup
{
    using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace
    public class CColorDimmerPopup : CBaseColorPickerPopup
    {
        /// <summary>
        /// Design data read from XML: the base fields plus a second set of positions, the _2
        /// members, which are used when the white slider is shown.
        /// </summary>
        protected new class Data : CBaseColorPickerPopup.Data
        {
            /// <summary>
            /// Default and alternate top-left of the color preview; each stays 0 when its attribute
            /// is missing or not a number.
            /// </summary>
            public double preview_left = 0, preview_top = 0;
			public double preview_left_2 = 0, preview_top_2 = 0;

            public CPopupDesignButtonData ButtonMinusData { get; private set; }
            public CPopupDesignButtonData ButtonPlusData { get; private set; }

            public CPopupDesignButtonData ButtonMinusData_2 { get; private set; }
            public CPopupDesignButtonData ButtonPlusData_2 { get; private set; }

            public CPopupDesignButtonData ButtonMinusWhiteData { get; private set; }
            public CPopupDesignButtonData ButtonPlusWhiteData { get; private set; }

            public CPopupDesignButtonData PreviewData { get; private set; }

            public CPopupDesignButtonData ButtonPadData_2 { get; private set; }
            public CPopupDesignButtonData ButtonOkayData_2 { get; private set; }

            public CPopupDesignButtonData BPreviewData { get; private set; }

            public CSliderData SliderWhiteData { get; private set; }
            public CSliderData SliderBrightnessData_2 { get; private set; }

            public CIconVectorData PreviewBorderData { get; private set; }

            public Data(XmlReader xml)
                : base(xml)
            {

            }

            /// <summary>
            /// Consumes the reader element by element, and each recognized tag fills one member.
            /// Any other element is passed as its own subtree to the base loader, so base design
            /// data is still read. The "preview" tag is both parsed here and forwarded to the base,
            /// whereas "preview_2" is only parsed here.
            /// </summary>
            protected override void LoadDataAdditions(XmlReader xml)
            {
                double value;

                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "preview":
                                var previewData = new CPopupDesignButtonData(xml);
                                // myLeft and myTop are strings, and a field changes only when
                                // TryParse succeeds: a left of "40" gives 40, while "abc" leaves
                                // the field at its previous value, initially 0.
                                if (double.TryParse(previewData.myLeft, out value))
                                { preview_left = value; }
                                if (double.TryParse(previewData.myTop, out value))
                                { preview_top = value; }
                                // ReadSubtree limits the base loader to this element, so it cannot
                                // read on into the sibling tags that this loop still has to
                                // handle.
                                using (XmlReader subtree = xml.ReadSubtree())
                                {
                                    base.LoadDataAdditions(subtree);
                                }
                                break;
                            case "preview_2":
                                var preview_2Data = new CPopupDesignButtonData(xml);
                                if (double.TryParse(preview_2Data.myLeft, out value))
                                { preview_left_2 = value; }
                                if (double.TryParse(preview_2Data.myTop, out value))
                                { preview_top_2 = value; }
                                break;
                            case "previewBorder":
                                var previewB = new CIconVectorData(xml);
                                break;
                            case "slider_white":
                                SliderWhiteData = new CSliderData(xml);
                                break;
                            case "slider_brightness_2":
                                SliderBrightnessData_2 = new CSliderData(xml);
                                break;

                            case "btn_minus":
                                ButtonMinusData = new CPopupDesignButtonData(xml);
                                break;
                            case "btn_plus":
                                ButtonPlusData = new CPopupDesignButtonData(xml);
                                break;

                            case "btn_minus_2":
                                ButtonMinusData_2 = new CPopupDesignButtonData(xml);
                                break;
                            case "btn_plus_2":
                                ButtonPlusData_2 = new CPopupDesignButtonData(xml);
                                break;

                            case "btn_minus_white":
                                ButtonMinusWhiteData = new CPopupDesignButtonData(xml);
                                break;
                            case "btn_plus_white":
                                ButtonPlusWhiteData = new CPopupDesignButtonData(xml);
                                break;

                            case "btn_pad_2":
                                ButtonPadData_2 = new CPopupDesignButtonData(xml);
                                break;
                            case "btn_okay_overload_2":
                                ButtonOkayData_2 = new CPopupDesignButtonData(xml);
                                break;

                            default:
                                using (XmlReader subtree = xml.ReadSubtree())
                                {
                                    base.LoadDataAdditions(subtree);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared by every instance and null until LoadDesignData runs; Run builds nothing without
        /// it.
        /// </summary>
        protected static Data data = null;
        private static CColorDimmerPopup item = null;

        CPopupDesignButton btnMinus;
        CPopupDesignButton btnPlus;

        CPopupDesignButton btnMinusWhite;
        CPopupDesignButton btnPlusWhite;

        protected Action<PopupResult> onFinishColorDimmer;

        CSlider sliderWhite = null;

        /// <summary>
        /// Lazily creates one shared popup. Run must still be called on it before the long Show,
        /// because Show uses the buttons that Run creates.
        /// </summary>
        public static CColorDimmerPopup Item
        {
            get
            {
                if (CColorDimmerPopup.item == null)
                {
                    CColorDimmerPopup.item = new CColorDimmerPopup();
                }
                return CColorDimmerPopup.item;
            }
        }

        public CColorDimmerPopup() : base() { }

        /// <summary>
        /// Only the first call reads XML; later calls are ignored, so the design is not reloaded
        /// through here.
        /// </summary>
        public static void LoadDesignData(XmlReader xml)
        {
            if (data == null)
            {
                data = new Data(xml);
            }
        }

        /// <summary>
        /// Builds the base popup from the static design data, then adds the brightness buttons as
        /// key codes 100 and 101 and the white buttons as 110 and 111, which onKeyUp maps back to
        /// handlers.
        /// </summary>
        public override void Run(Panel display)
        {
            if (data != null)
            {
                base.Run(display, data);

                btnMinus = CPopupDesignButton.create(this, data.ButtonMinusData, this, 100);
                btnPlus = CPopupDesignButton.create(this, data.ButtonPlusData, this, 101);

                btnMinusWhite = CPopupDesignButton.create(this, data.ButtonMinusWhiteData, this, 110);
                btnPlusWhite = CPopupDesignButton.create(this, data.ButtonPlusWhiteData, this, 111);


                if (data.SliderWhiteData != null)
                {
                    sliderWhite = new CSlider(data.SliderWhiteData);
                    if (sliderWhite != null)
                    {
                        sliderWhite.onSlide += onSlideWhite;
                        sliderWhite.onClick += onClickWhite;
                        // The white slider spans 0 to 255 and starts hidden; the long Show
                        // overload decides whether to reveal it.
                        sliderWhite.Range = 255;
                        sliderWhite.run(this);
                        sliderWhite.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the base popup and sets the background icon; a failure while setting the icon is
        /// logged rather than thrown. The object argument is not used.
        /// </summary>
        public void Show(string title, object test, Action<PopupResult> onFinish)
        {
            base.Show(title, onFinish);

            try
            {
                this.BackgroundIcon._icon = data.BackgroundIconName;
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// Sets owner, color space and starting color, then chooses a layout. If the white slider
        /// is requested and Run built one, the white controls are shown and the brightness buttons,
        /// color pad button, OK button, preview and brightness slider move to the _2 positions.
        /// Otherwise the white controls are hidden and the default positions are used. A position
        /// string that does not parse as an integer leaves that control where it already was.
        /// </summary>
        public void Show(string title, string text, Action<PopupResult> onFinishColorDimmer, IMarkableCanvas owner,
                         RGBValue rgbVal, ColorSpace colorSpace, Boolean hasWhiteSlider)
        {
            this.Owner = owner;
            this.onFinishColorDimmer = onFinishColorDimmer;

            if (this.BackgroundIcon != null)
            {
                this.BackgroundIcon._icon = data.BackgroundIconName;
            }

            this.ColorSpace = colorSpace;
            RGB = rgbVal;

            BackgroundIcon._icon = data.BackgroundIconName;

            int value;

            if (sliderWhite != null && hasWhiteSlider == true)
            {
                sliderWhite.Visibility = Visibility.Visible;

                btnMinusWhite.Visibility = Visibility.Visible;
                btnPlusWhite.Visibility = Visibility.Visible;

                // Button positions are parsed as Int32 here, unlike the preview offsets, which
                // Data stores as doubles.
                if (Int32.TryParse(data.ButtonMinusData_2.myLeft, out value))
                { btnMinus.Left = value; }
                if (Int32.TryParse(data.ButtonMinusData_2.myTop, out value))
                { btnMinus.Top = value; }
                if (Int32.TryParse(data.ButtonPlusData_2.myLeft, out value))
                { btnPlus.Left = value; }
                if (Int32.TryParse(data.ButtonPlusData_2.myTop, out value))
                { btnPlus.Top = value; }

                if (Int32.TryParse(data.ButtonPadData_2.myLeft, out value))
                { btnColorPad.Left = value; }
                if (Int32.TryParse(data.ButtonPadData_2.myTop, out value))
                { btnColorPad.Top = value; }
                if (Int32.TryParse(data.ButtonOkayData_2.myLeft, out value))
                { btnOkay.Left = value; }
                if (Int32.TryParse(data.ButtonOkayData_2.myTop, out value))
                { btnOkay.Top = value; }

				// The preview and its border get the same position so the border stays aligned
				// with the color area.
				colorPreview.Left(data.preview_left_2);
				colorPreview.Top(data.preview_top_2);
				
				previewBorder.Left(data.preview_left_2);
				previewBorder.Top(data.preview_top_2);

				brightnessSlider.Left(data.SliderBrightnessData_2.Left);
            }
            else
            {
                if (sliderWhite != null)
                {
                    sliderWhite.Visibility = Visibility.Hidden;
                }

                if (btnMinusWhite != null) btnMinusWhite.Visibility = Visibility.Hidden;
                if (btnPlusWhite != null) btnPlusWhite.Visibility = Visibility.Hidden;

                if (Int32.TryParse(data.ButtonMinusData.myLeft, out value))
                { btnMinus.Left = value; }
                if (Int32.TryParse(data.ButtonMinusData.myTop, out value))
                { btnMinus.Top = value; }
                if (Int32.TryParse(data.ButtonPlusData.myLeft, out value))
                { btnPlus.Left = value; }
                if (Int32.TryParse(data.ButtonPlusData.myTop, out value))
                { btnPlus.Top = value; }

                if (Int32.TryParse(data.ButtonColorPadData.myLeft, out value))
                { btnColorPad.Left = value; }
                if (Int32.TryParse(data.ButtonColorPadData.myTop, out value))
                { btnColorPad.Top = value; }
                if (Int32.TryParse(data.ButtonOkayData.myLeft, out value))
                { btnOkay.Left = value; }
                if (Int32.TryParse(data.ButtonOkayData.myTop, out value))
                { btnOkay.Top = value; }

				colorPreview.Left(data.preview_left);
				colorPreview.Top(data.preview_top);
				
				previewBorder.Left(data.preview_left);
				previewBorder.Top(data.preview_top);

				brightnessSlider.Left(data.BrightnessSliderData.Left);
            }

            // Resolves to the three-argument Show of this class, which opens the base popup with
            // the stored callback.
            this.Show(title, text, onFinishColorDimmer);
        }

        /// <summary>
        /// Maps the key codes assigned in Run to handlers; 1, 2 and any unknown code go to the base
        /// class.
        /// </summary>
        public override void onKeyUp(int key, bool isPrimary)
        {
            switch (key)
            {
                case 1:
                case 2:
                    base.onKeyUp(key, isPrimary);
                    break;
                case 100:
                    onClickMinus();
                    break;
                case 101:
                    onClickPlus();
                    break;

                case 110:
                    onClickMinusWhite();
                    break;
                case 111:
                    onClickPlusWhite();
                    break;

                default:
                    base.onKeyUp(key, isPrimary);
                    break;
            }
        }

        /// <summary>
        /// Opens the color pad popup in recall mode, with save mode off and auto-close on, so
        /// picking a slot closes it.
        /// </summary>
        protected override void onClickColorPad()
        {
            CColorPadPopup.Item.Show("Test", null, onFinishColorPad, null, false, true);
        }

        /// <summary>
        /// Hides the pad on any result except Update, which leaves it open for further changes.
        /// </summary>
        void onFinishColorPad(PopupResult _result)
        {
            switch (_result)
            {
                case PopupResult.OK:
                    break;
                case PopupResult.Cancel:
                    break;
                case PopupResult.Update:
                    break;
            }

            if (_result != PopupResult.Update)
            {
                CColorPadPopup.Item.Hide();
            }
        }

        /// <summary>
        /// Moves the white slider to the incoming ColorWhite before the base applies the rest of
        /// the color.
        /// </summary>
        protected override void SetRGB(RGBValue value)
        {
            if (sliderWhite != null)
            {
                sliderWhite.SliderValue = value.ColorWhite;
            }

            base.SetRGB(value);
        }

        /// <summary>
        /// Lowers brightness by 0.05 and clamps at 0: from 0.03 the result is 0 rather than -0.02.
        /// Then calls ToKNX.
        /// </summary>
        void onClickMinus()
        {
            if (Brightness >= .05)
            {
                Brightness -= .05;
            }
            else
            {
                Brightness = 0;
            }
            ToKNX();
        }

        /// <summary>
        /// Raises brightness by 0.05 and clamps at 1: from 0.97 it goes to 1 instead of 1.02. Then
        /// calls ToKNX.
        /// </summary>
        void onClickPlus()
        {
            if (Brightness <= 0.95)
            {
                Brightness += .05;
            }
            else
            {
                Brightness = 1;
            }
            ToKNX();
        }

        /// <summary>
        /// Moves the white slider down by 5 units of its 0–255 range.
        /// </summary>
        void onClickMinusWhite()
        {
            sliderWhite.Step(-5.0);
        }

        void onClickPlusWhite()
        {
            sliderWhite.Step(5.0);
        }

        /// <summary>
        /// While dragging, builds a new RGBValue that keeps red, green and blue and takes the
        /// slider value as white, then refreshes only the preview; nothing is sent until
        /// onClickWhite.
        /// </summary>
        void onSlideWhite(double value)
        {
			RGB = new RGBValue(RGB.ColorRed, RGB.ColorGreen, RGB.ColorBlue, value);
            RGB.ColorWhite = value;
            UpdatePreview(RGB);
        }

        /// <summary>
        /// Same as onSlideWhite, but also calls ToKNX, so a click on the slider commits the white
        /// value.
        /// </summary>
        void onClickWhite(double value)
        {
			RGB = new RGBValue(RGB.ColorRed, RGB.ColorGreen, RGB.ColorBlue, value);
            RGB.ColorWhite = value;
            UpdatePreview(RGB);
            ToKNX();
        }
    }
}
