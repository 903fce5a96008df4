/*
 * Reads a line cell's design from its <line> element. The attributes give position, size, slot
 * count and orientation; the child elements give the key text, value text and separator icon.
 * After the constructor, the reader stands on the line's end tag, or on the line itself when it is
 * an empty element.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using dalnetix;
using dalnetix.Core.Extension;

namespace dalnetix.UI.Cell
{
    using System.Xml;

    public sealed partial class CLine
    {
    // Design XML: <line left top width height slots orientation="Vertical|Horizontal"><txt_key/><txt_value/><ico_separator/></line>
    public sealed class Data
    {
        private int left;
        private int top;
        private int width;
        private int height;
        private int slots;

        public CTextData KeyData { get; private set; }
        public CTextData ValueData { get; private set; }
        public CIconVectorData SeparatorData { get; private set; }

        public int Left { get { return left; } }
        public int Top { get { return top; } }
        public int Width { get { return width; } }
        public int Height { get { return height; } }
        public int Slots { get { return slots; } }

        public Orientation Orientation { get; private set; }

        public Data(XmlReader xml)
        {
            LoadXMLData(xml);
        }

        private void LoadXMLData(XmlReader xml)
        {
            // Evaluate <line . . . . . . . /> attributes (XML).
            xml.MoveToContent();
            // Only runs when the element has attributes; a <line> with none keeps the default
            // Orientation, which is Horizontal.
            if (xml.HasAttributes)
            {
                // A missing or unknown orientation falls back to Vertical, and matching ignores
                // case, so "horizontal" also works.
                Orientation = Orientation.Vertical.Parse<Orientation>(xml.GetAttribute("orientation"), true);
                // TryParse writes 0 on failure, so a missing or non-numeric left, top, width,
                // height or slots becomes 0.
                Int32.TryParse(xml.GetAttribute("left"), out left);
                Int32.TryParse(xml.GetAttribute("top"), out top);
                Int32.TryParse(xml.GetAttribute("width"), out width);
                Int32.TryParse(xml.GetAttribute("height"), out height);
                Int32.TryParse(xml.GetAttribute("slots"), out slots);
            }

            // Evaluate children (XML).
            if (!xml.IsEmptyElement)
            {
                // The element's name is kept so the loop can stop at this element's own end tag.
                var node = xml.Name;
                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case @"txt_key":
                                    KeyData = new CTextData(xml);
                                    break;
                                case @"txt_value":
                                    ValueData = new CTextData(xml);
                                    break;
                                case @"ico_separator":
                                    SeparatorData = new CIconVectorData(xml);
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Reading stops at the first end tag with the line's name. Child
                            // elements of other names are read past without effect.
                            if (xml.Name == node) { return; }
                            break;
                    }
                }
            }
            return;
        }
    }
}
}
