using System;
using System.Xml;

namespace dalnetix.UI
{
    /// <summary>
    /// Configurable object identified by a Guid; it toggles configuration mode and loads its
    /// settings from XML or stores them to XML.
    /// </summary>
    public interface IConfigurable
    {
        Guid ConfigurationID { get; }

        void SetConfigurationMode(bool enable);

        void LoadConfiguration(XmlReader xml);

        void StoreConfiguration(XmlWriter xml);
    }
}
