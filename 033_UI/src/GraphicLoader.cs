/*
 * Returns the icon canvas for a name straight from CIconVector.IconArchive.getDepotIcon.
 */
using System.Windows;
using System.Windows.Controls;
using dalnetix.Data;
using dalnetix.Core.Logging;

namespace dalnetix
{
    public static class GraphicsLoader
    {
        public static Canvas Load(string name)
        {
            return CIconVector.IconArchive.getDepotIcon(name);
        }
    }
}
