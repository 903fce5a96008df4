/*
 * Reads X-axis label settings from the current XML element: the label count, the spacing for
 * one-axis and two-axis layouts, how many labels to skip between drawn ones, and the label text
 * settings.
 */
using System.Xml;

namespace dalnetix.UI.Module
{
	internal class ChartAxisXData
	{
		internal int Count;
		internal int Space1;
		internal int Space2;
		internal int Ignore;
		internal CTextData LabelData;

		public ChartAxisXData(XmlReader _xml)
		{
			loadXmlData(_xml);
		}

		//*************************************************************************
		// xmlデータ取得
		//*************************************************************************
		private void loadXmlData(XmlReader _xml)
		{
			// A missing or non-numeric attribute leaves the field at 0.
			int.TryParse(_xml.GetAttribute("count"), out Count);
			int.TryParse(_xml.GetAttribute("space1"), out Space1);
			int.TryParse(_xml.GetAttribute("space2"), out Space2);
			int.TryParse(_xml.GetAttribute("ignore"), out Ignore);

			LabelData = new CTextData(_xml);
		}
	}
}
