/*
 * Draws a horizontal gauge. CSliderData reads from XML the descriptions of a background, green,
 * yellow and red foregrounds, and a value text with its unit. CSlider builds these on its own
 * canvas. run draws the background and the value text and prepares the three foregrounds without
 * showing any of them. Setting State shows the matching foreground, and setting Position sets that
 * foreground's left percentage and rewrites the text. The text and foreground changes only take
 * effect after run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using dalnetix;
using dalnetix.UI;

namespace prileto_quad_energy
{
    internal class CSliderData
    {
        internal CSliderData(XmlReader _xml)
        {
            loadXMLData(_xml);
        }
        internal CIconVectorData myBackgroundIconData;
        internal CIconVectorData myForegroundGreenIconData;
        internal CIconVectorData myForegroundYellowIconData;
        internal CIconVectorData myForegroundRedIconData;

        internal CTextData myTextValueData;
        internal string myUnit;
        
        /// <summary>
        /// Reads children until the parent's end tag and fills only the fields whose elements
        /// appear. Unknown elements are skipped.
        /// </summary>
        private void loadXMLData(XmlReader _xml)
        {
            if (!_xml.IsEmptyElement)
            {
                string myParentName = _xml.Name;
                while (_xml.Read())
                {
                    if (_xml.NodeType == XmlNodeType.EndElement && _xml.Name == myParentName) break;
                    if (_xml.NodeType == XmlNodeType.Element)
                    {
                        switch (_xml.Name)
                        {
                            case "ico_background":
                                myBackgroundIconData = new CIconVectorData(_xml);
                                break;
                            case "ico_foreground_green":
                                myForegroundGreenIconData = new CIconVectorData(_xml);
                                break;
                            case "ico_foreground_yellow":
                                myForegroundYellowIconData = new CIconVectorData(_xml);
                                break;
                            case "ico_foreground_red":
                                myForegroundRedIconData = new CIconVectorData(_xml);
                                break;

                            case "text_value":
                                // The unit attribute is read while the reader is still on this
                                // element, before the reader is passed to CTextData.
                                myUnit = _xml.GetAttribute("unit");
                                myTextValueData = new CTextData(_xml);
                                break;
                        }
                    }
                }
            }
        }
    }

    internal class CSlider : Canvas
    {
        private CIconVector BackgroundIcon = null;
        private CIconVector ForegroundIcon = null;
        
        /// <summary>
        /// Built in run, but attached to the canvas only when SetState selects one of them.
        /// </summary>
        private CIconVector fiGreen = null;
        private CIconVector fiYellow = null;
        private CIconVector fiRed = null;

        private CText TextValue = null;

        private CSliderData myData = null;

        private string Unit = null;
        private int nPosition = 0;
        /// <summary>
        /// Stays noState until State is first assigned, so no foreground is shown before then.
        /// </summary>
        private SliderState nState = SliderState.noState;
        public int Position
        {
            get { return nPosition; }
            set { SetPosition(value); }
        }
        public SliderState State
        {
            get { return nState; }
            set { SetState(value); }
        }

        public CSlider(CSliderData _data)
        {
            this.loadData(_data);
        }

        private void loadData(CSliderData _data)
        {
            myData = _data;
        }
        
        public void run()
        {
            try
            {
                if (myData.myBackgroundIconData != null)
                {
                    BackgroundIcon = new CIconVector(myData.myBackgroundIconData);
                    BackgroundIcon.run(this);
                }
                if (myData.myForegroundGreenIconData != null)
                {
                    fiGreen = new CIconVector(myData.myForegroundGreenIconData);
                }
                if (myData.myForegroundYellowIconData != null)
                {
                    fiYellow = new CIconVector(myData.myForegroundYellowIconData);
                }
                if (myData.myForegroundRedIconData != null)
                {
                    fiRed = new CIconVector(myData.myForegroundRedIconData);
                }
                if (myData.myTextValueData != null)
                {
                    TextValue = new CText(myData.myTextValueData);
                    Unit = myData.myUnit;
                    // Shows "100" with the unit until the first SetPosition replaces it.
                    TextValue._text = "100 " + Unit;
                    TextValue.run(this);
                }

            }
            catch (Exception e)
            {
                CLog.logError(this.GetType().FullName, e);
            }

        }

        /// <summary>
        /// Releases the background, the currently selected foreground and the text. Foregrounds
        /// that are not selected were either already cleared by SetState when it switched away from
        /// them, or never shown.
        /// </summary>
        public void clear()
        {
            try
            {
                if (BackgroundIcon != null)
                {
                    BackgroundIcon.clear();
                    BackgroundIcon = null;
                }
                if (ForegroundIcon != null)
                {
                    ForegroundIcon.clear();
                    ForegroundIcon = null;
                }
                if (TextValue != null)
                {
                    TextValue.clear();
                    TextValue = null;
                }
            }
            catch (Exception e)
            {
                CLog.logError(this.GetType().FullName, e);
            }
        }

        /// <summary>
        /// Clears the current foreground before switching, so only one colour is on the canvas at a
        /// time. Choosing the same state again clears that icon and runs it again. If the chosen
        /// colour had no description in the XML, ForegroundIcon becomes null and nothing is shown.
        /// </summary>
        private void SetState(SliderState _state)
        {
            nState = _state;
            if (ForegroundIcon != null)
            {
                ForegroundIcon.clear();
            }
            switch (_state)
            {
                case SliderState.green:
                    ForegroundIcon = fiGreen;
                    break;
                case SliderState.yellow:
                    ForegroundIcon = fiYellow;
                    break;
                case SliderState.red:
                    ForegroundIcon = fiRed;
                    break;
            }
            if (ForegroundIcon != null)
            {
                ForegroundIcon.run(this);
            }
        }

        /// <summary>
        /// Clamps the value to 0–100 for the foreground's left offset: -20 becomes 0 and 130
        /// becomes 100. The text shows the value as passed, so 130 reads "130" followed by the
        /// unit.
        /// </summary>
        public void SetPosition(int val)
        {
            nPosition = val;
            if (val < 0)
            {
                nPosition = 0;
            }
            if (val > 100)
            {
                nPosition = 100;
            }
            // The offset is applied only when both a foreground and a background exist.
            if (ForegroundIcon != null & BackgroundIcon != null)
            {
                ForegroundIcon._percentFromLeft = nPosition;
            }

            if (TextValue != null)
            {
                TextValue._text = val.ToString() + " " + Unit;
            }
        }


    }
}
