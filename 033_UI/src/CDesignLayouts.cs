using System.Collections.Generic;
using System.Xml;

namespace dalnetix
{
    // One cell of a layout grid: position, size and icon of an element.
    public class CDesignCell
    {
        public string Icon;
        public int Left;
        public int Top;
        public int Width;
        public int Height;
    }

    // Design XML: <layouts><grid name="g"><cell name="btn" left="0" top="0" width="80" height="40" icon="btn.xaml"/>
    //                                     <cell name="btn.selected" .../> ...</grid></layouts>
    // A cell is found as "grid+name" (e.g. "g+btn.icon2") or by its name alone. An unknown cell is an empty one.
    public class CDesignLayouts
    {
        /// <summary>
        /// One shared instance, filled by loadDesignData.
        /// </summary>
        public static CDesignLayouts _item = new CDesignLayouts();

        private Dictionary<string, CDesignCell> myCells = new Dictionary<string, CDesignCell>();

        public void loadDesignData(XmlReader xml)
        {
            xml.MoveToContent();
            if (xml.IsEmptyElement) return;
            // Cells before any <grid> are stored under "+name".
            string me = xml.Name, grid = "";
            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.EndElement && xml.Name == me) return;
                if (xml.NodeType != XmlNodeType.Element) continue;
                // The grid name applies to all following cells until the next <grid>.
                if (xml.Name == "grid") grid = xml.GetAttribute("name");
                else if (xml.Name == "cell")
                {
                    CDesignCell cell = new CDesignCell();
                    cell.Icon = xml.GetAttribute("icon");
                    int.TryParse(xml.GetAttribute("left"), out cell.Left);
                    int.TryParse(xml.GetAttribute("top"), out cell.Top);
                    int.TryParse(xml.GetAttribute("width"), out cell.Width);
                    int.TryParse(xml.GetAttribute("height"), out cell.Height);
                    string name = xml.GetAttribute("name");
                    myCells[grid + "+" + name] = cell;
                    // The bare name is overwritten by each later cell of that name, so a lookup by
                    // name alone finds the last one loaded.
                    myCells[name] = cell;
                }
            }
        }

        public CDesignCell getLayoutCell(string _name)
        {
            CDesignCell cell;
            // Fallback strips everything up to the first '+': "g+btn" not found is tried as "btn".
            // A name without '+' is tried unchanged twice (IndexOf -1 + 1 = 0).
            if (_name != null && (myCells.TryGetValue(_name, out cell) || myCells.TryGetValue(_name.Substring(_name.IndexOf('+') + 1), out cell)))
                return cell;
            // An unknown cell is not stored, so every lookup logs again. It has zero size and a
            // null icon.
            CLog.logInfo("Quad-FW", "CDesignLayouts: no layout cell " + _name);
            return new CDesignCell();
        }

        public CIconVectorData getLayoutIconVectorData(string _name)
        {
            CDesignCell cell = getLayoutCell(_name);
            return new CIconVectorData(cell.Icon, cell.Left, cell.Top, cell.Width, cell.Height);
        }

        public CTextData getLayoutTextData(string _name)
        {
            CDesignCell cell = getLayoutCell(_name);
            CTextData data = new CTextData(null, cell.Left, cell.Top, cell.Width, cell.Height);
            data.Align = "center";
            return data;
        }
    }
}
