/*
 * Implements a shared color picker popup that keeps hue, saturation and brightness in step with an
 * RGB value that also carries a separate white channel. The nested Data class extends the base
 * popup's XML parsing with elements for sliders, extra buttons and a preview shape, and Run builds
 * those controls from it. Setting RGB derives hue, saturation and brightness from it. Setting any
 * one of those three rebuilds the RGB value through an HSV or HSB conversion. Every path ends in
 * UpdateRGB, which copies the result into rgb and repaints the preview. Slider clicks record a
 * timestamp, and the extra buttons open the color pad or color slider popups.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;

using RGBValue = dalnetix.Data.RGBValue;
using RGBValue_HSB = dalnetix.Data.RGBValue; // RGBValue holds the HSB forms
using ColorSpace = dalnetix.Data.ColorSpace;
using dalnetix.Category.Device;
using dalnetix.Category.Link;
using dalnetix.Category.System;
using dalnetix.Category.Time;
using dalnetix.Category.Utility;
using dalnetix.Category.Weather;
using dalnetix.UI.Components;
using dalnetix.UI.Extension;

namespace dalnetix.UI.Popup
{
	using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace
	public class CBaseColorPickerPopup : CPopup
	{
		/// <summary>
		/// Adds picker elements on top of CPopup.Data; the base loop hands each child element it
		/// does not recognize to LoadDataAdditions as its own subtree.
		/// </summary>
		protected new class Data : CPopup.Data
		{
			public string BackgroundIconName { get; private set; }
			public CIconVectorData SymbolData { get; private set; }
			public CSliderData SaturationSliderData { get; private set; }
			public CSliderData BrightnessSliderData { get; private set; }
			public CPopupDesignButtonData ButtonColorPadData { get; private set; }
			public CPopupDesignButtonData ButtonColorPadSaveData { get; private set; }
			public CPopupDesignButtonData ButtonColorSliderData { get; private set; }
			public CPopupDesignButtonData ButtonOkayData { get; private set; }
			public CPopupDesignButtonData ButtonCancelData { get; private set; }
			public string PreviewOverlay { get; private set; }
			public CIconVectorShapeData ColorPreviewData { get; private set; }
			
			public Data(System.Xml.XmlReader xml)
				: base(xml)
			{

			}

			/// <summary>
			/// The do/while handles the subtree's first node before reading on, so the element that
			/// was handed over is matched as well as any elements nested inside it.
			/// </summary>
			protected override void LoadDataAdditions(XmlReader xml)
			{
				do
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
							// Fills this class's BackgroundIconName from the "bg" attribute; it
							// hides the base property of the same name, which is read from "ico".
							case "popup": BackgroundIconName = xml.GetAttribute("bg"); break;
							case "symbol": SymbolData = new CIconVectorData(xml); break;

							case "slider_saturation": SaturationSliderData = new CSliderData(xml); break;
							case "slider_brightness": BrightnessSliderData = new CSliderData(xml); break;

							case "btn_slider": ButtonColorSliderData = new CPopupDesignButtonData(xml); break;
							case "btn_save": ButtonColorPadSaveData = new CPopupDesignButtonData(xml); break;
							case "btn_pad": ButtonColorPadData = new CPopupDesignButtonData(xml); break;

							case "btn_okay_overload": ButtonOkayData = new CPopupDesignButtonData(xml); break;
							case "btn_cancel_overload": ButtonCancelData = new CPopupDesignButtonData(xml); break;

							// A single "preview" element supplies both the overlay icon name
							// ("ol") and the shape data; Run builds the colorPreview and the
							// previewBorder from it.
							case "preview":
								PreviewOverlay = xml.GetAttribute("ol");
								ColorPreviewData = new CIconVectorShapeData(xml); break;

							// Unmatched elements go to the base LoadDataAdditions, which is empty
							// in CPopup, so they are skipped.
							default: using (XmlReader sub = xml.ReadSubtree()) base.LoadDataAdditions(sub); break;
						}
					}
				}
				while (xml.Read());
			}
		}

		/// <summary>
		/// Hides CPopup.data; Show takes the background icon name from this field, while members
		/// inherited from CPopup keep reading CPopup.data.
		/// </summary>
		protected static Data data;


		private static CBaseColorPickerPopup item;
		public static CBaseColorPickerPopup Item
		{
			get
			{
				if (item == null) item = new CBaseColorPickerPopup();
				return item;
			}
		}

		#region ColorPad-Variables
		private double brightness;
		public double Brightness
		{
			get { return brightness; }
			set { SetBrightness(value); }
		}

		private double saturation;
		public double Saturation
		{
			get { return saturation; }
			set { SetSaturation(value); }
		}

		private double hue;
		public double Hue
		{
			get { return hue; }
			set { SetHue(value); }
		}

		protected CIconVector symbol;
		protected CIconVector colorPreview, previewBorder;

		/// <summary>
		/// Holds the color last sent to the preview; SetSaturation and SetBrightness build both
		/// slider gradients from it.
		/// </summary>
		private RGBValue preview_rgb;

		private RGBValue rgb;
		public RGBValue RGB
		{
			get { return rgb; }
			set { SetRGB(value); }
		}
		public RGBValue Preview_RGB
		{
			get { return preview_rgb; }
		}

		public ColorSpace ColorSpace
		{
			get { return colorSpace; }
			set { colorSpace = value; }
		}
		
		/// <summary>
		/// Milliseconds taken from DateTime.Now, written by ToKNX on every slider click and never
		/// while dragging.
		/// </summary>
		private long userLockTicks;
		public long UserLockTicks
		{
			get { return userLockTicks; }
		}

		protected CSlider saturationSlider, brightnessSlider;
		protected CPopupDesignButton btnColorPad, btnColorSlider, btnColorPadSave;
		#endregion


		public bool AllowModify
		{
			get { return allowModify; }
			set { SetAllowModify(value); }
		}

        /// <summary>
        /// Brightness starts at 0 and saturation at 1, so an unset picker does not trigger the
        /// zero/zero reset in Show.
        /// </summary>
        public CBaseColorPickerPopup()
            : base()
        {
			this.saturation = 1.0;
            this.HasDesignButton = true;

			this.rgb = new RGBValue(0.0, 0.0, 0.0);
			this.preview_rgb = new RGBValue(0.0, 0.0, 0.0);
			this.colorSpace = dalnetix.Data.ColorSpace.HSB;
        }

		protected bool allowModify = true;

		/// <summary>
		/// Completion callback passed to Show and forwarded to CColorSliderPopup when the slider
		/// button is used.
		/// </summary>
		protected Action<PopupResult> onFinishSlider;
        /// <summary>
        /// Set by SetRGB only when red, green, blue and white are all zero.
        /// </summary>
        protected bool isOff;
		protected bool sliderFlag;
        protected bool useSaturation;
		
		/// <summary>
		/// base.Run runs first: it positions the popup from CPopup.data and creates btnOkay, which
		/// the ButtonOkayData block at the end can only move. The parts added here depend on
		/// whichever elements the design data contains.
		/// </summary>
		protected void Run(Panel display, Data data)
		{
			base.Run(display);

			if (data != null)
			{
				if (data.SymbolData != null)
				{
					this.symbol = new CIconVector(data.SymbolData);
					this.Children.Add(symbol);
				}

				if (data.SaturationSliderData != null)
				{
					this.saturationSlider = new CSlider(data.SaturationSliderData);
					if (this.saturationSlider != null)
					{
						this.saturationSlider.onSlide += this.onSlideSaturation;
						this.saturationSlider.onClick += this.onClickSaturation;
						// A range of 1.0 matches the 0 to 1 scale that the saturation and
						// brightness setters receive from onSlide and onClick.
						this.saturationSlider.Range = 1.0;
						this.saturationSlider.run(this);
					}
				}
				if (data.BrightnessSliderData != null)
				{
					this.brightnessSlider = new CSlider(data.BrightnessSliderData);
					if (this.brightnessSlider != null)
					{
						this.brightnessSlider.onSlide += this.onSlideBrightness;
						this.brightnessSlider.onClick += this.onClickBrightness;
						this.brightnessSlider.Range = 1.0;
						this.brightnessSlider.run(this);
					}
				}

				if (data.ButtonColorSliderData != null)
				{
					// Button ids 100, 101 and 102 are the key codes 0x64, 0x65 and 0x66 that
					// onKeyUp sends to the matching handlers.
					this.btnColorSlider = CPopupDesignButton.create(this, data.ButtonColorSliderData, this, 100);
				}
				if (data.ButtonColorPadSaveData != null)
				{
					this.btnColorPadSave = CPopupDesignButton.create(this, data.ButtonColorPadSaveData, this, 101);
				}
				if (data.ButtonColorPadData != null)
				{
					this.btnColorPad = CPopupDesignButton.create(this, data.ButtonColorPadData, this, 102);
				}

				this.colorPreview = new CIconVector(data.ColorPreviewData);
				if (this.colorPreview != null)
				{
					this.colorPreview.runShape(this, data.ColorPreviewData);
				}
				// Built from the same shape data as colorPreview so it lines up with it, but it
				// shows the overlay icon instead of a color.
				this.previewBorder = new CIconVector(data.ColorPreviewData);
				if (this.previewBorder != null)
				{
					this.previewBorder.run(this);
					this.previewBorder._icon = data.PreviewOverlay;
				}

				if (data.ButtonOkayData != null)
				{
					// myLeft and myTop are strings; a value that does not parse leaves that
					// coordinate where base.Run put it.
					int top, left;
					if (int.TryParse(data.ButtonOkayData.myLeft, out left))
					{
						this.btnOkay.Left = left;
					}
					if (int.TryParse(data.ButtonOkayData.myTop, out top))
					{
						this.btnOkay.Top = top;
					}
				}
			}
		}

		private ColorSpace colorSpace;

		/// <summary>
		/// The color space is set before RGB so the conversions inside SetRGB use it. The slider
		/// callback is kept for onClickColorSlider, and base.Show at the end adds the popup to the
		/// display and fades it in.
		/// </summary>
		public void Show(string title, string text, Action<PopupResult> onFinishColorPicker, Action<PopupResult> onFinishColorSlider, IMarkableCanvas owner, RGBValue rgbVal, ColorSpace colorspace)
		{
			this.Owner = owner;
			this.onFinishSlider = onFinishColorSlider;
			this.ColorSpace = colorspace;

			if (this.RGB == null) // This branch really never happens >:-3
			{
				this.rgb = new RGBValue(0.0,0.0,0.0);
			}
			RGBValue newRgb = new RGBValue(0.0, 0.0, 0.0);
			newRgb.CopyColorFromRGB(rgbVal);
			this.rgb.ColorWhite = rgbVal.ColorWhite;   // SetRGB takes the white from this.rgb
			this.RGB = newRgb;

			// Example: RGB 0,0,0 with white 50 in HSB gives saturation 0 and brightness 0 in
			// SetRGB. This branch then sets saturation 1 and brightness 1, or 0.5 in HSV, and each
			// setter rebuilds rgb from the current hue.
			if (this.Saturation == 0 && this.Brightness == 0)
			{
				this.Saturation = 1.0;
				if (this.ColorSpace == ColorSpace.HSV)
					this.Brightness = 0.5;
				else
					this.Brightness = 1.0;
			}
			
			if (this.BackgroundIcon != null)
			{
				this.BackgroundIcon._icon = data.BackgroundIconName;
			}
			
			base.Show(title, onFinishColorPicker);
		}
		

		/// <summary>
		/// Codes 1 and 2 reach CPopup.onKeyUp, which acts because HasDesignButton is true; all
		/// other codes except the three button ids are ignored.
		/// </summary>
		public override void onKeyUp(int key, bool isPrimary)
		{
			switch (key)
			{
				case 0x01: // OK
				case 0x02: // Cancel
					base.onKeyUp(key, isPrimary);
					break;
				case 0x64: this.onClickColorSlider(); break;
				case 0x65: this.onClickColorPadSave(); break;
				case 0x66: this.onClickColorPad(); break;
				default: break;
			}
		}

		/// <summary>
		/// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds.
		/// </summary>
		protected virtual void ToKNX()
		{
			userLockTicks = DateTime.Now.Ticks / 10000L;
		}

		#region ColorPad-Methods
		/// <summary>
		/// Both pad handlers open the shared CColorPadPopup with the same title and result handler;
		/// the only difference is the fifth argument, true here and false in onClickColorPad.
		/// </summary>
		protected virtual void onClickColorPadSave()
		{
			CColorPadPopup.Item.Show(CTranslate.translate("#ColorPadSave"),
				null,
				this.onFinishColorPad,
				null, true, false
			);
		}
		
		protected virtual void onClickColorPad()
		{
			CColorPadPopup.Item.Show(CTranslate.translate("#ColorPadSave"),
				null,
				this.onFinishColorPad,
				null, false, false
			);
		}
		
		/// <summary>
		/// The switch does nothing; Update leaves the pad open, while any other result hides it.
		/// </summary>
		private void onFinishColorPad(PopupResult _result)
		{
			switch (_result)
			{
				case PopupResult.OK: break;
				case PopupResult.Cancel: break;
				case PopupResult.Update: break;
			}
			
			if (_result != PopupResult.Update)
				CColorPadPopup.Item.Hide();
		}

		protected virtual void onClickColorSlider()
		{
			// Passes only red, green and blue in a new RGBValue, so the slider popup does not
			// receive the white channel.
			CColorSliderPopup.Item.Show("SLIDER", null, this.onFinishSlider,
				null, new RGBValue(this.rgb.ColorRed,this.rgb.ColorGreen,this.rgb.ColorBlue),
				this.colorSpace, sliderFlag, this.useSaturation
			);
		}
		
		/// <summary>
		/// Dragging updates the color live; only a click also calls ToKNX.
		/// </summary>
		private void onSlideSaturation(double value)
		{
			this.Saturation = value;
		}
		private void onClickSaturation(double value)
		{
			this.Saturation = value;
			this.ToKNX();
		}

		private void onSlideBrightness(double value)
		{
			this.Brightness = value;
		}
		private void onClickBrightness(double value)
		{
			this.Brightness = value;
			this.ToKNX();
		}

		/// <summary>
		/// Rebuilds rgb from hue, saturation and brightness in the current space while keeping
		/// white, then moves this slider. Both gradients are then recolored from preview_rgb, which
		/// UpdateRGB has just refreshed through UpdatePreview.
		/// </summary>
		private void SetSaturation(double value)
		{
			saturation = value;
			
			double white = this.RGB.ColorWhite;
			switch (colorSpace)
			{
				case ColorSpace.HSV: UpdateRGB(RGBValue.FromHSV(this.hue, this.saturation, this.brightness), white); break;
				default: UpdateRGB(RGBValue.FromHSB(this.hue, this.saturation, this.brightness), white); break;
			}
			
			if (this.saturationSlider != null)
			{
				this.saturationSlider.SliderValue = value;
				this.saturationSlider.BrushBG = this.preview_rgb.SliderBrushSaturation(this.colorSpace);
			}
			if (this.brightnessSlider != null)
			{
				this.brightnessSlider.BrushBG = this.preview_rgb.SliderBrushBrightness(this.colorSpace);
			}
			this.RGB.ColorWhite = white;
		}

		/// <summary>
		/// Mirrors SetSaturation with the roles of the two sliders swapped.
		/// </summary>
		private void SetBrightness(double value)
		{
			brightness = value;
			double white = this.RGB.ColorWhite;
			switch (colorSpace)
			{
				case ColorSpace.HSV: UpdateRGB(RGBValue.FromHSV(this.hue, this.saturation, this.brightness), white); break;
				default: UpdateRGB(RGBValue.FromHSB(this.hue, this.saturation, this.brightness), white); break;
			}
			
			if (this.brightnessSlider != null)
			{
				this.brightnessSlider.SliderValue = value;
				this.brightnessSlider.BrushBG = this.preview_rgb.SliderBrushBrightness(this.colorSpace);
			}
			if (this.saturationSlider != null)
			{
				this.saturationSlider.BrushBG = this.preview_rgb.SliderBrushSaturation(this.colorSpace);
			}
			this.RGB.ColorWhite = white;
		}

		/// <summary>
		/// Going through the Saturation setter to clamp values above 1 already rebuilds rgb once.
		/// Only visible sliders are recolored, and neither slider position changes.
		/// </summary>
		protected virtual void SetHue(double value)
		{
			this.hue = value;
			
			if (this.Saturation > 1) this.Saturation = 1;
			
			RGBValue tRGB;
			switch (this.colorSpace)
			{
				case ColorSpace.HSV: tRGB = RGBValue.FromHSV(value, this.Saturation, this.Brightness); break;
				default: tRGB = RGBValue.FromHSB(value, this.Saturation, this.Brightness); break;
			}
			if (this.saturationSlider != null && this.saturationSlider.Visibility == Visibility.Visible)
			{
				this.saturationSlider.BrushBG = tRGB.SliderBrushSaturation(this.colorSpace);
			}
			if (this.brightnessSlider != null && this.brightnessSlider.Visibility == Visibility.Visible)
			{
				this.brightnessSlider.BrushBG = tRGB.SliderBrushBrightness(this.colorSpace);
			}
			UpdateRGB(tRGB, this.RGB.ColorWhite);
		}

		/// <summary>
		/// The white from the current rgb always overrides value's white. If red, green and blue
		/// are unchanged, only the gradients and the preview are refreshed. Otherwise hue,
		/// saturation and brightness are derived from value.
		/// </summary>
		protected virtual void SetRGB(RGBValue value)
		{
			double white = this.rgb.ColorWhite;
			value.ColorWhite = white;

			if (value.ColorRed == this.rgb.ColorRed && value.ColorGreen == this.rgb.ColorGreen && value.ColorBlue == this.rgb.ColorBlue)
			{
				if (this.saturationSlider != null)
					this.saturationSlider.BrushBG = this.rgb.SliderBrushSaturation(this.colorSpace);
				if (this.brightnessSlider != null)
					this.brightnessSlider.BrushBG = this.rgb.SliderBrushBrightness(this.colorSpace);

				this.rgb.CopyColorFromRGB(value);
				UpdateRGB(value, white);
			}
			else
			{
				this.rgb.CopyColorFromRGB(value);
				System.Drawing.Color tmp;
				// System.Drawing.Color.FromArgb throws for channels outside 0 to 255, and the
				// casts drop fractions, so channels are expected on that scale.
				tmp = System.Drawing.Color.FromArgb((int)value.ColorRed, (int)value.ColorGreen, (int)value.ColorBlue);
				// Grey values such as 128,128,128 have no defined hue, so the previous hue is
				// kept. Setting Hue rebuilds rgb from the old saturation and brightness, and the
				// UpdateRGB at the end overwrites that result.
				if (value.ColorRed != value.ColorGreen || value.ColorRed != value.ColorBlue)
				{
					this.Hue = tmp.GetHue();
				}

				if (value.ColorRed == 0.0 && value.ColorGreen == 0.0 && value.ColorBlue == 0.0 && value.ColorWhite == 0.0)
				{
					this.isOff = true;
				}
				else
				{
					this.isOff = false;
					switch (this.colorSpace)
					{
						case ColorSpace.HSV:
							this.saturation = this.rgb.GetSaturation_HSV();
							this.brightness = this.rgb.GetBrightness_HSV();
							break;
						default:
							// System.Drawing's GetSaturation and GetBrightness are HSL-based,
							// unlike the HSV helpers on RGBValue.
							this.saturation = tmp.GetSaturation();
							this.brightness = tmp.GetBrightness();
							break;

					}

					// Reassigning through the setters moves both sliders and refreshes their
					// gradients; the rgb they rebuild is then replaced by value below.
					this.Saturation = this.saturation;
					this.Brightness = this.brightness;
				}

				UpdateRGB(value, this.RGB.ColorWhite);
			}
		}

		protected virtual void UpdatePreview(RGBValue rgb)
		{
			// The shape receives this.RGB.NormalizeRGBW(rgb), while preview_rgb stores the color
			// before that normalization.
			this.preview_rgb.CopyColorFromRGB(rgb);
			if (this.colorPreview != null)
				this.colorPreview.myShape.SetColor(this.RGB.NormalizeRGBW(rgb));
		}
		protected virtual void UpdateRGB(RGBValue val, double colWhite)
		{
			this.rgb.CopyColorFromRGB(val);
			this.rgb.ColorWhite = colWhite;
			
			this.UpdatePreview(this.rgb);
		}
		#endregion

		#region Modification
		/// <summary>
		/// Only the pad save button follows this flag; the other buttons stay as they are.
		/// </summary>
		private void SetAllowModify(bool value)
		{
			this.allowModify = value;
			if (this.btnColorPadSave != null)
				this.btnColorPadSave.Enabled = value;
		}

		#endregion
	}
}
