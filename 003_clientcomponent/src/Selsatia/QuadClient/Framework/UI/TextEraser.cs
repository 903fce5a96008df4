/*
 * A one-shot dispatcher timer: once the given number of milliseconds has passed after Start, it
 * clears the text control's content and then stops itself, so it fires once per Start.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using dalnetix;
using Selsatia.QuadClient.Framework.Tool;




namespace Selsatia.QuadClient.Framework.UI
{
	internal sealed class TextEraser : DispatcherTimer
	{
		#region Attributes

		private CText text;

		#endregion
		#region Constructors
		
		internal TextEraser(DispatcherPriority priority)
			: base(priority)
		{
		}
		
		#endregion

		#region Operations

		internal static TextEraser Create(CText text, long end)
		{
			TextEraser eraser = new TextEraser(DispatcherPriority.Background);
			eraser.text = text;
			eraser.Interval = TimeSpan.FromMilliseconds(end);
			eraser.Tick += delegate
			{
				eraser.text.ClearContent();
				eraser.Stop();
			};
			return eraser;
		}

		#endregion
	}
}
