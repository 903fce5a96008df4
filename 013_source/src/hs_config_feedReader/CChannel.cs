namespace hs_config_feedReader
{
    /// <summary>
    /// One Feed with all Ids
    /// </summary>
    internal class CChannel
    {
        /// <summary>
        /// Every new channel takes the next value of the static counter shared by all channels.
        /// LoadFromArray overwrites this ID afterwards, so loading still uses up counter values.
        /// </summary>
        public CChannel()
        {
            // assign an id to the channel
            id = idCounter++;
        }

        #region Getter/Setter

        /// <summary>
        /// Holds the ID of this Feed
        /// </summary>
        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// LoadFromArray raises this past the highest loaded ID so that later channels get unused
        /// IDs. It is never lowered.
        /// </summary>
        internal static int IDCounter
        {
            get
            {
                return idCounter;
            }
            set
            {
                idCounter = value;
            }
        }

        /// <summary>
        /// Holds the URL of this Feed
        /// </summary>
        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }

        /// <summary>
        /// Holds the Title of the Feed.
        /// </summary>
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
            }
        }

        /// <summary>
        /// Holds the Icon to use.
        /// </summary>
        public CIcon Icon
        {
            get
            {
                return icon;
            }
            set
            {
                icon = value;
            }
        }

        /// <summary>
        /// Holds the feed refresh interval in minutes
        /// </summary>
        public CComboInterval Interval
        {
            get
            {
                return interval;
            }
            set
            {
                interval = value;
            }
        }

        #endregion

        /// <summary>
        /// When the title attribute is missing on load, caption is null and so is this text.
        /// </summary>
        public override string ToString()
        {
            return caption;
        }

        private int id = 0;
        private string url = string.Empty;
        private string caption = string.Empty;
        private CIcon icon = null;
        private static int idCounter = 1;
        /// <summary>
        /// 0 minutes selects the translated "off" entry.
        /// </summary>
        private CComboInterval interval = new CComboInterval(0);
    }
}
