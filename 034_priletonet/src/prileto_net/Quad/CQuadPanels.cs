/*
 * Loads panel design data from an XML element in the same way as the frame and popup loaders. Each
 * child element named area, area_action or tiler gets a subtree reader limited to that element and
 * goes to the matching class. A tiler uses the generic Tiler specialised for CFrame. Other names
 * and non-element nodes are ignored, and any exception is logged rather than thrown.
 */
using System;
using System.Xml;
using dalnetix.UI.Panel;
using dalnetix.UI.Frame;

namespace prileto_net.Quad
{
    static class CQuadPanels
    {
        public static void LoadDesignData(XmlReader reader)
        {
            try
            {
                using (XmlReader subtree = reader.ReadSubtree())
                {
                    if (!subtree.IsEmptyElement)
                    {
                        // Each dispatched element is read fully through its own subtree, so its
                        // children are never matched as top-level entries here.
                        while (subtree.Read())
                        {
                            switch (subtree.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (subtree.Name)
                                    {
                                        /* -------------------------------------------------------------------- */
                                        case "area":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CArea.LoadDesignData(subtree_);
                                            break;
                                        /* -------------------------------------------------------------------- */
                                        case "area_action":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CBaseClickArea.LoadDesignData(subtree_);
                                            break;
                                        /* -------------------------------------------------------------------- */
                                        case "tiler":
                                            // The tiler loader is fixed to the CFrame element
                                            // type.
                                            using (var subtree_ = subtree.ReadSubtree())
                                                Tiler<CFrame>.LoadDesignData(subtree_);
                                            break;
                                        /* -------------------------------------------------------------------- */
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            { 
                // An error stops the remaining entries; panels loaded before it stay loaded.
                dalnetix.CLog.logError(e.ToString());
            }
        }
    }
}
