/*
 * Root of the frame hierarchy: a canvas that starts disabled, lives in a Tiler, and in
 * configuration mode shows a lazily loaded overlay over itself. Its nested Data class parses root
 * attributes and hands each child element's subtree to virtual hooks that derived Data classes
 * override. Static design data must be loaded before the overlay is needed.
 */
using dalnetix.UI.Panel;
using System;
using System.Windows.Controls;
using System.Xml;
using dalnetix.UI.Extension;

namespace dalnetix.UI.Frame
{
    public abstract class CFrame : Canvas
    {
        protected static Data data;

        public CFrame()
        {
            this.Disable();
        }

        public Tiler<CFrame> Tiler
        {
            // This is null when the frame's parent is not a Tiler.
            get { return Parent as Tiler<CFrame>; }
        }

        public Canvas Overlay { get; protected set; }

        public static void LoadDesignData(XmlReader xml)
        {
            if (data == null)
                data = new Data(xml);
        }

        public abstract void Start();

        public abstract void Stop();

        public virtual void OnConfigurationMode(bool enable)
        {
            // The overlay is loaded only on the first call and reused afterwards.
            LoadConfigurationOverlay();

            // Enabling twice in a row would add the same overlay again, which WPF rejects.
            if (enable)
                Children.Add(Overlay);
            else
                Children.Remove(Overlay);

            IsEnabled = !enable;
        }

        protected virtual void LoadConfigurationOverlay()
        {
            // This reads the static data, so LoadDesignData must have run first.
            if (Overlay == null)
                Overlay = GraphicsLoader.Load(data.ConfigurationBackgroundName);
        }

        protected class Data
        {
            private int left;
            private int top;
            private int width;
            private int height;

            public Data(XmlReader xml)
            {
                // The virtual hooks run from here, inside the base constructor, so the constructor
                // bodies of derived Data classes run after their parsing.
                LoadData(xml);
            }

            public string ConfigurationBackgroundName { get; protected set; }

            public int Left
            {
                get { return left; }
            }

            public int Top
            {
                get { return top; }
            }

            public int Width
            {
                get { return width; }
            }

            public int Height
            {
                get { return height; }
            }

            protected void LoadData(XmlReader xml)
            {
                xml.MoveToContent();

                if (xml.HasAttributes)
                {
                    ConfigurationBackgroundName = xml.GetAttribute("config_bg");

                    // A missing or non-numeric attribute leaves the value at 0.
                    Int32.TryParse(xml.GetAttribute("left"), out left);
                    Int32.TryParse(xml.GetAttribute("top"), out top);
                    Int32.TryParse(xml.GetAttribute("width"), out width);
                    Int32.TryParse(xml.GetAttribute("height"), out height);

                    // Derived classes read their extra root attributes here, and only when the
                    // root has attributes.
                    LoadAttributeAdditions(xml);
                }
                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                switch (xml.Name)
                                {
                                    default:
                                        {
                                            // Each child element gets its own subtree reader.
                                            // Disposing it leaves the outer reader at that
                                            // element's end, so this loop never visits the nested
                                            // elements again.
                                            using (XmlReader reader = xml.ReadSubtree())
                                                LoadDataAdditions(reader);

                                            break;
                                        }
                                }

                                break;
                            }
                    }
                }
            }

            protected virtual void LoadAttributeAdditions(XmlReader xml)
            { }

            protected virtual void LoadDataAdditions(XmlReader xml)
            { }
        }
    }
}
