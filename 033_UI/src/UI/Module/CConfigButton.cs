using System;
using System.Windows.Controls;
using System.Xml;

namespace dalnetix.UI.Module
{
    using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace

    // The button a quad shows in configuration mode to open its settings. Design XML (client design,
    // <frames><config_button .../></frames>): as CButtonData, relative to the quad's display:
    // <config_button left top width height ico ico_down ico_inactive> [<txt .../>] </config_button>
    public class CConfigButton : Canvas
    {
        private static CButtonData data;

        private CButton button;

        public static void LoadDesignData(XmlReader xml)
        {
            if (data == null)
                data = new CButtonData(xml);
        }

        // Adds a config button to parent; a click calls onClick. caption: a text or "#key".
        public static CConfigButton Create(Canvas parent, Action onClick, string caption)
        {
            CConfigButton configButton = new CConfigButton();
            try
            {
                if (data == null)
                {
                    CLog.logInfo(typeof(CConfigButton).FullName, "no <config_button> in the client design");
                    return configButton;
                }
                configButton.button = CButton.create(data, configButton, delegate { if (onClick != null) onClick(); });
                configButton.button._text = caption;
                parent.Children.Add(configButton);
            }
            catch (Exception e)
            {
                CLog.logError(typeof(CConfigButton).FullName, e);
            }
            return configButton;
        }

        public void Clear()
        {
            if (button != null)
            {
                button.clear();
                button = null;
            }
            Panel parent = Parent as Panel;
            if (parent != null)
                parent.Children.Remove(this);
        }
    }
}
