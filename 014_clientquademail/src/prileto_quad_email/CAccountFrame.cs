/*
 * Builds one row of an account list from XML layout data. CAccountFrameData parses an element's
 * size attributes and its text, icon and button children. CAccountFrame, a Canvas, turns that data
 * into child controls. A frame is constructed with shared data, then run creates the controls with
 * placeholder text and hooks the click handlers, and clear releases them. Both the row click and
 * the refresh button report the frame's myPosition rather than anything from the event, so the
 * owner must set myPosition on each frame.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;

using dalnetix;
using dalnetix.UI;
using System.Xml;

namespace prileto_quad_email
{
    /// <summary>
    /// Layout data for a frame row, parsed once and shared by every frame built from it; a child
    /// entry stays null when the element has no matching child.
    /// </summary>
    class CAccountFrameData
    {
        internal CTextData myAccountNameData;
        internal CTextData myInfoTextData;
        internal CIconVectorData myStateIconData;
        internal CButtonData myRefreshButtonData;

        internal CAccountFrameData(XmlReader _xml)
        {
            this.loadXMLData(_xml);
        }

        /// <summary>
        /// Reads attributes while the reader is still on the opening element, then walks forward
        /// until the matching end tag. An empty element keeps all defaults. A non-numeric count,
        /// top or height makes Int32.Parse throw, and that exception is not caught here.
        /// </summary>
        private void loadXMLData(XmlReader _xml)
        {
            String str = null;

            if (!_xml.IsEmptyElement)
            {
                myIconDown = _xml.GetAttribute("ico_down");

                str = _xml.GetAttribute("count");
                if (str != null)
                {
                    this.myMaxAccount = Int32.Parse(str);
                }

                str = _xml.GetAttribute("top");
                if (str != null)
                {
                    this.myTop = Int32.Parse(str);
                }

                str = _xml.GetAttribute("height");
                if (str != null)
                {
                    this.myHeight = Int32.Parse(str);
                }

                // The element name is saved because the loop moves the reader; the first end tag
                // with this name stops parsing.
                String elemName = _xml.Name;

                while (_xml.Read())
                {
                    if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == elemName))
                    {
                        return;
                    }

                    if (_xml.NodeType == XmlNodeType.Element)
                    {
                        // Child names not listed are ignored, and a repeated child replaces the
                        // earlier one.
                        switch (_xml.Name)
                        {
                            case "txt_accountname":
                                myAccountNameData = new CTextData(_xml);
                                break;
                            case "txt_info":
                                myInfoTextData = new CTextData(_xml);
                                break;
                            case "ico_state":
                                myStateIconData = new CIconVectorData(_xml);
                                break;
                            case "btn_refresh":
                                myRefreshButtonData = new CButtonData(_xml);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these defaults hold unless
        /// loadXMLData finds the attribute.
        /// </summary>
        internal string myIconDown = "";
        internal int myHeight = 65;
        internal int myTop = 40;
        /// <summary>
        /// Upper bound that the account list's Show compares against to decide whether a setup
        /// screen gets an extra add row.
        /// </summary>
        internal int myMaxAccount = 5;

    }



    /// <summary>
    /// One account row on a Canvas; its child controls exist only between run and clear.
    /// </summary>
    class CAccountFrame:Canvas
    {
        private CAccountFrameData myData;

        public CText AccountName;
        public CText InfoText;
        public CIconVector StateIcon;
        public CButton RefreshButton;
        private string IconDown = "";
        public int myHeight;

        /// <summary>
        /// Index reported to both click callbacks; the owner sets it after run, and Show uses the
        /// account's list index.
        /// </summary>
        public int myPosition;

        private CButton.DelegateOnClickKey myOnClick;
        private CButton.DelegateOnClickKey myOnButtonClick;

        public CAccountFrame(CAccountFrameData _data)
        {
            loadData(_data);

        }

        private void loadData(CAccountFrameData _data)
        {
            myData = _data;
        }

        /// <summary>
        /// Stores both callbacks, sizes the canvas from the data, and creates each child whose data
        /// exists; text starts as "-" and "*" until the owner fills it in. The refresh button is
        /// created only when its data exists and _onButtonClick is non-null, so callers that use
        /// RefreshButton afterwards need both. Any exception is logged and leaves the frame partly
        /// built. Each run adds a mouse handler, so each run should be balanced by clear.
        /// </summary>
        public void run(CButton.DelegateOnClickKey _onClick, CButton.DelegateOnClickKey _onButtonClick)
        {
            try
            {
                myOnClick = _onClick;
                myOnButtonClick = _onButtonClick;

                if (myData != null)
                {
                    IconDown = myData.myIconDown;

                    Height = myData.myHeight;
                }


                if (myData.myAccountNameData != null)
                {
                    AccountName = new CText(myData.myAccountNameData); ;
                    AccountName._text = "-";
                    AccountName.run(this);

                }


                if (myData.myInfoTextData != null)
                {
                    InfoText = new CText(myData.myInfoTextData); ;
                    InfoText._text = "*";
                    InfoText.run(this);
                }

                if (myData.myStateIconData != null)
                {
                    StateIcon = new CIconVector(myData.myStateIconData);
                    StateIcon.run(this);
                }

                if ((myData.myRefreshButtonData != null) && (_onButtonClick != null))
                {
                    RefreshButton = new CButton(myData.myRefreshButtonData); ;

                    // The button is wired to onButtonClick, which replaces the button's own key
                    // with this frame's myPosition.
                    RefreshButton.run(this, onButtonClick, 0);
                }

                MouseLeftButtonDown += new MouseButtonEventHandler(btn_MouseLeftButtonDown);
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }


        /// <summary>
        /// Removes the mouse handler, then clears and drops each child that was created; a second
        /// call finds nulls and only repeats the handler removal.
        /// </summary>
        public void clear()
        {
            try
            {
                MouseLeftButtonDown -= new MouseButtonEventHandler(btn_MouseLeftButtonDown);
                if (AccountName != null)
                {
                    AccountName.clear();
                    AccountName = null;
                }
                if (InfoText != null)
                {
                    InfoText.clear();
                    InfoText = null;
                }
                if (StateIcon != null)
                {
                    StateIcon.clear();
                    StateIcon = null;
                }
                if (RefreshButton != null)
                {
                    RefreshButton.clear();
                    RefreshButton = null;
                }
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }


        /// <summary>
        /// A left click anywhere on the frame forwards myPosition, not the sender, to the row
        /// callback.
        /// </summary>
        private void btn_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            try
            {

                if (myOnClick != null)
                {
                    myOnClick(myPosition);
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }


        /// <summary>
        /// The _pos passed by the button is ignored; the owner always receives myPosition.
        /// </summary>
        private void onButtonClick(int _pos)
        {
            try
            {
                if (myOnButtonClick != null)
                {
                    myOnButtonClick(myPosition);
                }
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }
    }
}
