/*
 * Builds one country record from the XML of a single country element. The constructor copies the
 * text of the land_id, landname and iso2lc elements into the id, name and isoCode fields and skips
 * other elements. A field whose element is missing stays null, and all three stay null when the
 * reader is null.
 */
using System.Xml;

namespace prileto_quad_weatherforecast.Core
{
    public sealed class CCountry
    {
        private string id;
        private string isoCode;
        private string name;

        public CCountry(XmlReader xml)
        {
            if (xml != null)
            {
                if (!xml.IsEmptyElement)
                {
                    // Reads until the reader ends, so it must be given a subtree reader; otherwise
                    // it would consume the rest of the document.
                    while (xml.Read())
                    {
                        if (xml.NodeType != XmlNodeType.Element)
                            continue;

                        switch (xml.Name)
                        {
                            case "land_id":

                                this.id = xml.ReadString();
                                break;

                            case "landname":

                                this.name = xml.ReadString();
                                break;

                            case "iso2lc":

                                this.isoCode = xml.ReadString();
                                break;
                        }
                    }
                }
            }
        }

        public string ID
        {
            get { return this.id; }
        }

        public string IsoCode
        {
            get { return this.isoCode; }
        }

        public string Name
        {
            get { return this.name; }
        }
    }
}
