/*
 * Routes a drop on a plug-in grid field to the CPluginLink behind it by looking the field ID up in
 * each item's Links. CheckDropTarget asks that link whether it accepts the dragged object.
 * DropOverGrid stores the object's ID in the link.
 */
using System.Collections.Generic;
using de.welvavia.config_framework;
using de.welvavia.config_net.data.type;

namespace de.welvavia.config_net.utils
{
    /// <summary> Drops on grid fields of CBaseItems: the field ID names the link (CBaseItem.Links). </summary>
    public static class DragDropUtils
    {
        private static CPluginLink FindLink(List<CBaseItem> _items, int _fieldID)
        {
            foreach (CBaseItem _item in _items)
            {
                CPluginLink _link;
                // Items are searched in list order, and the first whose Links holds the ID wins.
                // For example, field origin 1000, instance 2 and link number 1 give field 1201.
                if (_item.Links.TryGetValue(_fieldID, out _link))
                    return _link;
            }
            return null;
        }

        public static bool CheckDropTarget(List<CBaseItem> _items, CHsBase _item, int _fieldID)
        {
            CPluginLink _link = FindLink(_items, _fieldID);
            // An unknown field gives false; otherwise the link's CanDrop decides.
            return _link != null && _link.CanDrop(_item);
        }

        public static void DropOverGrid(List<CBaseItem> _items, CHsBase _item, int _fieldID)
        {
            CPluginLink _link = FindLink(_items, _fieldID);
            if (_link != null && _item != null)
                _link.SetID(_item.ID);
        }
    }
}
