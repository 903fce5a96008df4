using System.Xml;

namespace dalnetix.UI.Popup
{
    /// <summary>
    /// Reads user settings from an XmlReader and writes them to an XmlWriter.
    /// </summary>
    public interface IUserSettings 
    {
        void onLoadUserSettings(XmlReader xml);
        void writeUserSettings(XmlWriter xml);
    }
}
