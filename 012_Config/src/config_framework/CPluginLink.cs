namespace de.welvavia.config_framework
{
    /// <summary>
    /// The kinds of project object a link points to. Each value is the CHsBase.ItemType of that kind of object:
    /// the plug-ins test 16100 (camera archive) and 16300 (message archive); the other codes are this framework's.
    /// </summary>
    public enum LinkTypes
    {
        CO_ALL = 15000,
        CO_EIB = 15001,
        CO_INTERNAL = 15002,
        ARCHIVE_ITEM = 16000,
        LINK_ARCHIVE_LOG_EVENT = 16001,
        CAM_ARCHIVE = 16100,
        SEQUENCE = 16200,
        MSG_ARCHIVE = 16300,
        SCENE = 16400,
        QC_ROOM = 17000,
        QC_USERGROUP = 17001,
        QC_USER = 17002
    }

    /// <summary> A plug-in's link to a project object: its ID (0 = none) and the object's caption ("?" = none). </summary>
    public class CPluginLink
    {
        public int ID;
        public string Text = "?";
        public LinkTypes ItemType;

        /// <summary> Links the object with this ID and takes its caption. </summary>
        public void SetID(int _id)
        {
            // The ID is kept even when no object has it; only the text falls back to "?".
            ID = _id;
            CHsBase _item = CQConfig.FW.GetObject(_id);
            Text = _item != null ? _item.GetCaption() : "?";
        }

        /// <summary> Whether the object may be linked here: a CO link takes every CO, an archive link for log events every archive. </summary>
        public bool CanDrop(CHsBase _item)
        {
            if (_item == null)
                return false;
            switch (ItemType)
            {
                // CO_ALL accepts the codes 15000 to 15002, that is CO_ALL, CO_EIB and CO_INTERNAL
                // objects. A CO code outside this range is refused.
                case LinkTypes.CO_ALL:
                    return _item.ItemType >= (int)LinkTypes.CO_ALL && _item.ItemType <= (int)LinkTypes.CO_INTERNAL;
                case LinkTypes.LINK_ARCHIVE_LOG_EVENT:
                    return _item.ItemType == (int)LinkTypes.ARCHIVE_ITEM || _item.ItemType == (int)LinkTypes.LINK_ARCHIVE_LOG_EVENT;
            }
            // Every other kind needs the exact code, so a CO_EIB link refuses a CO_INTERNAL
            // object.
            return _item.ItemType == (int)ItemType;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
