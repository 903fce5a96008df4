/*
 * Edits a colour through separate red, green, blue and optional white sliders on top of
 * CBaseColorPickerPopup. The layout is parsed once from XML into the static Data, Run builds the
 * sliders, and Show arranges the saturation, brightness and white sliders before loading the given
 * colour. Dragging a slider replaces RGB with that one channel changed; clicking does the same and
 * then calls ToKNX. The SetRGB and UpdateRGB overrides move the sliders whenever the colour is set
 * from elsewhere, so Run must come before any of them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using dalnetix.Data;
using dalnetix.UI.Extension;
using dalnetix.UI.Components;

namespace dalnetix.UI.Popup
{
	public class CColorSliderPopup
		: CBaseColorPickerPopup
	{
		#region - instance -

		private static CColorSliderPopup item;
		/// <summary>
		/// Created on first access and shared by every caller, including CColorPickerPopup.
		/// </summary>
		public static CColorSliderPopup Item
		{
			get
			{
				if (item == null)
				{
					item = new CColorSliderPopup();
				}

				return item;
			}
		}

		#endregion

		private CSlider sliderRed;
		private CSlider sliderGreen;
		private CSlider sliderBlue;
		private CSlider sliderWhite;
        private bool hasWhiteSlider;

		/// <summary>
		/// Hides the base static field. Only LoadDesignData fills it, and Run passes it to the base
		/// Run.
		/// </summary>
		protected static new Data data;

		public CColorSliderPopup()
		{
		}

		public static void LoadDesignData(XmlReader xml)
		{
			if (data == null)
				data = new CColorSliderPopup.Data(xml);
		}

		public override void Run(System.Windows.Controls.Panel display)
		{
			if (data != null)
			{
				Run(display, data);

				// slider red
				sliderRed = new CSlider(data.SliderRedData);
				sliderRed.onSlide += onSlideRed;
				sliderRed.onClick += onClickRed;
				sliderRed.Range = 255;
				sliderRed.run(this);

				// slider green
				sliderGreen = new CSlider(data.SliderGreenData);
				sliderGreen.onSlide += onSlideGreen ;
				sliderGreen.onClick += onClickGreen;
				sliderGreen.Range = 255;
				sliderGreen.run(this);

				// slider blue
				sliderBlue = new CSlider(data.SliderBlueData);
				sliderBlue.onSlide += onSlideBlue;
				sliderBlue.onClick += onClickBlue;
				sliderBlue.Range = 255;
				sliderBlue.run(this);

				// slider white				
				if (data.SliderWhiteData != null)
				{
					sliderWhite = new CSlider(data.SliderWhiteData);
					if (sliderWhite != null)
                    {
                        sliderWhite.onSlide += onSlideWhite;
                        sliderWhite.onClick += onClickWhite;
                        sliderWhite.Range = 255;
                        sliderWhite.run(this);
                    }
				}
            }
            
        }

		public void Show(string title,object test, Action<PopupResult> onFinish)
		{
			base.Show(title, onFinish);

			// A failure here, such as no layout having been loaded, is logged rather than thrown.
			try
			{
				BackgroundIcon._icon = data.BackgroundIconName;
			}
			catch (Exception e)
			{
				CLog.logError(this.GetType().FullName, e);
			}
		}

		/// <summary>
		/// Both slider positions come from the layout. With a white slider, only one of saturation
		/// and brightness shows, and saturation then takes brightness's place; without one, both
		/// show. The inner Show resolves to the object-typed overload above, since C# prefers the
		/// most derived class, so only title and onFinish reach base.Show. RGB is assigned after
		/// that, and setSlider then moves the sliders to rgb.
		/// </summary>
		public void Show(string title, string text, Action<PopupResult> onFinish, IMarkableCanvas owner, RGBValue rgb, ColorSpace colorspace, bool whiteSlider, bool useSaturation)
		{
			this.Owner = owner;
            this.ColorSpace = colorspace;
            this.hasWhiteSlider = whiteSlider;

            this.saturationSlider.Visibility = Visibility.Visible;
            this.saturationSlider.SetValue(Canvas.LeftProperty, (double)CColorSliderPopup.data.SaturationSliderData.Left);
            this.saturationSlider.SetValue(Canvas.TopProperty, (double)CColorSliderPopup.data.SaturationSliderData.Top);
            this.brightnessSlider.Visibility = Visibility.Visible;
            this.brightnessSlider.SetValue(Canvas.LeftProperty, (double)CColorSliderPopup.data.BrightnessSliderData.Left);
            this.brightnessSlider.SetValue(Canvas.TopProperty, (double)CColorSliderPopup.data.BrightnessSliderData.Top);

            if (hasWhiteSlider)
            {
                if (this.sliderWhite != null)
                    this.sliderWhite.Visibility = Visibility.Visible;

                if (useSaturation)
                {
                    this.saturationSlider.SetValue(Canvas.LeftProperty, (double)CColorSliderPopup.data.BrightnessSliderData.Left);
                    this.saturationSlider.SetValue(Canvas.TopProperty, (double)CColorSliderPopup.data.BrightnessSliderData.Top);
                    this.brightnessSlider.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.saturationSlider.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (this.sliderWhite != null)
                {
                    this.sliderWhite.Visibility = Visibility.Hidden;
                }
            }
            
			Show(title, text, onFinish);
			this.RGB = rgb;
            this.setSlider(rgb);
		}

		/// <summary>
		/// The sliders are moved before the base stores the value.
		/// </summary>
		protected override void SetRGB(RGBValue value)
		{
            this.setSlider(value);
			base.SetRGB(value);
		}

		public override void onKeyUp(int key, bool isPrimary)
		{
			Key requestedKey = (Key)key;
			switch (requestedKey)
			{
				case Key.OK:
				case Key.EXIT: base.onKeyUp(key, isPrimary); break;

				// RED and GREEN are consumed without action, so they never reach the base handler.
				case Key.RED: break;
				case Key.GREEN: break;

				default: base.onKeyUp(key, isPrimary); break;
			}
		}

		/// <summary>
		/// Opens the shared colour pad. The Save variant below differs only in the fifth argument.
		/// </summary>
		protected override void onClickColorPad()
		{
			CColorPadPopup.Item.Show("Test", null, onFinishColorPad, null, false, false);
		}

		protected override void onClickColorPadSave()
        {
            CColorPadPopup.Item.Show("Test", null, onFinishColorPad, null, true, false);
        }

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
			// Update leaves the pad open; OK and Cancel hide it.
			if (_result != PopupResult.Update)
                CColorPadPopup.Item.Hide();
		}
            
        /// <summary>
        /// Needs Run first, and the white slider is set only when it was built.
        /// </summary>
        void setSlider(RGBValue val)
        {
            sliderRed.SliderValue = val.ColorRed;
            sliderGreen.SliderValue = val.ColorGreen;
            sliderBlue.SliderValue = val.ColorBlue;

            if(sliderWhite != null)
                sliderWhite.SliderValue = val.ColorWhite;
        }

		#region methods for sliders
		/// <summary>
		/// Slide handlers rebuild RGB with one channel replaced and the others kept, including
		/// white, and only click handlers call ToKNX. For example, sliding red to 200 on (10, 20,
		/// 30, 40) gives (200, 20, 30, 40).
		/// </summary>
		void onSlideRed(double value)
		{
			RGB = new RGBValue(value, RGB.ColorGreen, RGB.ColorBlue, RGB.ColorWhite);
		}
		void onClickRed(double value)
		{
			RGB = new RGBValue(value, RGB.ColorGreen, RGB.ColorBlue, RGB.ColorWhite);
			ToKNX();
		}

		void onSlideGreen(double value)
		{
			RGB = new RGBValue(RGB.ColorRed, value, RGB.ColorBlue, RGB.ColorWhite);
		}
		void onClickGreen(double value)
		{
			RGB = new RGBValue(RGB.ColorRed, value, RGB.ColorBlue, RGB.ColorWhite);
			ToKNX();
		}

		void onSlideBlue(double value)
		{
			RGB = new RGBValue(RGB.ColorRed, RGB.ColorGreen, value, RGB.ColorWhite);
		}
		void onClickBlue(double value)
		{
			RGB = new RGBValue(RGB.ColorRed, RGB.ColorGreen, value, RGB.ColorWhite);
			ToKNX();
		}

		void onSlideWhite(double value)
		{
            // ColorWhite is written again on the stored value, and the preview is refreshed here
            // explicitly.
            RGB = new RGBValue(RGB.ColorRed, RGB.ColorGreen, RGB.ColorBlue, value);
            RGB.ColorWhite = value;
            UpdatePreview(RGB);
		}
		void onClickWhite(double value)
		{
			RGB = new RGBValue(RGB.ColorRed, RGB.ColorGreen, RGB.ColorBlue, value);
            RGB.ColorWhite = value;
            ToKNX();
		}
		#endregion

        /// <summary>
        /// Stamps colorWhite onto the caller's rgb before the base update, then moves the sliders
        /// to match.
        /// </summary>
        protected override void UpdateRGB(RGBValue rgb, double colorWhite)
        {
            rgb.ColorWhite = colorWhite;
        
            base.UpdateRGB(rgb, colorWhite);
            this.setSlider(rgb);
        }

        protected override void ToKNX()
        {
            base.ToKNX();
        }

		protected new class Data
			: CBaseColorPickerPopup.Data
		{
			public CSliderData SliderRedData { get; private set; }
			public CSliderData SliderGreenData { get; private set; }
			public CSliderData SliderBlueData { get; private set; }

			public CSliderData SliderWhiteData { get; private set; }

			public Data(XmlReader xml)
				: base(xml)
			{ }

			protected override void LoadDataAdditions(XmlReader xml)
			{
				while (xml.Read())
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
							// Each slider element overwrites any earlier one of the same name.
							// Unknown elements go to the base loader as a subtree.
							case "slider_red": SliderRedData = new CSliderData(xml); break;
							case "slider_green": SliderGreenData = new CSliderData(xml); break;
							case "slider_blue": SliderBlueData = new CSliderData(xml); break;
							case "slider_white": SliderWhiteData = new CSliderData(xml); break;
							default: 
								using(XmlReader subTree = xml.ReadSubtree())
									base.LoadDataAdditions(subTree);
								break;
						}
					}
				}
			}
		}
	}
}
