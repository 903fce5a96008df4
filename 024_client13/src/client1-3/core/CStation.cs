/*
 * Builds a station record from the elements following the reader's position, taking id, name and
 * region from known element names and skipping all others.
 */
using System.Xml;

namespace prileto_quad_weatherforecast.Core
{
	public sealed class CStation
	{
		public string ID { get { return id; } }
		public string Name { get { return name; } }
		public string Region { get { return region; } }

		private string id;
		private string name;
		private string region;
		
		public CStation(XmlReader xml)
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
							case "ort_id": id = xml.ReadString(); break;
							case "ortsname": name = xml.ReadString(); break;
							case "region": region = xml.ReadString(); break;
						}
					}
				}
			}
		}
	}
}
