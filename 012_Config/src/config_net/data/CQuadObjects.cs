using System.Xml;

namespace de.welvavia.config_net.data
{
    /// <summary> A floor or a room (same kind of object; PID is the floor above). </summary>
    public class CQuadRoom : CMetaObject
    {
        public CQuadRoom(XmlElement _xml, CMetaObject _parent) : base(_xml, CHsProject.GRP_ROOM, _parent)
        {
            PID = ParseID(_xml.GetAttribute("floorid"));
        }

        public bool IsFloor
        {
            get { return Xml.Name == "floor"; }
        }
    }

    public class CQuadDevice : CMetaObject
    {
        public CQuadDevice(XmlElement _xml, CMetaObject _parent) : base(_xml, CHsProject.GRP_DEVICE, _parent) { }
    }

    /// <summary> A device placed in a room. </summary>
    public class CQuadRoomDevice : CMetaObject
    {
        public CQuadRoomDevice(XmlElement _xml, CMetaObject _parent) : base(_xml, CHsProject.GRP_ROOMDEVICE, _parent) { }

        public CQuadLink Device
        {
            get { return Link("deviceid"); }
        }
    }

    /// <summary> A device placed in a function. </summary>
    public class CQuadFunctionDevice : CMetaObject
    {
        public CQuadFunctionDevice(XmlElement _xml, CMetaObject _parent) : base(_xml, CHsProject.GRP_FUNCTION_DEVICE, _parent) { }

        public CQuadLink Device
        {
            get { return Link("deviceid"); }
        }
    }

    /// <summary> A menu entry: what it opens (room, floor, function, plug-ins). </summary>
    public class CQuadMenu : CMetaObject
    {
        public CQuadMenu(XmlElement _xml, CMetaObject _parent) : this(_xml, CHsProject.GRP_MENU, _parent) { }

        protected CQuadMenu(XmlElement _xml, int _itemType, CMetaObject _parent) : base(_xml, _itemType, _parent) { }

        public CQuadLink Room { get { return Link("room"); } }
        public CQuadLink Floor { get { return Link("floor"); } }
        public CQuadLink Function { get { return Link("function"); } }
        public CQuadLink Plugin1 { get { return Link("plugin1"); } }
        public CQuadLink Plugin2 { get { return Link("plugin2"); } }
    }

    /// <summary> The MyTouch buttons of a user group; Childs are its CQuadMyTouchItem. </summary>
    public class CQuadMyTouch : CMetaObject
    {
        public CQuadMyTouch(XmlElement _xml, CMetaObject _parent) : base(_xml, CHsProject.GRP_MYTOUCH, _parent) { }
    }

    /// <summary> A MyTouch button: opens what a menu entry opens. </summary>
    public class CQuadMyTouchItem : CQuadMenu
    {
        public CQuadMyTouchItem(XmlElement _xml, CMetaObject _parent) : base(_xml, CHsProject.GRP_MYTOUCH_MENU, _parent) { }
    }
}
