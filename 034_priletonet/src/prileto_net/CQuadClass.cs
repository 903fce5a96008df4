/*
 * Fills the descriptive fields of one class entry from the attributes of the XML element the
 * reader is on: its id, master id, assembly, class, design, icons and language. It also parses the
 * component flag and the icon source. The byte arrays, isUsed, ComponentsLoaded and the assembly
 * reference are not set here.
 */
#pragma warning disable 1591

using System;
using System.Xml;

namespace prileto_net
{
    internal class CQuadClass
    {
        public string myId;
        public string myMasterID;
        public string myAssemblyName;
        public string myClass;
        public string myDesign;
        public string myIcons;
        public string myLanguage;
        internal byte[] myDesignData;
        internal byte[] myComponentsData;
        internal byte[] myIconsData;
        internal byte[] myCommonIconsData;
        internal byte[] myLanguageData;
        internal bool isUsed;       // oben benutzt
        internal CQuadAssembly myAssemblyItem; // den Assembly als class holen
        private bool useComponents;

        public void onQuadClassData(XmlReader _xml)
        {
            myId = _xml.GetAttribute("id");
            myMasterID = _xml.GetAttribute("master_id");
            myAssemblyName = _xml.GetAttribute("assembly");
            myClass = _xml.GetAttribute("class");
            myDesign = _xml.GetAttribute("design");
            // TryParse leaves useComponents false when the attribute is missing or is anything but
            // "true" or "false" in any letter case.
            Boolean.TryParse(_xml.GetAttribute("useComponents"), out useComponents);
            myIcons = _xml.GetAttribute("icons");
            // A missing or empty attribute leaves IconSource unchanged, which is None (0) unless
            // it was set before.
            SetIconSource(_xml.GetAttribute("iconSource"));
            myLanguage = _xml.GetAttribute("language");
        }

        /// <summary>
        /// Byte-backed values; None is 0 and so is the default of IconSource.
        /// </summary>
        public enum GraphicsSource : byte
        {
            None = 0,
            Design = 1,
            Mixed = 2,
            Common = 3
        }

        public GraphicsSource IconSource
        {
            get;
            private set;
        }

        public bool UseComponents
        {
            get { return useComponents; }
        }

        internal bool ComponentsLoaded
        {
            get;
            set;
        }

        /// <summary>
        /// Enum.Parse accepts a member name such as "Mixed" or a numeric string such as "2". An
        /// unknown name throws ArgumentException, which is caught so the previous IconSource value
        /// stays.
        /// </summary>
        internal void SetIconSource(string iconSource)
        {
            if (!String.IsNullOrEmpty(iconSource))
            {
                try
                {
                    IconSource =
                        (GraphicsSource)Enum.Parse(typeof(GraphicsSource), iconSource);
                }
                catch (ArgumentException)
                {
                    //Ok.
                }
            }
        }
    }
}
