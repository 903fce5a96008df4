/*
 * Sealed CFrame with no behaviour of its own: its constructor and its Start and Stop overrides are
 * all empty.
 */
#region " Using directives "

using System.Windows;
using dalnetix.Core.Extension;

#endregion

namespace	dalnetix.UI.Frame
{
	public sealed class		CPaddingFrame :
			CFrame
	{
		#region " Public procedures "

		public CPaddingFrame()
		{
		}

		//====================================================
		public	override	void	Start()
		{
		}

		//====================================================
		public	override	void	Stop()
		{
		}

		#endregion
	}
}
