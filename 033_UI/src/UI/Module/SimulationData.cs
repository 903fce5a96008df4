/*
 * Serves fixed sample values for two chart layers from two static tables of 52 entries each.
 * LoadData takes a reader but reads nothing, so building the object sets no state.
 */
using System.Xml;

namespace dalnetix.UI.Module
{
	/// <summary>
	/// シミュレーションデータ格納クラスです
	/// </summary>
	class SimulationData
	{
		public SimulationData(XmlReader _xml)
		{
			LoadData(_xml);
		}

		/// <summary>
		/// データを切り替えます
		/// </summary>
		public void LoadData(XmlReader _xml)
		{
		}


		private static double[] week1 =
		{
		 90,
		 95,
		 100,
		 94,
		 90,
		 85,
		 80,
		 85,
		 78,
		 75,
		 70,
		 71,
		 55,
		 52,
		 40,
		 33,
		 28,
		 22,
		 19,
		 20,
		 16,
		 12,
		 9,
		 3,
		 8,
		 5,
		 8,
		 19,
		 22,
		 36,
		 30,
		 32,
		 24,
		 44,
		 45,
		 49,
		 61,
		 55,
		 54,
		 52,
		 66,
		 67,
		 78,
		 80,
		 84,
		 86,
		 89,
		 92,
		 93,
		 92,
		 96,
		 92,
		};

		private static double[] week2 =
		{
		 5,
		 6,
		 5,
		 7,
		 9,
		 12,
		 18,
		 15,
		 20,
		 26,
		 25,
		 30,
		 41,
		 39,
		 48,
		 42,
		 50,
		 58,
		 65,
		 60,
		 65,
		 70,
		 73,
		 75,
		 78,
		 80,
		 79,
		 74,
		 70,
		 65,
		 78,
		 66,
		 55,
		 59,
		 62,
		 45,
		 44,
		 31,
		 35,
		 29,
		 27,
		 25,
		 24,
		 20,
		 18,
		 11,
		 7,
		 8,
		 3,
		 4,
		 8,
		 3,
		};

		/// <summary>
		/// Layer 1 reads the first table and every other layer reads the second; _no must lie from
		/// 0 to 51, or the array access throws.
		/// </summary>
		internal static double GetDayData(int _layer, int _count, int _no)
		{
			if (_layer == CGlobal.LAYER_1)
			{
				return week1[_no];
			}
			else
			{
				return week2[_no];
			}
		}

		/// <summary>
		/// Returns the same values as GetDayData for the same layer and index.
		/// </summary>
		internal static double GetWeekData(int _layer, int _count, int _no)
		{
			if (_layer == CGlobal.LAYER_1)
			{
				return week1[_no];
			}
			else
			{
				return week2[_no];
			}
		}
	}
}
