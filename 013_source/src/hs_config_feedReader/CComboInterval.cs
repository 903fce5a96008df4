/*
 * Pairs a refresh time in minutes with the text shown for it in a selection list. ToString gives
 * that text for display, and GetInterval gives the minutes as a string for saving.
 */
namespace hs_config_feedReader
{
    /// <summary>
    /// One selectable feed refresh interval
    /// </summary>
    internal class CComboInterval
    {
        /// <summary>
        /// Holds the Feed Refresh Interval in minutes 
        /// 5 min
        /// 15 min
        /// 30 min
        /// 1 h
        /// </summary>
        private string _interval = "5 min";
        private int _minutes = 5;

        /// <summary>
        /// Sets only the display text, so _minutes keeps its default of 5 whatever text is passed.
        /// </summary>
        public CComboInterval(string _val)
        {
            _interval = _val;
        }

        public CComboInterval(int _val)
        {
            _minutes = _val;
            // Only 0, 5, 15, 30 and 60 get their own label. Any other value keeps the default "5
            // min" text while _minutes holds the real value, so 10 shows "5 min" but is saved as
            // "10".
            switch (_val)
            {
                case 0:
                    _interval = de.welvavia.config_framework.CQConfig.FW.Translate("#1-13_interval_off");
                    break;
                case 5:
                    _interval = "5 min";
                    break;
                case 15:
                    _interval = "15 min";
                    break;
                case 30:
                    _interval = "30 min";
                    break;
                case 60:
                    _interval = "1 h";
                    break;
            }
        }

        public override string ToString()
        {
            return _interval;
        }

        public string GetInterval()
        {
            return _minutes.ToString();
        }
    }
}
