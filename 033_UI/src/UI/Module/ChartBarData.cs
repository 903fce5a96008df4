/*
 * Derives bar-chart icon file names from a bar color and reads per-layer bar geometry from XML.
 * BarChart_BarIconData maps a color to a prefix and builds the normal, active and layer-specific
 * names from it. ChartBarData pairs such a name set with the bar count, spacing, full height and
 * icon settings read from one element.
 */
using System.Xml;

namespace dalnetix.UI.Module
{
	internal class BarChart_BarIconData
	{
		private const string B_NAME = "barchart_";

		internal string icon = "";
		internal string icon_active = "";
		internal string icon_neutral = "";				// 通常のカラーが不明のときに表示するアイコン

		internal string icon_layer1 = "";
		internal string icon_layer1_active = "";
		internal string icon_layer2 = "";
		internal string icon_layer2_active = "";


		internal BarChart_BarIconData()
		{
			// 変更274No.67対応
			icon_neutral = B_NAME + "ico_neutral.xaml";
			// Yellow names are set at once, so every name field is filled before any other color
			// is chosen.
			BarColor = BAR_COLOR.YELLOW;
		}

		internal BAR_COLOR BarColor
		{
			set
			{
				SetBarColor(value);
			}
		}

		private static string GetColorPrefix(BAR_COLOR _color)
		{
			switch (_color)
			{
				case BAR_COLOR.RED:
					return "red";
				case BAR_COLOR.GREEN:
					return "green";
				case BAR_COLOR.BLUE:
					return "blue";
				case BAR_COLOR.YELLOW:
					return "yellow";
				case BAR_COLOR.GRAY:
					return "gray";
				// Any color not listed falls back to the yellow prefix.
				default:
					return "yellow";
			}
		}

		private void SetBarColor(BAR_COLOR value)
		{
			string prefix = GetColorPrefix(value);

			// For BLUE this gives barchart_blue.xaml, barchart_blue_active.xaml,
			// barchart_blue_layer1.xaml and so on.
			icon = B_NAME + prefix + ".xaml";
			icon_active = B_NAME + prefix + "_active.xaml";
			icon_layer1 = B_NAME + prefix + "_layer1.xaml";
			icon_layer1_active = B_NAME + prefix + "_layer1_active.xaml";
			icon_layer2 = B_NAME + prefix + "_layer2.xaml";
			icon_layer2_active = B_NAME + prefix + "_layer2_active.xaml";
		}

		internal static string GetLegendIconName(BAR_COLOR _color, LAYOUT_TYPE _layout)
		{
			switch (_layout)
			{
				case LAYOUT_TYPE.LAYER_1:
					return B_NAME + GetColorPrefix(_color) + ".xaml";
				case LAYOUT_TYPE.LAYER_2:
					return B_NAME + GetColorPrefix(_color) + "_layer2.xaml";
				// Layouts other than the two layers yield an empty name.
				default:
					return "";
			}
		}
	}

	internal class ChartBarData
	{
		internal CIconVectorData bar_Data;
		internal BarChart_BarIconData icon_Data;

		internal int Count;
		internal int Space1;
		internal int Space2;
		internal int FullHeight;

		public ChartBarData(XmlReader _xml)
		{
			icon_Data = new BarChart_BarIconData();
			loadXmlData(_xml);
		}

		//*************************************************************************
		// xmlデータ取得
		//*************************************************************************
		private void loadXmlData(XmlReader _xml)
		{
			int.TryParse(_xml.GetAttribute("count"), out Count);
			int.TryParse(_xml.GetAttribute("space1"), out Space1);
			int.TryParse(_xml.GetAttribute("space2"), out Space2);
			// The height attribute is the full bar height that ChartDetail.SetBar scales when it
			// turns a percentage into a clip amount.
			int.TryParse(_xml.GetAttribute("height"), out FullHeight);

			bar_Data = new CIconVectorData(_xml);
		}
	}
}
