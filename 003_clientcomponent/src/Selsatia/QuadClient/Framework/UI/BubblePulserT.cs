/*
 * Switches a Bubble icon back and forth between the default and the fault bubble on a
 * background-priority dispatcher timer until a set running time has passed. Create stores the
 * bubble, tick interval and end time, and installs a tick handler. That handler adds the interval
 * to the elapsed count, flips the pulse flag and swaps the icon. Start and Stop act only when the
 * running state actually changes. Both restore OriginalIcon and zero the counters first, so
 * OriginalIcon must be set before the first Start or the bubble gets a null icon.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Selsatia.QuadClient.Framework.Tool;
using Selsatia.QuadClient.Plugins.Miele.Core;
using dalnetix;
using prileto_quad_miele;

namespace Selsatia.QuadClient.Framework.UI
{
   /// <summary>
   /// Provides a simple state-switch animation for Bubbles - <see cref="CIconVector"/>
   /// </summary>
   internal sealed class BubblePulserT : DispatcherTimer
   {
      #region Instance field(s)

      private CIconVector bubble;

      /// <summary>
      /// True after a tick that showed the default bubble, and false after one that showed the
      /// fault bubble.
      /// </summary>
      private bool pulse;
      private long elapsed;
      private long end;

      #endregion


      #region Initialization

      internal BubblePulserT(DispatcherPriority priority) : base(priority)
      {
      }

      internal static BubblePulserT Create(CIconVector bubble, long end, long interval)
      {
         BubblePulserT pulser = new BubblePulserT(DispatcherPriority.Background);

         pulser.bubble = bubble;
         pulser.Interval = TimeSpan.FromMilliseconds(interval);
         pulser.end = end;

         pulser.Tick += new EventHandler((object sender, EventArgs e) =>
         {
            // Elapsed time is summed from the nominal interval, not measured. With interval 500
            // and end 3000, tick one shows the default bubble, tick two shows the fault bubble,
            // and the sixth tick reaches 3000 and stops the pulser.
            pulser.elapsed += (long)pulser.Interval.TotalMilliseconds;

            // If substate changed to display notification
            pulser.bubble._icon = (pulser.pulse = !pulser.pulse) ?
               // Then display default bubble
               CDevice.LoadBubble(DeviceState.Default) :
               // Else display warning bubble
               CDevice.LoadBubble(DeviceState.Fault);

            // Check wether the specified end time has been reached or exceeded
            if (pulser.elapsed >= pulser.end)
            {
               // Then stop pulser immediately
               pulser.Stop();
            }
         });

         return pulser;
      }

      #endregion


      #region Public instance method(s)

      /// <summary>
      /// Hides the base Start rather than overriding it, so a call through a DispatcherTimer
      /// reference skips the reset. Calling Start on a running pulser does nothing and keeps its
      /// elapsed time.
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

      #endregion


      #region Private instance method(s)

      /// <summary>
      /// Runs on both Start and Stop, so the bubble always returns to OriginalIcon when pulsing
      /// ends.
      /// </summary>
      private void Reset()
      {
         bubble._icon = OriginalIcon;
         elapsed = 0L;
         pulse = false;
      }

      #endregion


      #region Instance propert(y/ies)

      internal string OriginalIcon
      {
         get;
         set;
      }

      #endregion
   }
}
