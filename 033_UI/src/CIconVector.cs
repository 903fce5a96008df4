using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using dalnetix.Core.Extension;

namespace dalnetix
{
    // Design XML: <ico left="0" top="0" width="50" height="50" ico="name.xaml"/>
    // ico: a XAML icon of the icon archives (CIconVector.addArchiv). A leaf element: only its attributes are read and the
    // reader stays on it (the chart data builds several CIconVectorData from one element).
    public class CIconVectorData
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;

        public string _icon { get; set; }

        public CIconVectorData(string _icon, int _left, int _top, int _width, int _height)
        {
            this._icon = _icon;
            Left = _left;
            Top = _top;
            Width = _width;
            Height = _height;
        }

        public CIconVectorData(XmlReader xml)
        {
            xml.MoveToContent();
            // Without attributes the subclass hook is not called, so its defaults stay.
            if (xml.HasAttributes)
            {
                int.TryParse(xml.GetAttribute("left"), out Left);
                int.TryParse(xml.GetAttribute("top"), out Top);
                int.TryParse(xml.GetAttribute("width"), out Width);
                int.TryParse(xml.GetAttribute("height"), out Height);
                _icon = xml.GetAttribute("ico");
                LoadAttributeAdditions(xml);
            }
        }

        /// <summary>
        /// Called from the base constructor. Derived field initializers have already run by then in
        /// C#, so defaults such as ShapeThickness = 1 hold.
        /// </summary>
        protected virtual void LoadAttributeAdditions(XmlReader xml)
        {
        }
    }

    // Design XML: <ico left top width height ico shape="RECTANGLE|CIRCLE|ELLIPSE" shape_color="#RRGGBB" shape_thickness="1"
    //                  shape_margin="0" shape_fill="true"/>  an icon with a coloured shape drawn over it (CShape).
    public class CIconVectorShapeData : CIconVectorData
    {
        public SHAPE_TYPE ShapeType;
        public string ShapeColor;
        public int ShapeThickness = 1;
        public int ShapeMargin;
        public bool FillShape = true;

        public CIconVectorShapeData(XmlReader xml) : base(xml)
        {
        }

        protected override void LoadAttributeAdditions(XmlReader xml)
        {
            ShapeType = ShapeType.Parse<SHAPE_TYPE>(xml.GetAttribute("shape"), true);
            ShapeColor = xml.GetAttribute("shape_color");
            // A failed TryParse sets 0, so the default 1 is restored.
            if (!int.TryParse(xml.GetAttribute("shape_thickness"), out ShapeThickness)) ShapeThickness = 1;
            int.TryParse(xml.GetAttribute("shape_margin"), out ShapeMargin);
            // A missing attribute keeps true. A value that is neither "true" nor "false" gives
            // false, because TryParse sets its out value to false.
            if (xml.GetAttribute("shape_fill") != null) bool.TryParse(xml.GetAttribute("shape_fill"), out FillShape);
        }
    }

    // A XAML vector icon from the icon archives, scaled into its area on a Canvas.
    public class CIconVector : Canvas
    {
        // <check icon="true"> in the client config: log icons missing in the archives
        public static bool checkMode;
        internal static CIconVectorArchiv IconArchive = new CIconVectorArchiv();

        public CShape myShape = new CShape();

        private string myIconName;
        private Canvas myIcon;
        private Panel myParent;
        private bool myEnabled = true;
        private int myClipTop;
        /// <summary>
        /// -1 means "up to the current height" (see _clipBottom).
        /// </summary>
        private int myClipBottom = -1;
        private int myPercentFromLeft = 100;

        public static void addArchiv(Stream _archData)
        {
            IconArchive.addArchiv(_archData);
        }

        public static CIconVector create(CIconVectorData _data, Canvas _parent)
        {
            if (_data == null) return null;
            CIconVector icon = new CIconVector(_data);
            icon.run(_parent);
            return icon;
        }

        /// <summary>
        /// The icon sits at 0,0 in the parent with the given size. A null or empty name gives an
        /// empty icon canvas.
        /// </summary>
        public static CIconVector create(string _icon, int _width, int _height, Canvas _parent)
        {
            CIconVector icon = new CIconVector(_icon, 0, 0, _width, _height);
            icon.run(_parent);
            return icon;
        }

        public CIconVector(CIconVectorData _data) : this(_data._icon, _data.Left, _data.Top, _data.Width, _data.Height)
        {
        }

        /// <summary>
        /// run() here has no parent yet and only loads the icon. A later run(parent) adds it
        /// without loading again.
        /// </summary>
        public CIconVector(string _icon, int _left, int _top, int _width, int _height)
        {
            myIconName = _icon;
            this._left = _left;
            this._top = _top;
            Width = _width;
            Height = _height;
            run();
        }

        public string _icon
        {
            get { return myIconName; }
            set
            {
                // Same name with a loaded icon does nothing. Same name after a failed load
                // retries.
                if (value == myIconName && myIcon != null) return;
                // Release before renaming: returnDepotIcon uses myIconName, so the old icon goes
                // back under its own name.
                releaseIcon();
                myIconName = value;
                loadIcon();
            }
        }

        public bool _enabled
        {
            get { return myEnabled; }
            set { myEnabled = value; IsEnabled = value; Opacity = value ? 1.0 : 0.4; }
        }

        public bool _visible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public int _left
        {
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
            set { Width = value; scaleIcon(); updateClip(); }
        }

        public int _height
        {
            get { return (int)Height; }
            set { Height = value; scaleIcon(); updateClip(); }
        }

        // visible part: the rows from _clipTop to _clipBottom and the columns up to _percentFromLeft of the width
        public int _clipTop
        {
            get { return myClipTop; }
            set { myClipTop = value; updateClip(); }
        }

        public int _clipBottom
        {
            get { return myClipBottom < 0 ? (int)Height : myClipBottom; }
            set { myClipBottom = value; updateClip(); }
        }

        public int _percentFromLeft
        {
            get { return myPercentFromLeft; }
            // Clamped to 0..100.
            set { myPercentFromLeft = Math.Max(0, Math.Min(100, value)); updateClip(); }
        }

        public void run(Canvas _parent)
        {
            myParent = _parent;
            run();
        }

        public void run()
        {
            // The Parent check makes repeated run calls safe against a second add.
            if (Parent == null && myParent != null) myParent.Children.Add(this);
            loadIcon();
        }

        public void runShape(Canvas _parent, CIconVectorShapeData _data)
        {
            run(_parent);
            // ConvertFromString throws on a string it cannot parse as a colour.
            Brush color = string.IsNullOrEmpty(_data.ShapeColor) ? myShape.ShapeColor
                        : new SolidColorBrush((Color)ColorConverter.ConvertFromString(_data.ShapeColor));
            runShape(_data.ShapeType, color, _data.ShapeThickness, _data.ShapeMargin, _data.FillShape);
        }

        public void runShape(SHAPE_TYPE _type, Brush _color, int _thickness, int _margin, bool _fill)
        {
            // Cleared first so repeated calls do not stack shapes.
            myShape.clear();
            myShape.FillShape = _fill;
            myShape.ShapeThickness = _thickness;
            myShape.ShapeMargin = _margin;
            myShape.ShapeColor = _color;
            myShape.draw(this, _type);
        }

        public void clear()
        {
            myShape.clear();
            releaseIcon();
            // The actual parent is remembered, so a later run() adds the icon back to the same
            // panel.
            Panel parent = Parent as Panel;
            if (parent != null)
            {
                myParent = parent;
                parent.Children.Remove(this);
            }
        }

        // Loads the icon from the archives again (e.g. after a theme change).
        public void Reload()
        {
            releaseIcon();
            loadIcon();
        }

        private void loadIcon()
        {
            if (myIcon != null || string.IsNullOrEmpty(myIconName)) return;
            if (checkMode && IconArchive.getIcon(myIconName) == null)
                CLog.logInfo("Quad-FW", "CIconVector: missing icon " + myIconName);
            myIcon = IconArchive.getDepotIcon(myIconName);
            if (myIcon == null) return;
            // Index 0 keeps the icon behind the other children of this canvas, e.g. the shape,
            // also after a reload.
            Children.Insert(0, myIcon);
            scaleIcon();
        }

        private void releaseIcon()
        {
            if (myIcon == null) return;
            Children.Remove(myIcon);
            IconArchive.returnDepotIcon(myIconName, myIcon);
            myIcon = null;
        }

        private void scaleIcon()
        {
            // Only an icon with a positive explicit size can be scaled. Otherwise it is drawn at
            // its own size.
            if (myIcon == null || double.IsNaN(myIcon.Width) || double.IsNaN(myIcon.Height) || myIcon.Width <= 0 || myIcon.Height <= 0)
                return;
            // Non-uniform: a 24x24 icon in a 48x36 area gets scale 2 x 1.5.
            myIcon.RenderTransform = new ScaleTransform(Width / myIcon.Width, Height / myIcon.Height);
        }

        private void updateClip()
        {
            // The default values show everything without a clip.
            if (myClipTop <= 0 && myClipBottom < 0 && myPercentFromLeft >= 100)
            {
                Clip = null;
                return;
            }
            // Max keeps the height from going negative (Rect throws on that). Example: top 10,
            // height 50, bottom unset, 50% of width 80 gives Rect(0, 10, 40, 40).
            double bottom = Math.Max(myClipTop, _clipBottom);
            Clip = new RectangleGeometry(new Rect(0, myClipTop, Width * myPercentFromLeft / 100.0, bottom - myClipTop));
        }
    }

    // An icon that can be turned about its centre (e.g. a wind direction arrow).
    public class CMutableIconVector : CIconVector
    {
        public CMutableIconVector(CIconVectorData _data) : base(_data)
        {
        }

        /// <summary>
        /// Hides the base create: only calls through this type produce a CMutableIconVector.
        /// </summary>
        public static new CMutableIconVector create(CIconVectorData _data, Canvas _parent)
        {
            if (_data == null) return null;
            CMutableIconVector icon = new CMutableIconVector(_data);
            icon.run(_parent);
            return icon;
        }

        public void Rotate(float _degrees)
        {
            // Replaces any earlier transform, so the angle is absolute, not added.
            RenderTransform = new RotateTransform(_degrees, Width / 2, Height / 2);
        }
    }
}
