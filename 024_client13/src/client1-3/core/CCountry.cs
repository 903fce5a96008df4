/*
 * Builds a country from the elements following the reader's position, taking id, name and
 * two-letter code from known element names and skipping all others.
 */
using System.Xml;

namespace prileto_quad_weatherforecast.Core
{
	public sealed class CCountry
	{
		public string ID { get { return id; } }
		public string IsoCode { get { return isoCode; } }
		public string Name { get { return name; } }

		private string id;
		private string isoCode;
		private string name;

		public CCountry(XmlReader xml)
		{
			// A null reader or an empty element leaves all three properties null.
			if (xml != null && !xml.IsEmptyElement)
			{
				while (xml.Read())
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
							case "land_id": id = xml.ReadString(); break;
							case "landname": name = xml.ReadString(); break;
							case "iso2lc": isoCode = xml.ReadString(); break;
						}
					}
				}
			}
		}
	}
}
