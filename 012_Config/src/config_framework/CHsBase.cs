using de.welvavia.config_lib;

namespace de.welvavia.config_framework
{
    public delegate CHsBase dGetQCObject(int _id);

    /// <summary>
    /// An object of the home-server project (CO, archive, scene ...), handed in by the configuration program
    /// (OnItemChanged, CanDrop, DropOver*) and found again with CQConfig.FW.GetObject(id).
    /// ItemType is the host's type code (see LinkTypes: 16100 camera archive, 16300 message archive).
    /// </summary>
    public class CHsBase
    {
        protected string _Caption;

        /// <summary>
        /// _itemType is compared with the LinkTypes codes by CPluginLink.CanDrop, so it must use
        /// the same numbers.
        /// </summary>
        public CHsBase(int _id, int _itemType, string _caption)
        {
            ID = _id;
            ItemType = _itemType;
            _Caption = _caption;
        }

        public int ID { get; protected set; }

        public int ItemType { get; private set; }

        public string GetCaption()
        {
            return _Caption;
        }

        /// <summary>
        /// Gives the caption so that the object can be shown directly in lists.
        /// </summary>
        public override string ToString()
        {
            return _Caption;
        }
    }
}
