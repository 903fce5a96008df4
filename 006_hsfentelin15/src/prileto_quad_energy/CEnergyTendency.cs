/*
 * Builds a tile that compares current consumption with the previous year, using three
 * traffic-light signs and a slider. CEnergyTendencyData reads the tile's layout from an XML
 * element: text, icon and slider descriptions, plus the icon ids for the lit and gray signs.
 * CEnergyTendency, a Canvas, turns those descriptions into controls in run, fills them from a
 * CEnergyTendencyInfo in RefreshDisplay, and releases them in clear. Caption, Icon, Width and
 * Height must be set before run. RefreshDisplay and the Set colour methods use the controls that
 * run creates, so run must be called first. Left clicks on the canvas are forwarded to the
 * delegate passed to run.
 */
using dalnetix;
using dalnetix.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace prileto_quad_energy
{
    /// <summary>
    /// Input for RefreshDisplay: current and previous-year consumption, their unit, and the
    /// percentage margins around 100% that decide the sign colour. Both margins default to 5.
    /// </summary>
    internal class CEnergyTendencyInfo
    {
        internal double myConsumption = 0;
        internal double myPrevYear = 0;
        internal string myUnit = "";
        internal int myLowerThreshold = 5;
        internal int myUpperThreshold = 5;
    }
    internal class CEnergyTendencyData
    {
        internal CEnergyTendencyData(XmlReader _xml)
        {
            loadXMLData(_xml);
        }

        internal CTextData myHeaderCaptionData;
        internal CIconVectorData myHeaderIconData;
        internal CIconVectorData mySignTopIconData;
        internal CIconVectorData mySignMiddleIconData;
        internal CIconVectorData mySignBottomIconData;
        internal CIconVectorData mySignGrayIconData;
        internal string myTopIcon;
        internal string myMiddleIcon;
        internal string myBottomIcon;
        internal string myGrayIcon;

        internal CTextData myText1Data;
        internal CTextData myText2Data;
        internal CTextData myText3Data;
        internal CTextData myText4Data;

        internal CSliderData mySliderData;

        /// <summary>
        /// Expects the reader to be positioned on the parent element. It reads forward until that
        /// element's end tag, passes each known child element to the matching data constructor, and
        /// skips unknown ones. An empty parent element leaves every field null.
        /// </summary>
        private void loadXMLData(XmlReader _xml)
        {
            if (!_xml.IsEmptyElement)
            {
                string myParentName = _xml.Name;
                while (_xml.Read())
                {
                    // Stops at the parent's own end tag, so any following siblings are left for
                    // the caller's reader.
                    if (_xml.NodeType == XmlNodeType.EndElement && _xml.Name == myParentName) break;
                    if (_xml.NodeType == XmlNodeType.Element)
                    {
                        switch (_xml.Name)
                        {
                            case "txt_header":
                                myHeaderCaptionData = new CTextData(_xml);
                                break;
                            case "ico_header":
                                myHeaderIconData = new CIconVectorData(_xml);
                                break;
                            // The id is read while the reader still sits on this element, before
                            // the reader is passed to CIconVectorData.
                            case "ico_sign_top":
                                myTopIcon = _xml.GetAttribute("id");
                                mySignTopIconData = new CIconVectorData(_xml);
                                break;
                            case "ico_sign_middle":
                                myMiddleIcon = _xml.GetAttribute("id");
                                mySignMiddleIconData = new CIconVectorData(_xml);
                                break;
                            case "ico_sign_bottom":
                                myBottomIcon = _xml.GetAttribute("id");
                                mySignBottomIconData = new CIconVectorData(_xml);
                                break;
                            // The gray id is used for every sign that is not lit, in SetRed,
                            // SetYellow, SetGreen and RefreshDisplay.
                            case "ico_sign_gray":
                                myGrayIcon = _xml.GetAttribute("id");
                                mySignGrayIconData = new CIconVectorData(_xml);
                                break;

                            case "txt_text1":
                                myText1Data = new CTextData(_xml);
                                break;
                            case "txt_text2":
                                myText2Data = new CTextData(_xml);
                                break;
                            case "txt_text3":
                                myText3Data = new CTextData(_xml);
                                break;
                            case "txt_text4":
                                myText4Data = new CTextData(_xml);
                                break;
                            case "slider":
                                mySliderData = new CSliderData(_xml);
                                break;
                        }
                    }
                }
            }
        }
    }

    internal class CEnergyTendency : Canvas
    {
        
        /// <summary>
        /// Set once by the constructor. In run, each control is built only if its description was
        /// present in the XML.
        /// </summary>
        private CEnergyTendencyData myData = null;

        private CText HeaderCaption = null;
        private CIconVector HeaderIcon = null;

        private CIconVector SignTopIcon = null;
        private CIconVector SignMiddleIcon = null;
        private CIconVector SignBottomIcon = null;

        private CIconVector myIconBg = null;

        private CSlider Slider = null;

        private CText Text1 = null;
        private CText Text2 = null;
        private CText Text3 = null;
        private CText Text4 = null;

        public delegate void DelegateOnClick();
        /// <summary>
        /// Called on a left mouse button press over the canvas. If it is null, clicks do nothing.
        /// </summary>
        private DelegateOnClick myOnClick;


        /// <summary>
        /// Caption and Icon are copied into the header controls only during run, so changing them
        /// afterwards does not change the display.
        /// </summary>
        public string Caption;
        public string Icon = "";

        public CEnergyTendency(CEnergyTendencyData _data)
        {
            this.loadData(_data);
        }
        private void loadData(CEnergyTendencyData _data)
        {
            myData = _data;
        }
        /// <summary>
        /// Creates each control from its description only when that description exists, then
        /// attaches it to this canvas. Any exception is logged, which can leave the tile partly
        /// built.
        /// </summary>
        public void run(DelegateOnClick _onClick)
        {
            try
            {
                
                myOnClick = _onClick;

                if (myData.myHeaderCaptionData != null)
                {
                    HeaderCaption = new CText(myData.myHeaderCaptionData);
                    HeaderCaption._text = Caption;
                    HeaderCaption.run(this);
                }
                if (myData.myHeaderIconData != null)
                {
                    HeaderIcon = new CIconVector(myData.myHeaderIconData);
                    HeaderIcon.run(this);
                    HeaderIcon._icon = Icon;
                }

                if (myData.mySignTopIconData != null)
                {
                    SignTopIcon = new CIconVector(myData.mySignTopIconData);
                    SignTopIcon.run(this);
                }
                if (myData.mySignMiddleIconData != null)
                {
                    SignMiddleIcon = new CIconVector(myData.mySignMiddleIconData);
                    SignMiddleIcon.run(this);
                }
                if (myData.mySignBottomIconData != null)
                {
                    SignBottomIcon = new CIconVector(myData.mySignBottomIconData);
                    SignBottomIcon.run(this);
                }

                if (myData.mySliderData != null)
                {
                    Slider = new CSlider(myData.mySliderData);
                    this.Children.Add(Slider);
                    Slider.run();
                }

                if (myData.myText1Data != null)
                {
                    Text1 = new CText(myData.myText1Data);
                    Text1.run(this);
                    // Text1 and Text3 get fixed translated labels. Text2 and Text4 are filled
                    // later by RefreshDisplay.
                    Text1._text = CTranslate.translate("#last_year");
                }
                if (myData.myText2Data != null)
                {
                    Text2 = new CText(myData.myText2Data);
                    Text2.run(this);
                }
                if (myData.myText3Data != null)
                {
                    Text3 = new CText(myData.myText3Data);
                    Text3.run(this);
                    Text3._text = CTranslate.translate("#used_up_to_now");
                }
                if (myData.myText4Data != null)
                {
                    Text4 = new CText(myData.myText4Data);
                    Text4.run(this);
                }

                // An icon with an empty id that covers the whole canvas. It is sized from the
                // current Width and Height, which is why they must be set before run.
                myIconBg = new CIconVector("", 0, 0, (int)this.Width, (int)this.Height);
                myIconBg.run(this);

                this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(btn_MouseLeftButtonDown);
            }
            catch (Exception e)
            {
                CLog.logError(this.GetType().FullName, e);
            }
        }

        /// <summary>
        /// Releases every control built by run and sets its field back to null, so a later run can
        /// rebuild them. Only the slider is removed from Children here, because it is the only
        /// control this class adds directly.
        /// </summary>
        public void clear()
        {
            try
            {
                // A new delegate built from the same method and target compares equal to the one
                // added in run, so this removes that handler.
                this.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(btn_MouseLeftButtonDown);

                if (myIconBg != null)
                {
                    myIconBg.clear();
                    myIconBg = null;
                }

                if (HeaderCaption != null)
                {
                    HeaderCaption.clear();
                    HeaderCaption = null;
                }
                if (HeaderIcon != null)
                {
                    HeaderIcon.clear();
                    HeaderIcon = null;
                }

                if (SignTopIcon != null)
                {
                    SignTopIcon.clear();
                    SignTopIcon = null;
                }
                if (SignMiddleIcon != null)
                {
                    SignMiddleIcon.clear();
                    SignMiddleIcon = null;
                }
                if (SignBottomIcon != null)
                {
                    SignBottomIcon.clear();
                    SignBottomIcon = null;
                }

                if (Slider != null)
                {
                    Slider.clear();
                    this.Children.Remove(Slider);
                    Slider = null;
                }

                if (Text1 != null)
                {
                    Text1.clear();
                    Text1 = null;
                }
                if (Text2 != null)
                {
                    Text2.clear();
                    Text2 = null;
                }
                if (Text3 != null)
                {
                    Text3.clear();
                    Text3 = null;
                }
                if (Text4 != null)
                {
                    Text4.clear();
                    Text4 = null;
                }
            }
            catch (Exception e)
            {
                CLog.logError(this.GetType().FullName, e);
            }
        }

        /// <summary>
        /// Lights the top sign, grays the other two, and switches the slider to red. SetYellow and
        /// SetGreen do the same for the middle and bottom signs. All three throw if any sign icon
        /// or the slider was not built.
        /// </summary>
        public void SetRed()
        {
            SignTopIcon._icon = myData.myTopIcon;
            SignMiddleIcon._icon = myData.myGrayIcon;
            SignBottomIcon._icon = myData.myGrayIcon;
            Slider.State = SliderState.red;
        }
        public void SetYellow()
        {
            SignTopIcon._icon = myData.myGrayIcon;
            SignMiddleIcon._icon = myData.myMiddleIcon;
            SignBottomIcon._icon = myData.myGrayIcon;
            Slider.State = SliderState.yellow;
        }
        public void SetGreen()
        {
            SignTopIcon._icon = myData.myGrayIcon;
            SignMiddleIcon._icon = myData.myGrayIcon;
            SignBottomIcon._icon = myData.myBottomIcon;
            Slider.State = SliderState.green;
        }
        /// <summary>
        /// Unlike the colour methods, this checks for a missing slider. CSlider limits the value to
        /// 0–100.
        /// </summary>
        public void SetValue(int val)
        {
            if (Slider != null)
            {
                Slider.Position = val;
            }
        }
        /// <summary>
        /// Exceptions thrown by the callback are logged instead of escaping the event handler.
        /// </summary>
        private void btn_MouseLeftButtonDown(object sender, System.Windows.Input.MouseEventArgs args)
        {
            try
            {
                if (myOnClick != null)
                {
                    myOnClick();
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(this.GetType().FullName, e);
            }
        }

        /// <summary>
        /// Computes consumption as a percentage of the previous year and picks a colour. Below 100
        /// minus the lower threshold is green, above 100 plus the upper threshold is red, and
        /// anything in between, including both bounds, is yellow. With both thresholds at 5 and a
        /// previous year of 2000: 1800 gives 90% (green), 2200 gives 110% (red), and 2040 gives
        /// 102% (yellow).
        /// </summary>
        public void RefreshDisplay(CEnergyTendencyInfo _info)
        {
            Text2._text = _info.myPrevYear.ToString("0") + " " + _info.myUnit + " [100%]";
            // A previous year of zero gives 0% instead of a division by zero.
            double prozent = _info.myPrevYear != 0 ? 100.0 / _info.myPrevYear * _info.myConsumption : 0;

            if (_info.myPrevYear == 0)   // nothing to compare with: all signs gray
            {
                SignTopIcon._icon = myData.myGrayIcon;
                SignMiddleIcon._icon = myData.myGrayIcon;
                SignBottomIcon._icon = myData.myGrayIcon;
                // With nothing to compare against, the slider still switches to its green state.
                Slider.State = SliderState.green;
            }
            else if (prozent < 100 - _info.myLowerThreshold)
                {
                    SetGreen();
                }
            else
            {
                if (prozent > 100 + _info.myUpperThreshold)
                {
                    SetRed();
                }
                else
                {
                    SetYellow();
                }
            }
            // The cast truncates, so 102.9% moves the slider to 102, and CSlider then limits that
            // to 100.
            SetValue((int)prozent);

            // The text keeps the unclamped percentage, so 130% is shown even though the slider
            // stops at 100.
            Text4._text = _info.myConsumption.ToString("0") + " " + _info.myUnit + " [" + prozent.ToString("0") + "%]";
        }
    }
}
