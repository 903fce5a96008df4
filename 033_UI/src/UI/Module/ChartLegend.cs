/*
 * Reads the legend's two icon settings, the series icon and the series color icon, from XML for
 * CChartLegend to build.
 */
using System.Windows.Controls;
using System.Xml;

namespace dalnetix.UI.Module
{
	internal class CChartLegendData
	{
		internal CIconVectorData icoLegendSerialData;
		internal CIconVectorData icoLegendSerialColorData;

		public CChartLegendData(XmlReader _xml)
		{
			loadXmlData(_xml);
		}

		//*************************************************************************
		// xmlデータ取得
		//*************************************************************************
		private void loadXmlData(XmlReader _xml)
		{
			_xml.MoveToContent();

			// The loop reads until the reader runs out rather than stopping at the legend's end
			// tag, so a matching element later in the stream replaces the field again.
			while (_xml.Read())
			{
				XmlNodeType nType = _xml.NodeType;

				if (nType == XmlNodeType.Element)
				{
					switch (_xml.Name)
					{
						case CGlobal.XML_ELEMENT_LEGEND_ICO_SERIAL:
							icoLegendSerialData = new CIconVectorData(_xml);
							break;
						case CGlobal.XML_ELEMENT_LEGEND_ICO_SERIAL_COLOR:
							icoLegendSerialColorData = new CIconVectorData(_xml);
							break;
					}
				}
			}
		}
	}
}
