using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace dalnetix.UI.Panel
{
    // An area of a quad panel with a background icon. Without design data of its own it takes the client design's
    // default (<panels><area .../></panels>).
    public class CArea : Canvas
    {
        protected static Data data;

        protected CIconVector BackgroundIcon { get; set; }

        public CArea()
            : this(data)
        { }

        public CArea(Data design)
        {
            if (design == null) return;
            Canvas.SetLeft(this, design.Left);
            Canvas.SetTop(this, design.Top);
            Width = design.Width;
            Height = design.Height;
            if (!string.IsNullOrEmpty(design.Icon))
                BackgroundIcon = CIconVector.create(design.Icon, design.Width, design.Height, this);
        }

        public static void LoadDesignData(XmlReader xml)
        {
            if (data == null)
                data = new Data(xml);
        }

        public virtual void clear()
        {
            if (BackgroundIcon != null)
            {
                BackgroundIcon.clear();
                BackgroundIcon = null;
            }
            Children.Clear();
        }

        // Design XML: <area left="0" top="0" width="100" height="100" ico="bg.xaml"> [children of derived data] </area>
        // Consumes its own element; derived data read the children they know in LoadElement.
        public class Data
        {
            public Data(XmlReader xml)
            {
                xml.MoveToContent();
                int value;
                int.TryParse(xml.GetAttribute("left"), out value); Left = value;
                int.TryParse(xml.GetAttribute("top"), out value); Top = value;
                int.TryParse(xml.GetAttribute("width"), out value); Width = value;
                int.TryParse(xml.GetAttribute("height"), out value); Height = value;
                Icon = xml.GetAttribute("ico");
                LoadAttributeAdditions(xml);
                if (xml.IsEmptyElement) return;

                string me = xml.Name;
                int depth = xml.Depth;
                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.EndElement && xml.Name == me && xml.Depth == depth) return;
                    if (xml.NodeType == XmlNodeType.Element) LoadElement(xml);
                }
            }

            public int Left { get; private set; }
            public int Top { get; private set; }
            public int Width { get; private set; }
            public int Height { get; private set; }
            public string Icon { get; private set; }

            protected virtual void LoadAttributeAdditions(XmlReader xml)
            { }

            protected virtual void LoadElement(XmlReader xml)
            { }
        }
    }

    // An area that reports a click (press and release inside) with its position; shows ico_down while pressed and
    // ico_inactive (or a faded look) while not Active. Design data of the client (<panels><area_action .../></panels>)
    // gives the pressed and inactive icons to areas whose own data has none.
    public class CBaseClickArea : CArea
    {
        protected static new Data data;

        private readonly Data design;
        private Action<Point> onClick;
        private bool active = true;
        private bool isDown;

        public CBaseClickArea(Data design)
            : base(design)
        {
            this.design = design;
            Background = Brushes.Transparent;
            MouseLeftButtonDown += OnMouseDown;
            MouseLeftButtonUp += OnMouseUp;
            MouseLeave += delegate { isDown = false; ShowState(); };
        }

        public static new void LoadDesignData(XmlReader xml)
        {
            if (data == null)
                data = new Data(xml);
        }

        public bool Active
        {
            get { return active; }
            set { active = value; isDown = false; ShowState(); }
        }

        public void run(Action<Point> onClick)
        {
            this.onClick = onClick;
            ShowState();
        }

        public override void clear()
        {
            onClick = null;
            base.clear();
        }

        private string PressedIcon
        {
            get { return design != null && design.IconDown != null ? design.IconDown : data != null ? data.IconDown : null; }
        }

        private string InactiveIcon
        {
            get { return design != null && design.IconInactive != null ? design.IconInactive : data != null ? data.IconInactive : null; }
        }

        // The background shows the pressed or inactive icon in place of the design's own.
        private void ShowState()
        {
            string icon = !active ? InactiveIcon : isDown ? PressedIcon : null;
            Opacity = active || InactiveIcon != null ? 1.0 : 0.4;
            if (string.IsNullOrEmpty(icon)) icon = design != null ? design.Icon : null;
            if (BackgroundIcon != null) BackgroundIcon._icon = icon;
            else if (!string.IsNullOrEmpty(icon))
            {
                BackgroundIcon = CIconVector.create(icon, (int)Width, (int)Height, this);
                Canvas.SetZIndex(BackgroundIcon, -1);
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!active) return;
            isDown = true;
            ShowState();
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!isDown) return;
            isDown = false;
            ShowState();
            if (active && onClick != null) onClick(e.GetPosition(this));
        }

        // Design XML: <area_action left top width height ico ico_down="pressed.xaml" ico_inactive="off.xaml"/>
        public new class Data : CArea.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            public string IconDown { get; private set; }
            public string IconInactive { get; private set; }

            protected override void LoadAttributeAdditions(XmlReader xml)
            {
                IconDown = xml.GetAttribute("ico_down");
                IconInactive = xml.GetAttribute("ico_inactive");
            }
        }
    }
}
