/*
 * Link descriptors that derive from CPluginLink, each fixing its ItemType to one LinkTypes value
 * in its constructor. Only the CO link can change its type afterwards, and only among the CO
 * kinds.
 */
namespace de.welvavia.config_framework
{
    public class CPluginLinkCObject : CPluginLink
    {
        public CPluginLinkCObject()
        {
            // Starts as CO_ALL until ChangeType picks a narrower CO kind.
            ItemType = LinkTypes.CO_ALL;
        }

        /// <summary>
        /// Accepts only CO_ALL, CO_EIB and CO_INTERNAL. Any other value, such as SCENE, returns
        /// false and leaves ItemType as it was.
        /// </summary>
        public bool ChangeType(LinkTypes _type)
        {
            switch (_type)
            {
                case LinkTypes.CO_ALL:
                case LinkTypes.CO_EIB:
                case LinkTypes.CO_INTERNAL:
                    ItemType = _type;
                    return true;
            }
            return false;
        }
    }

    public class CPluginLinkArchive : CPluginLink
    {
        public CPluginLinkArchive()
        {
            ItemType = LinkTypes.ARCHIVE_ITEM;
        }
    }

    public class CPluginLinkMsgArchive : CPluginLink
    {
        public CPluginLinkMsgArchive()
        {
            ItemType = LinkTypes.MSG_ARCHIVE;
        }
    }

    public class CPluginLinkSequence : CPluginLink
    {
        public CPluginLinkSequence()
        {
            ItemType = LinkTypes.SEQUENCE;
        }
    }

    public class CPluginLinkScene : CPluginLink
    {
        public CPluginLinkScene()
        {
            ItemType = LinkTypes.SCENE;
        }
    }

    public class CPluginLinkCamArchive : CPluginLink
    {
        public CPluginLinkCamArchive()
        {
            ItemType = LinkTypes.CAM_ARCHIVE;
        }
    }

    public class CPluginLinkQuadClientRoom : CPluginLink
    {
        public CPluginLinkQuadClientRoom()
        {
            ItemType = LinkTypes.QC_ROOM;
        }
    }

    public class CPluginLinkQuadClientUsergroup : CPluginLink
    {
        public CPluginLinkQuadClientUsergroup()
        {
            ItemType = LinkTypes.QC_USERGROUP;
        }
    }

    public class CPluginLinkQuadClientUser : CPluginLink
    {
        public CPluginLinkQuadClientUser()
        {
            ItemType = LinkTypes.QC_USER;
        }
    }
}
