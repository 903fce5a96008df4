/*
 * Reads the overview layout from XML. Starting on the overview element, it walks the descendants
 * until the matching end tag and builds data objects by element name for the brand icon,
 * background, navigator, scroll bar and device frame. Unknown elements are ignored. A missing
 * element leaves its property null, which makes COverview.Run skip that control. The device
 * element's top, left, width and height attributes define the area the frame grid is laid out in.
 */
using System.Xml;
using Selsatia.QuadClient.Framework.UI;
using dalnetix.UI;
using dalnetix;




namespace prileto_quad_miele
{
    internal sealed class COverviewData
    {
        #region Attributes

		/// <summary>
		/// Each value is 0 when its attribute is missing or is not an integer.
		/// </summary>
		private int frameLeft, frameTop,
					frameWidth, frameHeight;

        #endregion
        #region Properties

        internal CDeviceData FrameData
        {
            get;
            private set;
        }
        internal CIconVectorData BrandData
        {
            get;
            private set;
        }
        internal CIconVectorData BackgroundData
        {
            get;
            private set;
        }
        internal CNavigatorData NavigatorData
        {
            get;
            private set;
        }
        internal CPanelScrollData ScrollBarData
        {
            get;
            private set;
        }

        internal int FrameLeft
		{
			get { return frameLeft; }
        }
        internal int FrameTop
		{
			get { return frameTop; }
        }
        internal int FrameWidth
		{
			get { return frameWidth; }
        }
        internal int FrameHeight
		{
			get { return frameHeight; }
        }
        
        #endregion
        #region Constructors

        internal COverviewData(XmlReader xml)
        {
            LoadXMLData(xml);
        }

        #endregion
        #region Operations

        private void LoadXMLData(XmlReader xml)
        {
            // An empty element has no children and no end tag, so every property stays null.
            if (!xml.IsEmptyElement)
            {
                // The loop stops at the first end element that has this name.
                string name = xml.Name;
                // If the document ends before the matching end tag, the loop simply ends.
                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        // Child constructors receive the reader positioned on their element and
                        // may advance it; reading continues from wherever they leave it. If an
                        // element repeats, the later one wins.
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "ico_brand":
                                    BrandData =
                                        new CIconVectorData(xml);
                                break;
                                case "ico_bg":
                                    BackgroundData =
                                        new CIconVectorData(xml);
                                break;
                                case "navigator":
                                    NavigatorData =
                                        new CNavigatorData(xml);
                                break;
                                case "scroll":
                                    ScrollBarData =
                                        new CPanelScrollData(xml);
                                break;
                                case "device":
                                    if (xml.HasAttributes)
									{
										// The attributes are read before CDeviceData consumes the
										// element; TryParse sets the field to 0 on failure, so
										// width="abc" gives 0.
										int.TryParse(xml.GetAttribute("top"), out frameTop);
										int.TryParse(xml.GetAttribute("left"), out frameLeft);
										int.TryParse(xml.GetAttribute("width"), out frameWidth);
										int.TryParse(xml.GetAttribute("height"), out frameHeight);

                                    }
                                    // FrameData is built even when the device element has no
                                    // attributes; the frame area then stays 0,0,0,0.
                                    FrameData = new CDeviceData(xml);
                                break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (xml.Name == name)
                            {
                                return;
                            }
                            break;
                    }
                }
            }
        }

        #endregion
    }
}
