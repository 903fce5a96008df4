/*
 * Shows a hue ring colour picker on top of CBaseColorPickerPopup: a ring, a knob marking the
 * current hue, and a preview filled with the current colour. The layout is parsed once from XML
 * into the static Data. Run builds the visuals from it, and Show must follow Run because it places
 * the knob. Pressing on any visual starts a drag, moving sets Hue, and releasing sets Hue and
 * calls ToKNX. The ColorSlider and ColorPadSave keys open the slider and colour pad popups, and
 * the slider popup's colour is copied back in onFinishColorSlider.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using dalnetix.Data;
using dalnetix.UI.Panel;
using dalnetix.UI.Extension;
using dalnetix.Event;

namespace dalnetix.UI.Popup
{
	public class CColorPickerPopup
		: CBaseColorPickerPopup
	{
		#region - Instance -

		private static CColorPickerPopup item;
		/// <summary>
		/// Created on first access and reused by every later call.
		/// </summary>
		public static CColorPickerPopup Item
		{
			get
			{
				if (item == null)
				{
					item = new CColorPickerPopup();
				}

				return item;
			}
		}

		#endregion

		/// <summary>
		/// Hides the base static field. Only LoadDesignData fills it, and Run passes it explicitly
		/// to the base Run.
		/// </summary>
		protected static new Data data;

		private CIconVector colorRing;
		private CIconVector colorRingKnob;
		private CIconVector colorPreview2;
		private CIconVector colorRing_White;
		private CIconVector colorRing_Black;

		public CColorPickerPopup() { }

		/// <summary>
		/// Only the first call parses; later calls keep the existing layout.
		/// </summary>
		public static void LoadDesignData(XmlReader xml)
		{
			if (data == null)
			{
				data = new CColorPickerPopup.Data(xml);
			}
		}

		public override void Run(System.Windows.Controls.Panel display)
		{
			if (data != null)
			{
				Run(display, data);

				// Display Color Ring.
				colorRing = new CIconVector(data.ColorRingData);

                // Built on the first Run only, with the ring's size and position so it overlays
                // the ring.
                if (colorRing_White == null)
                {
                    colorRing_White = CIconVector.create(data.ColorRing_White, colorRing._width, colorRing._height, this);
                    colorRing_White._top = colorRing._top;
                    colorRing_White._left = colorRing._left;
                    colorRing_White.Opacity = 1.0;
                }
                colorRing.run(this);
				// The ring, the preview and the knob share these handlers, and positions are
				// always measured against colorRing, so a press on any of them steers the hue.
				colorRing.MouseMove += onColorRing_MouseMove;
				colorRing.MouseLeftButtonDown += onColorRing_MouseLeftButtonDown;
				colorRing.MouseLeftButtonUp += onColorRing__MouseLeftButtonUp;

				// Display Color Preview.
				colorPreview2 = new CIconVector(data.ColorPreview2Data);
				colorPreview2.runShape(this, data.ColorPreview2Data);
				colorPreview2.MouseMove += onColorRing_MouseMove;
				colorPreview2.MouseLeftButtonDown += onColorRing_MouseLeftButtonDown;
				colorPreview2.MouseLeftButtonUp += onColorRing__MouseLeftButtonUp;

				// Display Color Ring Knob.
				colorRingKnob = new CIconVector(data.ColorRingKnobData);
				colorRingKnob.run(this);
				colorRingKnob.MouseMove += onColorRing_MouseMove;
				colorRingKnob.MouseLeftButtonDown += onColorRing_MouseLeftButtonDown;
				colorRingKnob.MouseLeftButtonUp += onColorRing__MouseLeftButtonUp;
			}
		}

		public void Show(string title, object test, Action<PopupResult> onFinish)
		{
			base.Show(title, onFinish);
		}

		/// <summary>
		/// ColorSpace is set before selectSaturationSlider because the brightness brush depends on
		/// it, and the knob starts at 90 degrees, which is hue 0. The final Show resolves to the
		/// object-typed overload, because C# prefers applicable methods of the most derived class,
		/// so only title and onFinishColorPicker reach base.Show.
		/// </summary>
		public void Show(string title, string text, Action<PopupResult> onFinishColorPicker, Action<PopupResult> onFinishColorSlider, IMarkableCanvas owner, RGBValue rgbVal, bool useSaturation, ColorSpace colorspace, bool whiteSlider)
		{
			this.Owner = owner;
			if (BackgroundIcon != null)
			{
				this.BackgroundIcon._icon = data.BackgroundIconName;
			}
			this.ColorSpace = colorspace;
            sliderFlag = whiteSlider;
            this.useSaturation = useSaturation;

            selectSaturationSlider(useSaturation);
            CalculatePointer(90.0);
			this.RGB = rgbVal;
			Show(title, text, onFinishColorPicker);
		}
	
		public override void onKeyUp(int key, bool isPrimary)
		{
			// OK, EXIT and unlisted keys go to the base handler.
			var requestedKey = (Key)key;
			switch (requestedKey)
			{
				case Key.OK: 
				case Key.EXIT: base.onKeyUp(key, isPrimary); break;

				case Key.ColorSlider: onClickColorSlider(); break;
				case Key.ColorPadSave: onClickColorPadSave(); break;
				case Key.ColorPad: onClickColorPad(); break;

				default: base.onKeyUp(key, isPrimary); break;
			}
		}

		protected virtual void onClickColorPadSave()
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
			// Update keeps the pad open; OK and Cancel hide it.
			if (_result != PopupResult.Update)
				CColorPadPopup.Item.Hide();
		}

		protected virtual void onClickColorSlider()
		{
			// The slider popup works on a new RGBValue, so this popup's RGB changes only when
			// onFinishColorSlider copies the result back.
			CColorSliderPopup.Item.Show("SLIDER", null, onFinishColorSlider, null, new RGBValue(RGB.ColorRed, RGB.ColorGreen, RGB.ColorBlue), ColorSpace, sliderFlag, useSaturation);
		}

		protected virtual void onFinishColorSlider(PopupResult _result)
		{
			// Copied back for every result, including Cancel. Only Update also calls OnUpdate and
			// keeps the slider popup open.
			RGB.CopyColorFromRGB(CColorSliderPopup.Item.RGB);
			UpdatePreview(RGB);
			switch (_result)
			{
				case PopupResult.Update:
					OnUpdate();
					break;
				case PopupResult.OK:
					break;
				case PopupResult.Cancel:
					break;
			}
			if (_result != PopupResult.Update)
				CColorSliderPopup.Item.Hide();
		}

		/// <summary>
		/// Exactly one of the two sliders is visible, and only that one gets a fresh background
		/// brush.
		/// </summary>
		private void selectSaturationSlider(bool useSaturation)
        {
            if (useSaturation)
            {
                this.saturationSlider.Visibility = Visibility.Visible;
                this.brightnessSlider.Visibility = Visibility.Hidden;
                this.saturationSlider.BrushBG = Preview_RGB.SliderBrushSaturation_HSB();
            }
            else
            {
                this.saturationSlider.Visibility = Visibility.Hidden;
                this.brightnessSlider.Visibility = Visibility.Visible;
                this.brightnessSlider.BrushBG = Preview_RGB.SliderBrushBrightness(ColorSpace);
            }
        }

		#region - Color Picker -

		bool pickerActive = false;

		void onColorRing_MouseLeftButtonDown(object sender, System.Windows.Input.MouseEventArgs e)
		{
			pickerActive = true;
			// Picking while the colour is off starts from full saturation and half brightness.
			if (isOff)
			{
				Saturation = 1.0;
				Brightness = 0.5;
				isOff = false;
			}
		}

		/// <summary>
		/// Ends the drag; unlike MouseMove it also calls ToKNX.
		/// </summary>
		void onColorRing__MouseLeftButtonUp(object sender, System.Windows.Input.MouseEventArgs e)
		{
			pickerActive = false;

			Point position = e.GetPosition(colorRing);
			// Subtracting 90 and wrapping negatives puts hue 0 at the top, growing clockwise. A
			// point right of the centre gives 180 - 90 = 90, and one above gives 90 - 90 = 0.
			double angle = CalculateAngle(position) - 90;
			if (angle < 0)
                angle += 360;

			Hue = angle;
			ToKNX();
		}

		void onColorRing_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (pickerActive)
			{
				Point position = e.GetPosition(colorRing);
				double angle = CalculateAngle(position) - 90;
 				if (angle < 0)
					angle += 360;

				Hue = angle;	
			}
		}

		/// <summary>
		/// Each hue change moves the knob; the 90 added here undoes the 90 that the mouse handlers
		/// subtract.
		/// </summary>
		protected override void SetHue(double value)
		{
			base.SetHue(value);
			CalculatePointer(Hue + 90);
		}

		#region - color preview -

        protected override void UpdatePreview(RGBValue rgb)
		{
            base.UpdatePreview(rgb);
            colorPreview2.myShape.SetColor(RGB.NormalizeRGBW(rgb));
		}

		#endregion

		#endregion

		#region - utilities -

		double DegreeToRadian(double angle)
		{
			return Math.PI * angle / 180.0;
		}

		/// <summary>
		/// Vector.AngleBetween gives -180 to 180 degrees from the rightward reference, with screen
		/// y pointing down. Adding 180 yields 0 to 360, for example 270 for a point straight below
		/// the centre.
		/// </summary>
		double CalculateAngle(Point pnt)
		{
			Point centerPoint = new Point(colorRing.Width / 2, colorRing.Height / 2);
			Vector vector1 = new Vector(100, 0);
			Vector vector2 = new Vector(pnt.X - centerPoint.X, pnt.Y - centerPoint.Y);
			return Vector.AngleBetween(vector1, vector2) + 180;
		}

		/// <summary>
		/// Keeps the knob inside the ring by insetting the radius by half the knob. With a 200
		/// ring, a 20 knob and angle 90: Top = ringTop + 100 - 90 - 10 = ringTop, and Left =
		/// ringLeft + 100 + 0 - 10 = ringLeft + 90, which is the top centre.
		/// </summary>
		void CalculatePointer(double angle)
		{
			Point centerPoint = new Point(colorRing.Width / 2, colorRing.Height / 2);

			double x = (colorRing.Width / 2 - (colorRingKnob.Width / 2)) * Math.Sin(DegreeToRadian(angle));
			double y = (colorRing.Height / 2 - (colorRingKnob.Height / 2)) * Math.Cos(DegreeToRadian(180 - angle));

			colorRingKnob.SetValue(Canvas.TopProperty, centerPoint.X + colorRing.Top() - x - (colorRingKnob.Width / 2));
			colorRingKnob.SetValue(Canvas.LeftProperty, centerPoint.Y + colorRing.Left() + y - (colorRingKnob.Height / 2));
		}

		/// <summary>
		/// Uses 60-degree sectors starting at 30, each holding one channel at 255 while another
		/// ramps through CalcColor. For example, 60 gives red 255, green 0 and blue 255 - 127 =
		/// 128. Angles outside 0 up to 360 stay black.
		/// </summary>
		RGBValue ColorFromAngle(double angle)
		{
			var val = new RGBValue(0, 0, 0);
			if (angle >= (0 + 30) && angle < (60 + 30))
			{
				val.ColorRed = 255;
				val.ColorGreen = 0;
				val.ColorBlue = (byte)(255 - CalcColor(angle - 30));
			}
			else if (angle >= (60 + 30) && angle < (120 + 30))
			{
				val.ColorRed = 255;
				val.ColorGreen = CalcColor(angle - 90);
				val.ColorBlue = 0;
			}
			else if (angle >= (120 + 30) && angle < (180 + 30))
			{
				val.ColorGreen = 255;
				val.ColorRed = (byte)(255 - CalcColor(angle - 150));
				val.ColorBlue = 0;
			}
			else if (angle >= (180 + 30) && angle < (240 + 30))
			{
				val.ColorRed = 0;
				val.ColorGreen = 255;
				val.ColorBlue = CalcColor(angle - 210);
			}
			else if (angle >= (240 + 30) && angle < (300 + 30))
			{
				val.ColorRed = 0;
				val.ColorBlue = 255;
				val.ColorGreen = (byte)(255 - CalcColor(angle - 270));
			}
			else if (angle >= (300 + 30) && angle < (360))
			{
				val.ColorRed = CalcColor(angle - 330);
				val.ColorGreen = 0;
				val.ColorBlue = 255;
			}
			else if (angle >= (0) && angle < (30))
			{
				val.ColorRed = CalcColor(angle + 30);
				val.ColorGreen = 0;
				val.ColorBlue = 255;
			}
			return val;
		}

		Point pointerPosition = new Point();
		/// <summary>
		/// Sets RGB from ColorFromAngle without the hue offset, shows the angle in the title, and
		/// repaints both slider backgrounds.
		/// </summary>
		void CalculateColor(Point pnt)
		{
			pointerPosition = pnt;
			Point centerPoint = new Point(colorRing.Width / 2, colorRing.Height / 2);
			Vector vector1 = new Vector(100, 0);
			Vector vector2 = new Vector(pnt.X - centerPoint.X, pnt.Y - centerPoint.Y);
			double angle = Vector.AngleBetween(vector1, vector2) + 180;

			Title._text = angle.ToString("0.0");
			RGB = ColorFromAngle(angle);

			saturationSlider.BrushBG = RGB.SliderBrushSaturation(ColorSpace);
			brightnessSlider.BrushBG = RGB.SliderBrushBrightness(ColorSpace);
		}

		/// <summary>
		/// Maps 0 to 60 onto 0 to 255, truncating: 30 gives 127.5, stored as 127.
		/// </summary>
		byte CalcColor(double val)
		{
			return (byte)(255 * val / 60);
		}

		#endregion

		protected new class Data
			: CBaseColorPickerPopup.Data
		{
			public CIconVectorData ColorRingData { get; private set; }
			public CIconVectorData ColorRingKnobData { get; private set; }
			public CIconVectorShapeData ColorPreview2Data { get; private set; }
            public string ColorRing_White { get; private set; }
            public string ColorRing_Black { get; private set; }

			public Data(XmlReader xml)
				:base(xml)
			{ }

			/// <summary>
			/// preview3 is ignored. Unknown elements go to the base loader as a subtree, so it
			/// reads only that element.
			/// </summary>
			protected override void LoadDataAdditions(XmlReader xml)
			{
				while (xml.Read())
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
                            case "preview3":
                                break;
							case "ring":
                                this.ColorRing_White = xml.GetAttribute("white");
                                this.ColorRing_Black = xml.GetAttribute("black");
                                ColorRingData = new CIconVectorData(xml);
								break;
							case "preview2":
                                ColorPreview2Data = new CIconVectorShapeData(xml);
                                break;
							case "knob":
								ColorRingKnobData = new CIconVectorData(xml);
								break;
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
