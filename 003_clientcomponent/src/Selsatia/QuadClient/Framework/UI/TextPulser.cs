/*
 * Makes one text blink between salmon red and white on the WPF dispatcher, flipping a flag on each
 * tick and picking the colour from it. Start and Stop act only when the timer's running state
 * actually changes. Both call Reset first, which returns the text to white with the flag cleared,
 * so blinking always begins on red.
 */
using System;
using System.Windows.Media;
using System.Windows.Threading;

using dalnetix;

namespace Selsatia.QuadClient.Framework.UI
{
    /// <summary>
    /// Start and Stop hide the base methods with new, so calling them through a DispatcherTimer
    /// reference runs the base versions without Reset.
    /// </summary>
    sealed class TextPulser : DispatcherTimer
    {
        #region Constants
        static readonly Color RED = Color.FromRgb(System.Drawing.Color.Salmon.R, System.Drawing.Color.Salmon.G, System.Drawing.Color.Salmon.B);
        static readonly Color WHITE = Color.FromRgb(System.Drawing.Color.White.R, System.Drawing.Color.White.G, System.Drawing.Color.White.B);
        #endregion

        #region Properties
        CText text;
        bool pulse;
        #endregion

        #region Constructors
        internal TextPulser(DispatcherPriority priority)
            : base(priority)
        { }
        #endregion

        #region Factory
        internal static TextPulser Create(CText text, long interval)
        {
            TextPulser pulser = new TextPulser(DispatcherPriority.Background);
            pulser.text = text;
            // Interval in milliseconds; for example, 500 flips the colour twice a second.
            pulser.Interval = TimeSpan.FromMilliseconds(interval);
            pulser.Tick += (sender, e) =>
            {
                pulser.text._fontColor = (pulser.pulse = !pulser.pulse) ? RED : WHITE;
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
            text._fontColor = WHITE;
            pulse = false;
        }
        #endregion
    }
}
