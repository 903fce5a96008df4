/*
 * Clears the content of any number of CText or CButton controls in one call; an empty argument
 * list does nothing.
 */
using System.Windows.Controls;
using dalnetix;




namespace Selsatia.QuadClient.Framework.Tool
{
	public static class CCanvasUtils
	{
		#region Operations

		public static void ClearContent(params CText[] texts)
		{
			foreach (CText text in texts)
			{
				text.ClearContent();
			}
		}
		public static void ClearContent(params CButton[] buttons)
		{
			foreach (CButton button in buttons)
			{
				button.ClearContent();
			}
		}

		#endregion
	}
}
