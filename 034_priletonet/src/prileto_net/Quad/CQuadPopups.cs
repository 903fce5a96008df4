/*
 * Loads popup design data from an XML element by dispatching each named child element to its popup
 * class. Plain and list popups come first; popup_list and popup_selection both use the generic
 * CBaseListPopup, specialised with a different cell type and that cell's Data and Item types. Four
 * entries cover separate colour popup kinds: picker, pad, slider and dimmer. Every loader gets a
 * subtree reader limited to its own element, so nested elements cannot be mistaken for new
 * entries. Unknown names are skipped, and any exception is logged, which ends the remaining
 * parsing without reaching the caller.
 */
using System;
using System.Xml;
using dalnetix.UI.Popup;
using dalnetix.UI.Cell;

namespace prileto_net.Quad
{
    static class CQuadPopups
    {
        public static void LoadDesignData(XmlReader reader)
        {
            try
            {
                // The reader must be on the container element, or ReadSubtree throws and only the
                // log records it.
                using (XmlReader subtree = reader.ReadSubtree())
                {

                    if (!subtree.IsEmptyElement)
                    {
                        // Also returns the container element itself first, which matches a case
                        // only if its name is one of those listed.
                        while (subtree.Read())
                        {
                            switch (subtree.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (subtree.Name)
                                    {
                                        /* ---------------------------------------------------------------- */
                                        case "popup":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CPopup.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "popup_list":
                                            // Uses plain list cells, with CListCell's own Data and
                                            // Item types.
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CBaseListPopup<CListCell, CListCell.Data, CListCell.Item>.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "popup_selection":
                                            // Same generic popup as popup_list, but built on
                                            // selectable cells, so the two share one loading
                                            // routine.
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CBaseListPopup<CSelectableListCell, CSelectableListCell.Data, CSelectableListCell.Item>.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "popup_numeric":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CNumericPopup.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "popup_text":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CTextPopup.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "popup_colorpicker":
                                            // Each colour popup kind has its own loader; none of
                                            // them falls back to another.
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CColorPickerPopup.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "popup_colorpad":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CColorPadPopup.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "popup_colorslider":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CColorSliderPopup.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "popup_colordimmer":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CColorDimmerPopup.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                    }
                                    // Nodes other than elements are ignored here.
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logged with the full stack trace; popups loaded before the error stay loaded.
                dalnetix.CLog.logError(e.ToString());
            }
        }
    }
}
