/*
 * A dispatcher timer that makes a bubble icon blink by swapping between two bubble images on each
 * tick. It restores OriginalIcon whenever it starts or stops. Create wires up the tick handler.
 * Start and Stop hide the base methods and act only when the enabled state actually changes, so
 * repeated calls do nothing.
 */
using System;
using System.Windows.Threading;
using dalnetix;
using Selsatia.QuadClient.Framework.Tool;
using Selsatia.QuadClient.Plugins.Miele.Core;




namespace Selsatia.QuadClient.Framework.UI
{
	internal sealed class BubblePulser : DispatcherTimer
	{
		#region Attributes

		private CIconVector bubble;
		private bool pulse;
		
		#endregion
		#region Properties
		
		internal string OriginalIcon
		{
			get;
			set;
		}
		
		#endregion
		#region Constructors
		
		internal BubblePulser(DispatcherPriority priority)
			: base(priority)
		{
		}
		
		#endregion

		#region Operations

		internal static BubblePulser Create(CIconVector bubble, long interval)
		{
			BubblePulser pulser = new BubblePulser(DispatcherPriority.Background);
			pulser.bubble = bubble;
			pulser.Interval = TimeSpan.FromMilliseconds(interval);
			pulser.Tick += delegate
			{
				// The flag is toggled first, so after a Reset the first tick shows the Default
				// bubble, the second the Fault bubble, and so on.
				pulser.bubble._icon = (pulser.pulse = !pulser.pulse) ?
					prileto_quad_miele.CDevice.LoadBubble(DeviceState.Default) : prileto_quad_miele.CDevice.LoadBubble(DeviceState.Fault);
			};
			return pulser;
		}

		/// <summary>
		/// Declared with new, so a call made through a DispatcherTimer reference reaches the base
		/// Start and skips Reset.
		/// </summary>
		public new void Start()
		{
			if (!IsEnabled)
			{
				Reset();
			    base.Start();
			}
		}
		public new void Stop()
		{
			if (IsEnabled)
			{
				Reset();
				base.Stop();
			}
		}

		private void Reset()
		{
			// Set OriginalIcon before Start or Stop; otherwise the bubble is reset to whatever
			// value it currently holds, which may be null.
			bubble._icon = OriginalIcon;
			pulse = false;
		}

		#endregion
	}
}
