using de.welvavia.config_framework;

namespace hs_config_feedReader
{
    /// <summary>
    /// One Icon with all Ids
    /// </summary>
    internal class CIcon
    {
        /// <summary>
        /// Icons use their own static counter, separate from the channel IDs. This ID is not saved;
        /// channels refer to icons by FileName.
        /// </summary>
        public CIcon()
        {
            // assign an id to the icon
            id = idCounter++;
        }
        #region Getter/Setter
        /// <summary>
        /// Holds the ID of this Icon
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
        /// Holds the Title of the Icon.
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
        /// Holds the Picture to use.
        /// </summary>
        public string FileName
        {
            get
            {
                return filename;
            }
            set
            {
                filename = value;
            }
        }
        #endregion

        public override string ToString()
        {
            // The caption is used as a translation key.
            return CQConfig.FW.Translate(caption);
        }

        private int id = 0;
        private string caption = string.Empty;
        private string filename = string.Empty;
        /// <summary>
        /// IDs handed out start at 1.
        /// </summary>
        private static int idCounter = 1;
    }
}
