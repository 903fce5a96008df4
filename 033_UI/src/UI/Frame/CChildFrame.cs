/*
 * Abstract CFrame that adds only a settable, overridable Controller of type CChildControllerFrame;
 * its constructor does nothing.
 */
#region " Using directives "

using System.Windows;
using dalnetix.Core.Extension;

#endregion

namespace	dalnetix.UI.Frame
{
	public abstract class	CChildFrame :
							CFrame
	{
		#region " Public procedures "

		public CChildFrame()
		{
		}

		#endregion

		#region " Properties "

		//========================================================
		public virtual CChildControllerFrame Controller {get;set;}
		
		#endregion
	}
}
