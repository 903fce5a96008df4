/*
 * Builds one weather station record from the XML of a single station element, copying the text of
 * ort_id, ortsname and region into the id, name and region fields. Other elements are ignored, and
 * a null reader or a missing element leaves the matching field null.
 */
using System.Xml;

using System.Diagnostics.CodeAnalysis;


namespace prileto_quad_weatherforecast.Core
{
    public sealed class CStation
    {
        private string id;
        private string name;
        private string region;

        public CStation(XmlReader xml)
        {
            if ((xml != null) && !xml.IsEmptyElement)
            {
                // Runs to the end of the given reader; callers pass a subtree so that only this
                // station's elements are read.
                while (xml.Read())
                {
                    if (xml.NodeType != XmlNodeType.Element)
                        continue;

                    switch (xml.Name)
                    {
                        case "ort_id":

                            this.id = xml.ReadString();
                            break;

                        case "ortsname":

                            this.name = xml.ReadString();
                            break;

                        case "region":

                            this.region = xml.ReadString();
                            break;
                    }
                }
            }
        }

        public string ID
        {
            get { return this.id; }
        }

        public string Name
        {
            get { return this.name; }
        }

        public string Region
        {
            get { return this.region; }
        }
    }
}
