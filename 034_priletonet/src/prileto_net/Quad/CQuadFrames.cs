/*
 * Loads frame design data from an XML element by walking its subtree and handing each known child
 * element to the matching frame class. Each child gets its own subtree reader, so a loader sees
 * only its element and children and cannot read past them. Elements with unknown names, and every
 * node that is not an element, are skipped. Any exception is logged with its full text and not
 * rethrown, so one bad entry ends the rest of the parsing but not the caller.
 */
using dalnetix.UI.Module;
using dalnetix.UI.Module.Chart;
using dalnetix.UI.Frame;
using System.Xml;
using System;

namespace prileto_net.Quad
{
    static class CQuadFrames
    {
        /// <summary>
        /// The reader must sit on the container element; otherwise ReadSubtree throws and the error
        /// only reaches the log.
        /// </summary>
        public static void LoadDesignData(XmlReader reader)
        {
            try
            {
                // Disposing this reader leaves the caller's reader on the container's end tag,
                // ready for its next sibling.
                using (XmlReader subtree = reader.ReadSubtree())
                {
                    if (!subtree.IsEmptyElement)
                    {
                        // The first Read returns the container element itself, which is dispatched
                        // only if its name matches one of the cases.
                        while (subtree.Read())
                        {
                            switch (subtree.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (subtree.Name)
                                    {
                                        /* ---------------------------------------------------------------- */
                                        case "frame":
                                            // Disposing the inner reader moves the outer one to
                                            // this element's end tag, so the next Read goes to the
                                            // following sibling instead of into this element's
                                            // children.
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CFrame.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "frame_action":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CClickableFrame.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "frame_basic":
                                            // Shares the CBasicFrame loader with frame_basic_1x3;
                                            // the two differ only in the Tiler design value
                                            // passed, 0 here and 1 there.
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CBasicFrame.LoadDesignData(subtree_, 0);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "frame_basic_1x3":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CBasicFrame.LoadDesignData(subtree_, (dalnetix.UI.Panel.Tiler<CFrame>.Design)1);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "frame_item":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CListItemFrame.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "frame_text":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CTextFrame.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "frame_chart":
                                            // frame_chart and frame_barchart go to two separate
                                            // chart frame loaders.
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CChartFrame.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "frame_barchart":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                BarChartFrame.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                        case "config_button":
                                            using (var subtree_ = subtree.ReadSubtree())
                                                CConfigButton.LoadDesignData(subtree_);
                                            break;
                                        /* ---------------------------------------------------------------- */
                                    }
                                    // Text, comments, whitespace and end tags fall through here
                                    // without effect.
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // ToString keeps the exception type and stack trace in the log.
                dalnetix.CLog.logError(e.ToString());
            }
        }
    }
}
