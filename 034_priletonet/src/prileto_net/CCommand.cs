/*
 * Builds command objects from project XML elements. The static factory reads the element's numeric
 * "type" attribute and picks a subclass; only type 2 is mapped, to a plugin command. That subclass
 * then reads its own attributes from the same reader, and a later click selects the tab it stored.
 */
using System;
using System.Xml;
using System.Windows;

namespace prileto_net
{
    internal class CCommand
    {
        /// <summary>
        /// A missing or non-numeric type makes int.Parse throw, and the empty catch turns that into
        /// a null result. If the subclass's parsing throws instead, the command already created is
        /// still returned with whatever fields it had read.
        /// </summary>
        public static CCmdBase onProjectData(XmlReader _xml)
        {
            CCmdBase myCmd = null;

            try
            {
                String myType = _xml.GetAttribute("type");
                int itype = int.Parse(myType);
                switch (itype)
                {
                    case 2:
                        { myCmd = new CCmdPlugin(); break; }
                }

                if (myCmd != null)
                {
                    myCmd.onProjectData(_xml);
                }
            }
            catch { }

            return myCmd;
        }
    }

    internal abstract class CCmdBase
    {
        public abstract void onClick();
        public abstract void onProjectData(XmlReader _xml);
        public abstract bool _ownsFavorites { get; }
    }

    internal class CCmdPlugin : CCmdBase
    {
        /// <summary>
        /// Both values stay 0 when their attribute is absent, while a non-numeric value throws out
        /// of onProjectData.
        /// </summary>
        private int myId;
        private int myPos;

        public override bool _ownsFavorites { get { return false; } }

        public override void onProjectData(XmlReader _xml)
        {
            String keyStr = _xml.GetAttribute("plugin_id");
            if (keyStr != null)
            {
                myId = int.Parse(keyStr);
            }

            keyStr = _xml.GetAttribute("pos");
            if (keyStr != null)
            {
                myPos = int.Parse(keyStr);
            }
        }

        public override void onClick()
        {
            try
            {
                // Design key 2 additionally brings the quad into view after the tab is selected.
                CQuads.selectTab(myId, myPos);
                if (CConfig.designKey == 2)
                    CMain._item.showQuad();
            }
            catch (Exception err)
            {
                dalnetix.CLog.logError(err.ToString());
            }
        }
    }
}
