/*
 * Holds a plugin's two editable settings, a start URL and a refresh interval picked from a fixed
 * list of minute values, and moves them to and from XML. Init builds the two grid fields from this
 * object and its property names, and OnSelectNode adds those same fields to the grid, so Init must
 * run first or null fields are added. LoadFromArray and SaveToArray read and write a project
 * element holding one settings element. The interval is stored as minutes and shown through
 * CComboInterval's label. Most IPlugin members do nothing or return fixed values, since the plugin
 * has no children, links or drag and drop.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using de.welvavia.config_framework;

namespace plugin_ajax
{
    /// <summary>
    /// Pairs a minute count with a display label: ToString returns the label and GetInterval
    /// returns the minutes as text.
    /// </summary>
    public class CComboInterval
    {
        /// <summary>
        /// Sets only the label, so _minutes keeps its initial 5 and GetInterval returns "5"
        /// whatever text is passed.
        /// </summary>
        public CComboInterval(string _val)
        {
            _interval = _val;
        }

        public CComboInterval(int _val)
        {
            _minutes = _val;
            // Only the listed minute values get a label. Any other value, such as the -1 entry
            // built in Init or 10 from a loaded file, gets "-" while _minutes keeps that number,
            // so GetInterval returns "-1" or "10".
            switch (_val)
            {
                case 5:
                    _interval = "5 min";
                    break;
                case 15:
                    _interval = "15 min";
                    break;
                case 30:
                    _interval = "30 min";
                    break;
                case 60:
                    _interval = "1 h";
                    break;
                case 120:
                    _interval = "2 h";
                    break;
                case 240:
                    _interval = "4 h";
                    break;
                case 360:
                    _interval = "6 h";
                    break;
                case 480:
                    _interval = "8 h";
                    break;
                case 720:
                    _interval = "12 h";
                    break;
                default:
                    _interval = "-";
                    break;
            }
        }

        public override string ToString()
        {
            return _interval;
        }

        public string GetInterval()
        {
            return _minutes.ToString();
        }

        /// <summary>
        /// The int constructor replaces both initial values. The string constructor replaces only
        /// the label.
        /// </summary>
        private string _interval = "6 h";
        private int _minutes = 5;
    }

    public class CAjax : IPlugin
    {
        public string startURL
        {
            get { return _startURL; }
            set { _startURL = value; }
        }

        public CComboInterval Interval
        {
            get
            {
                return _Interval;
            }
            set { _Interval = value; }
        }


        private string _startURL = "";
        /// <summary>
        /// Default is 720 minutes, labelled "12 h" and saved as refresh="720".
        /// </summary>
        private CComboInterval _Interval = new CComboInterval(720);
        /// <summary>
        /// Filled by Init, so each further call to Init appends the ten entries again.
        /// </summary>
        private List<CComboInterval> _IntervalList = new List<CComboInterval>();


        private CGridFieldList intervalField;
        private CGridFieldStandard urlField;

        public void Init(string _defaultLang, XmlReader _configXml, CPluginImageManager _pim)
        {
            urlField = new CGridFieldStandard(0, CQConfig.FW.Translate("#0-9_starturl"), CQConfig.FW.Translate("#0-9_starturl_comment"), this, "startURL");

            _IntervalList.Add(new CComboInterval(-1));
            _IntervalList.Add(new CComboInterval(5));
            _IntervalList.Add(new CComboInterval(15));
            _IntervalList.Add(new CComboInterval(30));
            _IntervalList.Add(new CComboInterval(60));
            _IntervalList.Add(new CComboInterval(120));
            _IntervalList.Add(new CComboInterval(240));
            _IntervalList.Add(new CComboInterval(360));
            _IntervalList.Add(new CComboInterval(480));
            _IntervalList.Add(new CComboInterval(720));
            // The choices are a copy of the list at this point, in the order added, with the -1
            // "-" entry first.
            intervalField = new CGridFieldList(100, CQConfig.FW.Translate("#0-9_interval"), CQConfig.FW.Translate("#0-9_info_interval"), _IntervalList.ToArray(), this, "Interval");
        }


        public void LoadFromArray(byte[] data)
        {
            if (data != null)
            {
                try
                {
                    using (XmlReader reader = XmlReader.Create(new MemoryStream(data)))
                    {
                        // An empty root element such as <project/> skips the loop, and the current
                        // settings stay unchanged.
                        reader.MoveToContent();
                        if (!reader.IsEmptyElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.Name)
                                    {
                                        case "settings":
                                            {
                                                // GetAttribute gives null when starturl is missing,
                                                // so startURL can become null.
                                                startURL = reader.GetAttribute("starturl");

                                                // Reads refresh first and falls back to reconnect. A
                                                // failed TryParse writes 0 to refresh, so when
                                                // neither attribute parses, refresh is 0 rather than
                                                // -1, and the range check turns it into 720.
                                                int refresh = -1;
                                                if (!int.TryParse(reader.GetAttribute("refresh"), out refresh))
                                                {
                                                    int.TryParse(reader.GetAttribute("reconnect"), out refresh);
                                                }

                                                // -1 passes unchanged. Anything outside 5 to 720
                                                // becomes 720, e.g. 1000 gives 720 and "12 h".
                                                // In-range values not in the list, e.g. 10, are kept
                                                // with the label "-".
                                                if (refresh != -1)
                                                {
                                                    if (refresh < 5 || refresh > 720)
                                                    {
                                                        refresh = 720;
                                                    }
                                                }

                                                // A new instance, not one taken from _IntervalList.
                                                Interval = new CComboInterval(refresh);
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Settings applied before the exception remain in effect.
                    CQConfig.FW.LogError("LoadFromArray: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Produces &lt;project&gt;&lt;settings starturl="..."
        /// refresh="minutes"/&gt;&lt;/project&gt;, which LoadFromArray reads back through its
        /// refresh attribute.
        /// </summary>
        public void SaveToArray(out byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(ms))
                    {
                        writer.WriteStartElement("project");

                        writer.WriteStartElement("settings");
                        writer.WriteAttributeString("starturl", startURL);
                        // Saves minutes, not the label, so "-1" is written for the "-" entry and
                        // survives reloading.
                        writer.WriteAttributeString("refresh", Interval.GetInterval());
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.Flush();
                        writer.Close();
                    }
                    // Taken after the writer is closed, so all written output is in the stream.
                    data = ms.ToArray();
                }
            }
            catch (Exception e)
            {
                CQConfig.FW.LogError("SaveToArray: " + e.Message);
                // LoadFromArray ignores null, so a failed save loads as no change.
                data = null;
            }
        }

        public void GetLinks(ref List<CPluginLink> _lst)
        {
        }

        /// <summary>
        /// No child list exists, matching CreateChild returning null and the Can methods below
        /// returning false.
        /// </summary>
        public CPluginListItems GetChilds()
        {
            return null;
        }

        public void OnSelectChild(CPluginListItem _child, CGridFields cfg)
        {
        }

        public CPluginListItem CreateChild()
        {
            return null;
        }

        public bool DeleteChild(CPluginListItem _child)
        {
            return false;
        }

        public void OnItemChanged(CHsBase _item, ItemChangedTypes _type)
        {
        }

        /// <summary>
        /// No checks are made, not even on an empty or null URL.
        /// </summary>
        public bool Validate(ref List<CPluginErrorItem> _lst)
        {
            return true;
        }

        public void Free()
        {
        }

        public void MoveChildUp(CPluginListItem _child)
        {
        }

        public void MoveChildDown(CPluginListItem _child)
        {
        }

        public void OnSelectNode(CGridFields _fields)
        {
            _fields.HelpTopic = "/html/index.html";

            // Adds the same two field instances built in Init on every selection, URL first and
            // interval second.
            _fields.Fields.Add(urlField);
            _fields.Fields.Add(intervalField);
        }

        public void OnGridChanged()
        {
        }

        public bool CanAddChilds()
        {
            return false;
        }

        public bool CanDeleteChilds()
        {
            return false;
        }

        public bool CanMoveChilds()
        {
            return false;
        }

        /// <summary>
        /// No drag and drop is accepted, so DropOverGrid and DropOverList do nothing or return
        /// null.
        /// </summary>
        public bool CanDrop(DragDropDestination _destination, CHsBase _item, int _fieldID)
        {
            return false;
        }

        public void DropOverGrid(CHsBase _item, int _fieldID)
        {
        }

        public CPluginListItem DropOverList(CHsBase _item)
        {
            return null;
        }
    }
}
