using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace dalnetix
{
    // Design XML: <txt left="0" top="0" width="100" height="20" text="#key" font="Arial" size="14" color="#FFFFFF"
    //                  bold="false" italic="false" align="left|center|right" valign="top|center|bottom" wrap="false"/>
    // text: a "#key" is translated (CTranslate); size in pixels (default 14); color as #RRGGBB, #AARRGGBB or a colour
    // name (default White); valign default center. A leaf element: only its attributes are read and the reader stays on
    // it (the chart data builds several CTextData from one element).
    public class CTextData
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        public string Font;
        public double Size = 14;
        public string Color;
        public bool Bold;
        public bool Italic;
        public bool Wrap;
        public string Align;
        public string VAlign;

        public string myText { get; set; }
        /// <summary>
        /// A read-only view of myText.
        /// </summary>
        public string _text { get { return myText; } }

        public CTextData(string _text, int _left, int _top, int _width, int _height)
        {
            myText = _text;
            Left = _left;
            Top = _top;
            Width = _width;
            Height = _height;
        }

        public CTextData(XmlReader xml)
        {
            xml.MoveToContent();
            // An element without attributes keeps every default, including size 14.
            if (xml.HasAttributes)
            {
                int.TryParse(xml.GetAttribute("left"), out Left);
                int.TryParse(xml.GetAttribute("top"), out Top);
                int.TryParse(xml.GetAttribute("width"), out Width);
                int.TryParse(xml.GetAttribute("height"), out Height);
                myText = xml.GetAttribute("text");
                Font = xml.GetAttribute("font");
                double size;
                // Invariant culture makes "14.5" parse on any system locale. A zero, negative or
                // invalid size keeps 14.
                if (double.TryParse(xml.GetAttribute("size"), System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out size) && size > 0)
                    Size = size;
                Color = xml.GetAttribute("color");
                // bool.TryParse accepts "true"/"false" in any case; anything else gives false.
                bool.TryParse(xml.GetAttribute("bold"), out Bold);
                bool.TryParse(xml.GetAttribute("italic"), out Italic);
                bool.TryParse(xml.GetAttribute("wrap"), out Wrap);
                Align = xml.GetAttribute("align");
                VAlign = xml.GetAttribute("valign");
            }
        }
    }

    // A text field on a Canvas, laid out from CTextData; a "#key" text is shown translated (CTranslate).
    public class CText : Canvas
    {
        // <check text="true"> in the client config: log texts whose translation key is missing
        public static bool checkMode;

        private CTextData myData;
        private Grid myGrid;
        private TextBlock myTextBlock;
        private Panel myParent;

        public static CText create(CTextData _data, Canvas _parent)
        {
            // Null data gives null, so callers check the result.
            if (_data == null) return null;
            CText text = new CText(_data);
            text.run(_parent);
            return text;
        }

        public CText(CTextData _data)
        {
            myData = _data;
            myTextBlock = new TextBlock();
            myGrid = new Grid();
            myGrid.Children.Add(myTextBlock);
            Children.Add(myGrid);
            // Clipping keeps text that does not fit from being drawn outside the field.
            ClipToBounds = true;
            _left = _data.Left;
            _top = _data.Top;
            _width = _data.Width;
            _height = _data.Height;
            Reload();
            // Goes through the setter, so a "#key" text is translated.
            _text = _data.myText;
        }

        public string _text
        {
            get { return myTextBlock.Text; }
            set
            {
                // A null translation shows as empty text.
                string text = CTranslate.translate(value) ?? string.Empty;
                myTextBlock.Text = text;
                // A text that still starts with "#" after translation is logged only in check
                // mode.
                if (checkMode && text.StartsWith("#"))
                    CLog.logInfo("Quad-FW", "CText: no translation for " + text);
            }
        }

        public bool _visible
        {
            get { return Visibility == Visibility.Visible; }
            // Hidden keeps the field's place in the layout, unlike Collapsed.
            set { Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public Color _fontColor
        {
            // A foreground that is not a solid brush reads as White.
            get { SolidColorBrush brush = myTextBlock.Foreground as SolidColorBrush; return brush != null ? brush.Color : Colors.White; }
            set { myTextBlock.Foreground = new SolidColorBrush(value); }
        }

        public int _left
        {
            // The constructor always sets Left, so the value is never the unset NaN.
            get { return (int)(double)GetValue(LeftProperty); }
            set { SetValue(LeftProperty, (double)value); }
        }

        public int _top
        {
            get { return (int)(double)GetValue(TopProperty); }
            set { SetValue(TopProperty, (double)value); }
        }

        public int _width
        {
            get { return (int)Width; }
            // Negative sizes are clamped to 0. The grid gets the same size so alignment applies
            // within the field.
            set { Width = myGrid.Width = Math.Max(0, value); }
        }

        public int _height
        {
            get { return (int)Height; }
            set { Height = myGrid.Height = Math.Max(0, value); }
        }

        public void run(Canvas _parent)
        {
            myParent = _parent;
            run();
        }

        public void run()
        {
            // Adds the text back to the parent that clear removed it from; does nothing while it
            // is still attached.
            if (Parent == null && myParent != null) myParent.Children.Add(this);
            Visibility = Visibility.Visible;
        }

        public void clear()
        {
            Panel parent = Parent as Panel;
            if (parent != null)
            {
                // The parent is remembered so that run() can add the text back.
                myParent = parent;
                parent.Children.Remove(this);
            }
        }

        // Applies font, colour and alignment of the design data again (e.g. after a theme change).
        public void Reload()
        {
            // An unknown colour makes ConvertFromString throw. The error is logged, and wrapping
            // and alignment after it stay unapplied.
            try
            {
                if (!string.IsNullOrEmpty(myData.Font)) myTextBlock.FontFamily = new FontFamily(myData.Font);
                myTextBlock.FontSize = myData.Size;
                myTextBlock.FontWeight = myData.Bold ? FontWeights.Bold : FontWeights.Normal;
                myTextBlock.FontStyle = myData.Italic ? FontStyles.Italic : FontStyles.Normal;
                myTextBlock.Foreground = new SolidColorBrush(string.IsNullOrEmpty(myData.Color)
                    ? Colors.White : (Color)ColorConverter.ConvertFromString(myData.Color));
                myTextBlock.TextWrapping = myData.Wrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
                // The ellipsis is shown only when the text does not wrap.
                myTextBlock.TextTrimming = myData.Wrap ? TextTrimming.None : TextTrimming.CharacterEllipsis;
                switch (myData.Align)
                {
                    case "center": myTextBlock.TextAlignment = TextAlignment.Center; break;
                    case "right": myTextBlock.TextAlignment = TextAlignment.Right; break;
                    default: myTextBlock.TextAlignment = TextAlignment.Left; break;
                }
                switch (myData.VAlign)
                {
                    case "top": myTextBlock.VerticalAlignment = VerticalAlignment.Top; break;
                    case "bottom": myTextBlock.VerticalAlignment = VerticalAlignment.Bottom; break;
                    default: myTextBlock.VerticalAlignment = VerticalAlignment.Center; break;
                }
            }
            catch (Exception e)
            {
                CLog.logError("Quad-FW", "CText.Reload", e);
            }
        }

        // Shows the text wrapped over the lines of the field and hands the leading part that fits (cut at a blank
        // where possible) to onSliceComplete, so the caller can page the rest into the next field.
        public void setMultilineText(string _value, Action<string> _onSliceComplete)
        {
            // Overrides the design's wrapping and alignment; Reload brings them back.
            myTextBlock.TextWrapping = TextWrapping.Wrap;
            myTextBlock.TextTrimming = TextTrimming.None;
            myTextBlock.VerticalAlignment = VerticalAlignment.Top;
            _text = _value;
            if (_onSliceComplete == null) return;

            string slice = _value ?? string.Empty;
            while (slice.Length > 0 && !fits(slice))
            {
                // Searching from the second-last character ignores a trailing blank, so the slice
                // always gets shorter. "ab cd ef" becomes "ab cd", then "ab". With no blank past
                // index 0, one character is dropped.
                int blank = slice.Length > 1 ? slice.LastIndexOf(' ', slice.Length - 2) : -1;
                slice = blank > 0 ? slice.Substring(0, blank) : slice.Substring(0, slice.Length - 1);
            }
            // The slice is empty when not even one character fits.
            _onSliceComplete(slice);
        }

        private bool fits(string _value)
        {
            TextBlock probe = new TextBlock();
            probe.Text = _value;
            probe.FontFamily = myTextBlock.FontFamily;
            probe.FontSize = myTextBlock.FontSize;
            probe.FontWeight = myTextBlock.FontWeight;
            probe.FontStyle = myTextBlock.FontStyle;
            probe.TextWrapping = TextWrapping.Wrap;
            // Measured at the field's width with unlimited height; the text fits if its height
            // stays within the field's height.
            probe.Measure(new Size(Width, double.PositiveInfinity));
            return probe.DesiredSize.Height <= Height;
        }
    }
}
