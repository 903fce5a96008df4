/*
 * Reads the statistic info layout from XML: a count, a position, a size, the icon names for
 * minimum, maximum and average, and their icon and text settings. Each icon or text child element
 * is parsed three times, once each for minimum, maximum and average, so all three share the
 * settings of one element. The two numbered text elements supply two further label sets in the
 * same way.
 */
using System.Xml;

namespace dalnetix.UI.Module
{
	/// <summary>
	/// STATISTIC情報格納用クラスです
	/// </summary>
	internal class CChartStatisticInfoData
	{
		internal CIconVectorData ico_InfoMin_Data;
		internal CIconVectorData ico_InfoMax_Data;
		internal CIconVectorData ico_InfoAverage_Data;
		internal CTextData lbl_InfoMin_Data;
        internal CTextData lbl_InfoMin1_Data;		// 変更240No.48対応
        internal CTextData lbl_InfoMin2_Data;		// 変更240No.48対応
		internal CTextData lbl_InfoMax_Data;
        internal CTextData lbl_InfoMax1_Data;		// 変更240No.48対応
        internal CTextData lbl_InfoMax2_Data;		// 変更240No.48対応
		internal CTextData lbl_InfoAverage_Data;
        internal CTextData lbl_InfoAverage1_Data;	// 変更240No.48対応
        internal CTextData lbl_InfoAverage2_Data;	// 変更240No.48対応
		
		internal int left;
		internal int top;
		internal double width;
		internal double height;
		internal string icoNameMin = "";
		internal string icoNameMax = "";
		internal string icoNameAverage = "";

		// 変更240No.48対応
		internal int count = 3;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="_xml"></param>
		public CChartStatisticInfoData(XmlReader _xml)
		{
			loadXmlData(_xml);
		}

		//*************************************************************************
		// xmlデータ取得
		//*************************************************************************
		private void loadXmlData(XmlReader _xml)
		{
			// 変更240No.48対応
			_xml.MoveToContent();

			// 変更240No.48対応 int.TryParse
			int countValue;
			// count keeps 3 if its attribute is missing or invalid, but left, top, width and
			// height fall to 0. Missing icon-name attributes set those names to null, replacing
			// the empty defaults.
			if (int.TryParse(_xml.GetAttribute("count"), out countValue)) count = countValue;
			int.TryParse(_xml.GetAttribute("left"), out left);
			int.TryParse(_xml.GetAttribute("top"), out top);
			double.TryParse(_xml.GetAttribute("width"), out width);
			double.TryParse(_xml.GetAttribute("height"), out height);
			icoNameMin = _xml.GetAttribute("ico_min");
			icoNameMax = _xml.GetAttribute("ico_max");
			icoNameAverage = _xml.GetAttribute("ico_average");

			// Reads to the end of the reader without stopping at this element's end tag, so later
			// matching elements overwrite the fields.
			while (_xml.Read())
			{
				XmlNodeType nType = _xml.NodeType;

				if (nType == XmlNodeType.Element)
				{
					switch (_xml.Name)
					{
						case CGlobal.ELEMENT_ICO:
							ico_InfoMin_Data = new CIconVectorData(_xml);
							ico_InfoMax_Data = new CIconVectorData(_xml);
							ico_InfoAverage_Data = new CIconVectorData(_xml);
							break;
						case CGlobal.ELEMENT_TXT:
							lbl_InfoMin_Data = new CTextData(_xml);
							lbl_InfoMax_Data = new CTextData(_xml);
							lbl_InfoAverage_Data = new CTextData(_xml);
							break;
						case CGlobal.ELEMENT_TXT1: // 変更240No.48対応
							lbl_InfoMin1_Data = new CTextData(_xml);
							lbl_InfoMax1_Data = new CTextData(_xml);
							lbl_InfoAverage1_Data = new CTextData(_xml);
							break;
						case CGlobal.ELEMENT_TXT2: // 変更240No.48対応
							lbl_InfoMin2_Data = new CTextData(_xml);
							lbl_InfoMax2_Data = new CTextData(_xml);
							lbl_InfoAverage2_Data = new CTextData(_xml);
							break;
					}
				}
			}
		}
	}
}
