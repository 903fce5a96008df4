/*
 * Builds a two-icon chart legend from parsed legend data: a series icon, which IconName can
 * rename, and a color swatch whose icon name is derived from the bar color and the layout.
 */
using System.Windows.Controls;

namespace dalnetix.UI.Module
{
	internal class CChartLegend
	{
		private CIconVector icoLegendSerial;
		private CIconVector icoLegendSerialColor;

		internal string IconName {
			get;
			set;
		}

		public CChartLegend(CChartLegendData _data)
		{
			icoLegendSerial = new CIconVector(_data.icoLegendSerialData);
			icoLegendSerialColor = new CIconVector(_data.icoLegendSerialColorData);
		}

		public void run(Canvas _parent, BAR_COLOR _color, LAYOUT_TYPE _ltype)
		{
			icoLegendSerial.run(_parent);
			// A null or empty IconName keeps the icon that the legend data supplied.
			if (string.IsNullOrEmpty(IconName) == false) {
				icoLegendSerial._icon = IconName;
			}
			icoLegendSerialColor.run(_parent);
			icoLegendSerialColor._icon = BarChart_BarIconData.GetLegendIconName(_color, _ltype);
		}

		public void clear()
		{
			icoLegendSerial.clear();
			icoLegendSerialColor.clear();
		}

	}
}
