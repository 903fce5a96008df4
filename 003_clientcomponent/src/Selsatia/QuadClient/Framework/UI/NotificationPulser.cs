/*
 * Makes a device's notification bubble and text blink on the WPF dispatcher. On each timer tick a
 * shared flag flips and the text colour and bubble icon swap between two looks. Create wires up
 * the bubble, the text, the interval and the tick handler. Start and Stop act only when the
 * running state actually changes, and both call Reset first. Reset restores OriginalIcon, white
 * text and a cleared flag, so each run begins from the same phase.
 */
using System;
using System.Windows.Media;
using System.Windows.Threading;

using Selsatia.QuadClient.Plugins.Miele.Core;

using dalnetix;
using prileto_quad_miele;

namespace Selsatia.QuadClient.Framework.UI
{
    /// <summary>
    /// Start and Stop hide the timer's own methods with new, so a call made through a
    /// DispatcherTimer reference skips the Reset step.
    /// </summary>
    sealed class NotificationPulser : DispatcherTimer
    {
        #region Constants
        static readonly Color RED = Color.FromRgb(System.Drawing.Color.Salmon.R, System.Drawing.Color.Salmon.G, System.Drawing.Color.Salmon.B);
        static readonly Color WHITE = Color.FromRgb(System.Drawing.Color.White.R, System.Drawing.Color.White.G, System.Drawing.Color.White.B);
        #endregion

        #region Properties
        CIconVector bubble;
        CText text;
        bool pulse;

        /// <summary>
        /// Reset writes this icon back to the bubble. Set it before Start or Stop, or its default
        /// null is what gets written.
        /// </summary>
        internal string OriginalIcon { get; set; }
        #endregion

        #region Constructors
        internal NotificationPulser(DispatcherPriority priority)
            : base(priority)
        { }
        #endregion

        #region Factory
        internal static NotificationPulser Create(CIconVector bubble, CText text, long interval)
        {
            NotificationPulser pulser = new NotificationPulser(DispatcherPriority.Background);
            pulser.bubble = bubble;
            pulser.text = text;
            // interval is in milliseconds.
            pulser.Interval = TimeSpan.FromMilliseconds(interval);
            pulser.Tick += (sender, e) =>
            {
                // Assigns and tests the flipped flag in one step. The first tick after Reset sets
                // it true and shows red text with the Default bubble; the next tick shows white
                // text with the Fault bubble, and so on.
                if (pulser.pulse = !pulser.pulse)
                {
                    pulser.text._fontColor = RED;
                    pulser.bubble._icon = CDevice.LoadBubble(DeviceState.Default);
                }
                else
                {
                    pulser.text._fontColor = WHITE;
                    pulser.bubble._icon = CDevice.LoadBubble(DeviceState.Fault);
                }
            };

            return pulser;
        }
        #endregion

        #region Methods
        public new void Start()
        {
            if (!this.IsEnabled)
            {
                this.Reset();
                base.Start();
            }
        }
        public new void Stop()
        {
            if (this.IsEnabled)
            {
                this.Reset();
                base.Stop();
            }
        }
        #endregion

        #region Utilities
        void Reset()
        {
            bubble._icon = OriginalIcon;
            text._fontColor = WHITE;
            pulse = false;
        }
        #endregion
    }
}
