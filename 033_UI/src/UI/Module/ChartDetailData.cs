/*
 * Reads one bar chart's definition from its XML element: the name, time span, type and id
 * attributes, then a bar element and an X-axis element among its children. The one bar element is
 * parsed three times, giving each layer its own ChartBarData with the same count, spacing and
 * height.
 */
using System.Xml;

namespace dalnetix.UI.Module
{
	/// <summary>
	/// バーチャート1本分のデータを格納するクラスです
	/// </summary>
	internal class ChartDetailData
	{
		internal string Name
		{
			get { return myName; }
		}

		internal int TimeSpan
		{
			get { return myTimeSpan; }
		}

		internal string Type
		{
			get { return myType; }
		}
		
		internal string ID
		{
			get;
			set;
		}

		internal ChartBarData myBarLayer0_Data;
		internal ChartBarData myBarLayer1_Data;
		internal ChartBarData myBarLayer2_Data;
		internal ChartAxisXData myChartAxisXData;

		private string myName = "";
		private int myTimeSpan = 1440;		// defaultはDay
		private string myType = "D";

		internal ChartDetailData(XmlReader _xml)
		{
			loadXmlData(_xml);
		}

		//*************************************************************************
		// xmlデータ取得
		//*************************************************************************
		private void loadXmlData(XmlReader _xml)
		{
			if (_xml.IsEmptyElement == false)
			{
				string endName = _xml.Name;

				myName = _xml.GetAttribute("name");
				int parsedTimeSpan;
				// The time span keeps 1440 if the attribute is missing or not a number, while a
				// missing name, type or id attribute becomes null.
				if (int.TryParse(_xml.GetAttribute("timespan"), out parsedTimeSpan))
					myTimeSpan = parsedTimeSpan;
				myType = _xml.GetAttribute("type");

				ID = _xml.GetAttribute("id");

				while (_xml.Read())
				{
					// 子要素の終了タグでも入ってくるため、switchの前に自要素の終了で抜ける
					if (_xml.NodeType == XmlNodeType.EndElement && _xml.Name == endName)
						return;

					if (_xml.NodeType == XmlNodeType.Element)
					{
						switch (_xml.Name)
						{
							case CGlobal.XML_ELEMENT_BAR:
								myBarLayer0_Data = new ChartBarData(_xml);
								myBarLayer1_Data = new ChartBarData(_xml);
								myBarLayer2_Data = new ChartBarData(_xml);
								break;
							case CGlobal.XML_ELEMENT_AXIS_X:
								myChartAxisXData = new ChartAxisXData(_xml);
								break;
						}
					}
				}
			}
		}
	}
}
