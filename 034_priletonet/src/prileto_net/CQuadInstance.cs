/*
 * Holds one content instance read from an XML element. The data is taken only when the element's
 * group bitmask shares a bit with the current user's group. The instance can also listen to a tag
 * value and use it to bring its content to the front at a chosen tab.
 */
#pragma warning disable 1591

using System;
using System.Xml;
using dalnetix;

namespace prileto_net
{
    internal class CQuadInstance
    {
        public string myClass;
        public string myMasterID;
        public int myId;
        public string myTitle;
        public string myProject;
        public string myUserDef;  // selbst aus Class.xml Class_design.xml zusammengebaute Datei !!!
        public int myQuadId;
        public byte[] myProjectData;  // http downloaded CData aus myProject
        public byte[] myUserDefData;  // Class_design.xml
        public IQuadContent myQuadContent;
        public int myCoCallPlugIn;

        public bool onQuadInstanceData(XmlReader _xml)
        {
            try
            {
                long _userGroup;
                // A missing or non-numeric group leaves 0, and the instance is rejected. Example:
                // group 6 and user group 4 give 6 & 4 = 4, which is above 0, so it is accepted.
                long.TryParse(_xml.GetAttribute("group"), out _userGroup);

                if ((_userGroup & CHomeServer._item._extUserGroup) > 0)
                {
                    myClass = _xml.GetAttribute("class");
                    myMasterID = _xml.GetAttribute("master_id");
                    // A missing or non-numeric id throws; the exception is logged, false is
                    // returned, and the fields set before it keep their new values.
                    myId = Int32.Parse(_xml.GetAttribute("id"));
                    myTitle = _xml.GetAttribute("title");
                    myProject = _xml.GetAttribute("project");
                    myUserDef = _xml.GetAttribute("userdef");
                    // A missing value gives 0, so RegisterEvents registers nothing.
                    int.TryParse(_xml.GetAttribute("coCallPlugIn"), out myCoCallPlugIn);
                    myQuadId = 1;
                    // Design keys 2 and 3 read "quad_2". Other keys read "quad_" plus maxQuad,
                    // e.g. "quad_4". A missing attribute makes TryParse set myQuadId to 0,
                    // overriding the default 1.
                    if ((CConfig.designKey == 2) || (CConfig.designKey == 3))
                    {
                        int.TryParse(_xml.GetAttribute("quad_2"), out myQuadId);
                    }
                    else
                    {
                        int.TryParse(_xml.GetAttribute("quad_" + CQuads.maxQuad), out myQuadId);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(GetType().FullName, e);
            }
            return false;
        }

        public void RegisterEvents()
        {
            if (myCoCallPlugIn > 0)
            {
                CTags._item.registerChangeEvents(myCoCallPlugIn, OnCallPlugIn);
            }
        }

        /// <summary>
        /// Does nothing when no main item exists.
        /// </summary>
        void SelectTab(int pos)
        {
            if (CMain.myItem != null)
            {
                CMain.myItem.onTopAndClearPopups(myQuadContent, pos);
            }
        }


        /// <summary>
        /// The tag value is 1-based: 3 selects tab position 2, values of 0 or less are ignored, and
        /// fractions are truncated, so 2.7 selects position 1.
        /// </summary>
        public void OnCallPlugIn(int _tagId, double _numValue, string _textValue)
        {
            if (_numValue > 0)
            {
                SelectTab((int)_numValue - 1);
            }
        }
    };
}
