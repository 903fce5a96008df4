/*
 * Holds the layout of the error message panel, read from one XML element: an icon and three text
 * entries, each created when its child element is found. The reader is walked until the end tag
 * whose name matches the starting element. Unrecognised children are ignored, and a repeated child
 * replaces the earlier one. An empty element leaves all four properties null, which CMessage.Run
 * treats as elements to skip.
 */
using System.Xml;

namespace prileto_quad_miele
{   
    sealed class CMessageData
    {
        #region Properties
        internal dalnetix.CIconVectorData IconData { get; private set; }
        internal dalnetix.CTextData CaptionData { get; private set; }
        internal dalnetix.CTextData Line1Data { get; private set; }
        internal dalnetix.CTextData Line2Data { get; private set; }
        #endregion

        #region Constructors
        internal CMessageData(XmlReader xml)
        {
            this.LoadXMLData(xml);
        }
        #endregion

        #region Methods
        void LoadXMLData(XmlReader xml)
        {
            if (xml.IsEmptyElement == false)
            {
                // If the matching end tag never arrives, the loop reads on to the end of the
                // input.
                string tag = xml.Name;

                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "ico_message":
                                    this.IconData = new dalnetix.CIconVectorData(xml);
                                    break;
                                case "txt_caption":
                                    this.CaptionData = new dalnetix.CTextData(xml);
                                    break;
                                case "txt_line1":
                                    this.Line1Data = new dalnetix.CTextData(xml);
                                    break;
                                case "txt_line2":
                                    this.Line2Data = new dalnetix.CTextData(xml);
                                    break;
                            }

                            break;
                        case XmlNodeType.EndElement:
                            if (xml.Name == tag)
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
