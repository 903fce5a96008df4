/*
 * Holds the tariff model and the dialog that edits it. CRateInfo carries one energy type's
 * current, next and archived charges, and CEnergieCharge is one archived period.
 * CConfigEnergyDialog keeps its layout in static fields filled by loadXmlData and builds controls
 * in run(). It receives a clone of the rate info through storeData, fills the captions in show(),
 * and on OK rounds and rolls the clone's values before calling _onOk. storeData must come before
 * show, because show reads the stored settings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using dalnetix;

namespace prileto_quad_energy
{
    public class CEnergieCharge
    {
        /// <summary>
        /// 1,000,000,000 ticks of 100 ns is 100 seconds after DateTime.MinValue, so this default
        /// lies on the first day of year 1.
        /// </summary>
        public DateTime ValidTo = new DateTime(1000000000);
        public float PricePerUnit;
        public float BaseCharge;
        public float Tax;
    }


    public class CRateInfo
    {
        public string ID;
        public string Caption;
        public string Unit;
        /// <summary>
        /// SwitchMode shows the second price-mode view for true and the first for false.
        /// </summary>
        public bool PriceMode = false;
        public DateTime BillingDate = new DateTime(1000000000);
        public float BaseCharge = 0f;
        public float PricePerUnit = 0f;
        public float Tax = 0f;
        public float NextBasicCharge = 0f;
        public float NextPricePerUnit = 0f;
        public float NextTax = 0f;
        public DateTime ChangeBasicCharge = new DateTime(1000000000);
        public DateTime ChangePricePerUnit = new DateTime(1000000000);
        public DateTime ChangeTax = new DateTime(1000000000);
        public float PreviousConsumption = 1000000f;
        public float PreviousPrice = 0f;
        /// <summary>
        /// Archived charge periods, appended by the dialog's OK handler and restored from history
        /// elements.
        /// </summary>
        public List<CEnergieCharge> ChargeList = new List<CEnergieCharge>();
        public float LowerThreshold = 50f;
        public float UpperThreshold = 50f;

        /// <summary>
        /// Copies every scalar field. DateTimes are rebuilt from their Ticks, which yields Kind
        /// Unspecified. ChargeList is not copied, so the clone starts with an empty history of its
        /// own.
        /// </summary>
        public CRateInfo Clone()
        {
            CRateInfo _rateInfo = new CRateInfo();
            _rateInfo.ID = ID;
            _rateInfo.Caption = Caption;
            _rateInfo.Unit = Unit;
            _rateInfo.PriceMode = PriceMode;
            _rateInfo.BillingDate = new DateTime(BillingDate.Ticks);
            _rateInfo.BaseCharge = BaseCharge;
            _rateInfo.PricePerUnit = PricePerUnit;
            _rateInfo.Tax = Tax;
            _rateInfo.NextBasicCharge = NextBasicCharge;
            _rateInfo.NextPricePerUnit = NextPricePerUnit;
            _rateInfo.NextTax = NextTax;
            _rateInfo.ChangeBasicCharge = new DateTime(ChangeBasicCharge.Ticks);
            _rateInfo.ChangePricePerUnit = new DateTime(ChangePricePerUnit.Ticks);
            _rateInfo.ChangeTax = new DateTime(ChangeTax.Ticks);
            _rateInfo.PreviousConsumption = PreviousConsumption;
            _rateInfo.PreviousPrice = PreviousPrice;
            _rateInfo.LowerThreshold = LowerThreshold;
            _rateInfo.UpperThreshold = UpperThreshold;
            return (_rateInfo);
        }
    }

    public class CConfigEnergyDialog
    {
        /// <summary>
        /// Layout templates are static: loadXmlData fills them, and every dialog instance builds
        /// its controls from them.
        /// </summary>
        static CPopupContainerData myPopupData = null;
        /// <summary>
        /// Last id read from a code element; it decides which caption slot the following texts
        /// element fills.
        /// </summary>
        static int myAkt = 0;
        /// <summary>
        /// Grows on each loadXmlData call and is never cleared; its order becomes the index order
        /// of txt.
        /// </summary>
        static List<CTextData> myTxt = new List<CTextData>();
        static CDropDownData myDDSensor = null;
        static CDropDownData myDDBillingDateDay = null;
        static CDropDownData myDDBillingDateMonth = null;
        static CIconVectorData myIcoPriceMode_1 = null;
        static CTextData myTxtPriceMode_1 = null;
        static CButtonData myBtnPriceMode = null;
        static CButtonData myBtnLink = null;
        static CIconVectorData myIcoPriceMode_2 = null;
        static CTextData myTxtPriceMode_2 = null;
        static CTextData myTxtPriceMode_2Unit = null;
        /// <summary>
        /// Threshold buttons in design order; each button's list index becomes its tag.
        /// </summary>
        static List<CButtonData> myBtnPriceThreshold = new List<CButtonData>();
        static List<CTextData> myTxtPriceThreshold = new List<CTextData>();
        static CNumericData myNrBaseCharge = null;
        static CNumericData myNrPricePerUnit = null;
        static CNumericData myNrTax = null;


        CPopupContainer popup;
        List<CText> txt = new List<CText>();
        CDropDown dd_Sensor;
        CDropDown dd_BillingDateDay;
        CDropDown dd_BillingDateMonth;
        CIconVector ico_PriceMode_1;
        CText txt_PriceMode_1;
        CButton btn_PriceMode;
        CButton btn_Link;
        CIconVector ico_PriceMode_2;
        CText txt_PriceMode_2;
        CText txt_PriceMode_2Unit; 
        List<CButton> btnPriceThreshold = new List<CButton>();
        List<CText> txtPriceThreshold = new List<CText>();
        CNumeric nrBaseCharge;
        CNumeric nrPricePerUnit;
        CNumeric nrTax;

        /// <summary>
        /// Clone of the module's rate info set by storeData; edits change only this copy.
        /// </summary>
        CRateInfo mySettings;

        public delegate void dlgOnAction();
        public dlgOnAction _onOk;
        public dlgOnAction _onAbort;

        public CConfigEnergyDialog()
        {
        }

        /// <summary>
        /// Does nothing without popup template data. Otherwise it creates a control for each
        /// template present and leaves controls for missing templates null.
        /// </summary>
        public void run()
        {
            try
            {
                if (myPopupData != null)
                {
                    popup = new CPopupContainer(myPopupData, onPopupOK, onPopupAbort);
                    // Cleared so that a repeated run does not append a second set of captions;
                    // indices then equal those in myTxt.
                    txt.Clear();
                    foreach (CTextData item in myTxt)
                    {
                        CText disp = new CText(item);
                        txt.Add(disp);
                    }

                    if (myDDSensor != null)
                    {
                        dd_Sensor = new CDropDown(myDDSensor);
                    }

                    if (myDDBillingDateDay != null)
                    {
                        dd_BillingDateDay = new CDropDown(myDDBillingDateDay);
                        // Day choices use max 32 and month choices max 12; addCaptions turns these
                        // into value ranges.
                        addCaptions(myDDBillingDateDay, dd_BillingDateDay, 32);
                    }

                    if (myDDBillingDateMonth != null)
                    {
                        dd_BillingDateMonth = new CDropDown(myDDBillingDateMonth);
                        addCaptions(myDDBillingDateMonth, dd_BillingDateMonth, 12);
                    }

                    if (myIcoPriceMode_1 != null)
                    {
                        ico_PriceMode_1 = new CIconVector(myIcoPriceMode_1);
                    }

                    if (myTxtPriceMode_1 != null)
                    {
                        txt_PriceMode_1 = new CText(myTxtPriceMode_1);
                    }

                    if (myBtnPriceMode != null)
                    {
                        btn_PriceMode = new CButton(myBtnPriceMode);
                    }

                    if (myBtnLink != null)
                    {
                        btn_Link = new CButton(myBtnLink);
                    }

                    if (myIcoPriceMode_2 != null)
                    {
                        ico_PriceMode_2 = new CIconVector(myIcoPriceMode_2);
                    }

                    if (myTxtPriceMode_2 != null)
                    {
                        txt_PriceMode_2 = new CText(myTxtPriceMode_2);
                    }

                    if (myTxtPriceMode_2Unit != null)
                    {
                        txt_PriceMode_2Unit = new CText(myTxtPriceMode_2Unit);
                    }


                    btnPriceThreshold.Clear();
                    int pos = 0;
                    foreach (CButtonData item in myBtnPriceThreshold)
                    {
                        CButton disp = new CButton(item);
                        // Tags run 0, 1, ... in design order.
                        disp.tag = pos++;
                        btnPriceThreshold.Add(disp);
                    }

                    txtPriceThreshold.Clear();
                    foreach (CTextData item in myTxtPriceThreshold)
                    {
                        CText disp = new CText(item);
                        txtPriceThreshold.Add(disp);
                    }

                    if (myNrBaseCharge != null)
                    {
                        nrBaseCharge = new CNumeric(myNrBaseCharge);
                    }

                    if (myNrPricePerUnit != null)
                    {
                        nrPricePerUnit = new CNumeric(myNrPricePerUnit);
                    }

                    if (myNrTax != null)
                    {
                        nrTax = new CNumeric(myNrTax);
                    }
                }
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// Takes unit and ID from the selected-sensor server item and broadcasts the sensor
        /// caption. It then rounds all money values and writes them into captions, numeric fields
        /// and drop-downs before showing the popup.
        /// </summary>
        public void show()
        {
            if (popup != null)
            {
                CMessage item = new CMessage();
                item._message = "MM_QE_SELECTED_SENSOR";

                //Find Unit
                CItemServerValue server = CMessageHandler.findItem(item._message);
                // If the server item is missing, unit and ID keep the values from the stored
                // settings.
                if (server != null)
                {
                    mySettings.Unit = CTranslate.translate(server._config.unit);
                    // ID is the first character of the item's header.
                    mySettings.ID = server._config.header.Substring(0,1);
                }


                // The drop-down's current selection becomes both the broadcast value and the
                // settings caption.
                item._value = dd_Sensor.item[dd_Sensor._selected].caption;
                mySettings.Caption = item._value;
                CSchreiber._item.broadcastHidden(CProjectEnvironment.myLocalSetup.mainId, CConst.QUADENERGY, item);

                //Update all caption text
                mySettings.PreviousPrice = (float)Math.Round(mySettings.PreviousPrice, 2);
                mySettings.BaseCharge = (float)Math.Round(mySettings.BaseCharge, 2);
                mySettings.PricePerUnit = (float)Math.Round(mySettings.PricePerUnit, 4);
                mySettings.Tax = (float)Math.Round(mySettings.Tax, 2);
                mySettings.NextBasicCharge = (float)Math.Round(mySettings.NextBasicCharge, 2);
                mySettings.NextPricePerUnit = (float)Math.Round(mySettings.NextPricePerUnit, 4);
                mySettings.NextTax = (float)Math.Round(mySettings.NextTax, 2);
                mySettings.LowerThreshold = (float)Math.Round(mySettings.LowerThreshold, 2);
                mySettings.UpperThreshold = (float)Math.Round(mySettings.UpperThreshold, 2);
                // txt is indexed by the TAG_CAPTION constants, while its order comes from the
                // texts elements in the design, so those elements must appear in the order the
                // constants expect.
                txt[CConst.TAG_CAPTION_BUTTON]._text = mySettings.Caption;
                txt[CConst.TAG_CAPTION_BILLING_DATE_DAY]._text = mySettings.BillingDate.ToString("dd");
                txt[CConst.TAG_CAPTION_BILLING_DATE_MONTH]._text = mySettings.BillingDate.ToString("MM");

                txt[CConst.TAG_CAPTION_BASE_CHARGE]._text = mySettings.BaseCharge.ToString("F2");
                txt[CConst.TAG_CAPTION_PPU]._text = mySettings.PricePerUnit.ToString("F4");
                txt[CConst.TAG_CAPTION_TAX]._text = mySettings.Tax.ToString("F2");
                // The drop-downs are assigned three times in this method; the later assignments
                // win, so they end on the day and month of ChangeBasicCharge.
                dd_BillingDateDay.Item = mySettings.BillingDate.Day;
                dd_BillingDateMonth.Item = mySettings.BillingDate.Month;
                txt[CConst.TAG_CAPTION_PREVIOUS_CONSUMPTION]._text = mySettings.PreviousConsumption.ToString("F2");
                txt[CConst.TAG_CAPTION_PREVIOUS_PRICE]._text = mySettings.PreviousPrice.ToString("F2");
                txt[CConst.TAG_CAPTION_BASE_CHARGE_NEW]._text = mySettings.NextBasicCharge.ToString("F2");
                dd_BillingDateDay.Item = mySettings.ChangeBasicCharge.Day;
                dd_BillingDateMonth.Item = mySettings.ChangeBasicCharge.Month;
                txt[CConst.TAG_CAPTION_PPU_NEW]._text = mySettings.NextPricePerUnit.ToString("F4");
                txt[CConst.TAG_CAPTION_TAX_NEW]._text = mySettings.NextTax.ToString("F2");
                // Euro per unit, for example "€/m³" for water.
                txt_PriceMode_2Unit._text = "€/" + mySettings.Unit;
                txtPriceThreshold[0]._text = mySettings.LowerThreshold.ToString("F2");
                txtPriceThreshold[1]._text = mySettings.UpperThreshold.ToString("F2");
                txt_PriceMode_1._text = mySettings.Unit;

                // The numeric inputs start from the next charges, which become current on OK.
                nrBaseCharge._unit = "€";
                nrBaseCharge._value = (double)mySettings.NextBasicCharge;
                dd_BillingDateDay.Item = mySettings.ChangeBasicCharge.Day;
                dd_BillingDateMonth.Item = mySettings.ChangeBasicCharge.Month;
                nrPricePerUnit._unit = "€/" + mySettings.Unit;
                nrPricePerUnit._value = (double)mySettings.NextPricePerUnit;
                nrTax._unit = "€";
                nrTax._value = (double)mySettings.NextTax;

                // The click handler is chosen once here, from the mode at the time show runs.
                if (mySettings.PriceMode)
                {
                    btn_PriceMode._onClick = onPriceModeLast;
                }
                else
                {
                    btn_PriceMode._onClick = onPriceModeFlat;
                }

                btn_Link._onClick = onLink; 

                foreach (CButton but in btnPriceThreshold)
                {
                    but._onClick = onPriceThresholdUp;
                    but._onMouseDown = onPriceThresholdDown;
                    but._onMouseUp = onPriceThresholdUp;
                }

                // Shows the icon and text that match the stored price mode.
                SwitchMode(mySettings.PriceMode);

                popup.show();
            }
        }

        public void hide()
        {
            if (popup != null)
            {
                popup.hide();
            }
        }

        public void clear()
        {
            if (popup != null)
            {
                popup.clear();
                popup = null;
            }
        }

        /// <summary>
        /// Stores a copy, so a cancelled dialog leaves the caller's rate info untouched.
        /// </summary>
        public void storeData(CRateInfo _mySettings)
        {
            mySettings = _mySettings.Clone();
        }

        /// <summary>
        /// Consumes the children of the current element up to its end tag and returns there, so the
        /// caller's loop continues after it. Most templates are replaced when an element repeats,
        /// while myTxt and the threshold list grow.
        /// </summary>
        public static void loadXmlData(XmlReader reader)
        {
            string n = reader.Name;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == n)
                {
                    return;
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case CConst.BACKGROUND:
                            myPopupData = new CPopupContainerData(reader);
                            break;
                        case CConst.CODE:
                            // int.Parse throws if the id attribute is missing or not a number.
                            myAkt = int.Parse(reader.GetAttribute(CConst.ID));
                            break;
                        case CConst.TEXTS:
                            // The slot comes from myAkt. The first three slots use fixed
                            // translation keys and ignore the text attribute; the others take it,
                            // each with fixed layout numbers. A myAkt that matches no case adds
                            // nothing, which shifts the indices of later captions.
                            string txt = reader.GetAttribute(CConst.TEXT);
                            switch (myAkt)
                            {
                                case CConst.TAG_TEXTS_SELECT_SENSOR:
                                    myTxt.Add(new CTextData("#select_sensor", 25, 150, 200, 25, 0, false));
                                    break;
                                case CConst.TAG_TEXTS_BILLING_DATE:
                                    myTxt.Add(new CTextData("#billing_date", 555, 150, 201, 25, 0, false));
                                    break;
                                case CConst.TAG_TEXTS_PLUS:
                                    myTxt.Add(new CTextData("#plus", 25, 195, 150, 25, 0, false));
                                    break;
                                case CConst.TAG_CAPTION_BILLING_DATE_DAY:
                                    myTxt.Add(new CTextData(txt, 490, 150, 61, 25));
                                    break;
                                case CConst.TAG_CAPTION_BILLING_DATE_MONTH:
                                    myTxt.Add(new CTextData(txt, 553, 150, 61, 25));
                                    break;
                                case CConst.TAG_CAPTION_BUTTON:
                                    myTxt.Add(new CTextData(txt, 184, 150, 300, 25));
                                    break;
                                case CConst.TAG_CAPTION_BASE_CHARGE:
                                    myTxt.Add(new CTextData(txt, 665, 195, 100, 25));
                                    break;
                                case CConst.TAG_CAPTION_BASE_CHARGE_NEW:
                                    myTxt.Add(new CTextData(txt, 665, 195, 100, 25));
                                    break;
                                case CConst.TAG_CAPTION_PPU:
                                    myTxt.Add(new CTextData(txt, 665, 240, 100, 25));
                                    break;
                                case CConst.TAG_CAPTION_PPU_NEW:
                                    myTxt.Add(new CTextData(txt, 665, 240, 100, 25));
                                    break;
                                case CConst.TAG_CAPTION_TAX:
                                    myTxt.Add(new CTextData(txt, 665, 330, 100, 25));
                                    break;
                                case CConst.TAG_CAPTION_TAX_NEW:
                                    myTxt.Add(new CTextData(txt, 665, 330, 100, 25));
                                    break;
                                case CConst.TAG_CAPTION_PREVIOUS_CONSUMPTION:
                                    myTxt.Add(new CTextData(txt, 665, 375, 100, 25));
                                    break;
                                case CConst.TAG_CAPTION_PREVIOUS_PRICE:
                                    myTxt.Add(new CTextData(txt, 665, 420, 100, 25));
                                    break;
                            }
                            break;
                        case CConst.DROPDOWN:
                            string tagStr = reader.GetAttribute(CConst.TAG);
                            if (tagStr != null)
                            {
                                switch (tagStr)
                                {
                                    case CConst.VALUE_BILLING_DATE_DAY:
                                        myDDBillingDateDay = new CDropDownData(reader);
                                        break;
                                    case CConst.VALUE_BILLING_DATE_MONTH:
                                        myDDBillingDateMonth = new CDropDownData(reader);
                                        break;
                                    case CConst.VALUE_SELECT_SENSOR:
                                        myDDSensor = new CDropDownData(reader);
                                        //Set Channel
                                        CArrayItemData channels = CMessageHandler.getArray(CConst.MM_QE_CHANNELS);
                                        foreach (CValueItemData item in channels.MsgList)
                                        {
                                            myDDSensor.items.Add(item);
                                        }
                                        break;
                                }
                            }
                            break;
                        case CConst.ICONVECTOR:
                            string idStr = reader.GetAttribute(CConst.ID);
                            if (idStr != null)
                            {
                                switch (idStr)
                                {
                                    case CConst.VALUE_PRICEMODE_1:
                                        myIcoPriceMode_1 = new CIconVectorData(reader);
                                        break;

                                    case CConst.VALUE_PRICEMODE_2:
                                        myIcoPriceMode_2 = new CIconVectorData(reader);
                                        break;
                                }
                            }
                            break;
                        case CConst.TEXT:
                            string tagStrTxt = reader.GetAttribute(CConst.TAG);
                            if (tagStrTxt != null)
                            {
                                switch (tagStrTxt)
                                {
                                    case CConst.VALUE_PRICEMODE_1:
                                        myTxtPriceMode_1 = new CTextData(reader);
                                        break;
                                    case CConst.VALUE_PRICEMODE_2:
                                        myTxtPriceMode_2 = new CTextData(reader);
                                        break;
                                    case CConst.VALUE_PRICEMODE_2_UNIT:
                                        myTxtPriceMode_2Unit = new CTextData(reader);
                                        break;
                                }
                            }
                            break;
                        case CConst.BUTTON:
                            string tagStrBtn = reader.GetAttribute(CConst.TAG);
                            if (tagStrBtn != null)
                            {
                                switch (tagStrBtn)
                                {
                                    case CConst.VALUE_LINK:
                                        myBtnLink = new CButtonData(reader);
                                        break;
                                    case CConst.VALUE_PRICEMODE:
                                        myBtnPriceMode = new CButtonData(reader);
                                        break;
                                    case CConst.VALUE_PRICETHRESHOLD:
                                        myBtnPriceThreshold.Add(new CButtonData(reader));
                                        break;
                                }
                            }
                            break;
                        case CConst.NUMERIC:
                            string tagStrNrc = reader.GetAttribute(CConst.TAG);
                            if (tagStrNrc != null)
                            {
                                switch (tagStrNrc)
                                {
                                    case CConst.VALUE_BASE_CHARGE:
                                        myNrBaseCharge = new CNumericData(reader);
                                        break;
                                    case CConst.VALUE_PPU:
                                        myNrPricePerUnit = new CNumericData(reader);
                                        break;
                                    case CConst.VALUE_TAX:
                                        myNrTax = new CNumericData(reader);
                                        break;
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// True shows the second price-mode icon and text and hides the first; false does the
        /// opposite. All four controls must come from the design.
        /// </summary>
        private void SwitchMode(bool _mode)
        {
            if (_mode)
            {
                ico_PriceMode_1.hide();
                txt_PriceMode_1.hide();
                ico_PriceMode_2.show();
                txt_PriceMode_2.show();
            }
            else
            {
                ico_PriceMode_1.show();
                txt_PriceMode_1.show();
                ico_PriceMode_2.hide();
                txt_PriceMode_2.hide();
            }
        }

        /// <summary>
        /// Adds one item per value from min up to max - 1, with cntr as the item's position. min is
        /// 1 when the template's exceptPos equals VALUE_EXCEPTPOS_FIRSTPOS and 0 otherwise. With
        /// max 32 and the first position excluded, the values are 1 to 31 at positions 0 to 30.
        /// </summary>
        private void addCaptions(CDropDownData dropDownData, CDropDown dropDown, int max)
        {
            int min = 1;
            if (dropDownData.exceptPos != CConst.VALUE_EXCEPTPOS_FIRSTPOS)
            {
                min = 0;
            }

            int cntr = 0;
            while (min < max)
            {
                dropDown.addItem(min,dropDownData.width, dropDownData.height, cntr);
                cntr++;
                min += 1;
            }

            dropDown.addItems();
        }

        private void onPopupAbort()
        {
            // The owner's abort handler runs before the popup is hidden.
            if (_onAbort != null)
            {
                _onAbort();
            }
            hide();
        }

        private void onPopupOK()
        { 
            // Price mode comes from the sensor drop-down's selected position compared with
            // VALUE_MODUS_LAST.
            mySettings.PriceMode = dd_Sensor._selected == CConst.VALUE_MODUS_LAST;
            // Year 2000 only carries day and month; as a leap year it also accepts day 29 of month
            // 2. Day and month come from the selected items of the two drop-downs.
            mySettings.BillingDate = new DateTime(2000, dd_BillingDateMonth.item[dd_BillingDateMonth._selected]._value, dd_BillingDateDay.item[dd_BillingDateDay._selected]._value);
            mySettings.BaseCharge = (float)Math.Round(mySettings.BaseCharge, 2);
            mySettings.PricePerUnit = (float)Math.Round(mySettings.PricePerUnit, 4);
            mySettings.Tax = (float)Math.Round(mySettings.Tax, 2);
            mySettings.NextBasicCharge = (float)Math.Round(mySettings.NextBasicCharge, 2);
            mySettings.NextPricePerUnit = (float)Math.Round(mySettings.NextPricePerUnit, 4);
            mySettings.NextTax = (float)Math.Round(mySettings.NextTax, 2);
            // All three change dates get the same selected day and month as the billing date.
            mySettings.ChangeBasicCharge = new DateTime(2000, dd_BillingDateMonth.item[dd_BillingDateMonth._selected]._value, dd_BillingDateDay.item[dd_BillingDateDay._selected]._value);
            mySettings.ChangePricePerUnit = new DateTime(2000, dd_BillingDateMonth.item[dd_BillingDateMonth._selected]._value, dd_BillingDateDay.item[dd_BillingDateDay._selected]._value);
            mySettings.ChangeTax = new DateTime(2000, dd_BillingDateMonth.item[dd_BillingDateMonth._selected]._value, dd_BillingDateDay.item[dd_BillingDateDay._selected]._value);
            mySettings.PreviousConsumption = (float)Math.Round(mySettings.PreviousConsumption, 2);
            mySettings.PreviousPrice = (float)Math.Round(mySettings.PreviousPrice, 2);
            mySettings.LowerThreshold = (float)Math.Round(mySettings.LowerThreshold, 2);
            mySettings.UpperThreshold = (float)Math.Round(mySettings.UpperThreshold, 2);
            
            // In price mode, the current charges are archived with ValidTo set to the change date
            // before the next charges replace them.
            if (mySettings.PriceMode)
            {
                CEnergieCharge charge = new CEnergieCharge();
                charge.ValidTo = mySettings.ChangeBasicCharge;
                charge.BaseCharge = mySettings.BaseCharge;
                charge.PricePerUnit = mySettings.PricePerUnit;
                charge.Tax = mySettings.Tax;
                mySettings.ChargeList.Add(charge);
            }
            
            // The next charges become current in either mode, and the Next fields keep their
            // values.
            mySettings.BaseCharge = mySettings.NextBasicCharge;
            mySettings.PricePerUnit = mySettings.NextPricePerUnit;
            mySettings.Tax = mySettings.NextTax;
            
            // The owner's handler runs while the popup is still open; hide follows.
            if (_onOk != null)
            {
                _onOk();
            }
            hide();
        }

        private void onPriceModeFlat(int _tag)
        {
            mySettings.PriceMode = false;
            SwitchMode(mySettings.PriceMode);
        }

        private void onPriceModeLast(int _tag)
        {
            mySettings.PriceMode = true;
            SwitchMode(mySettings.PriceMode);
        }

        private void onLink(int _tag)
        {
            CLog.logInfo("onLink");
        }

        private void onPriceThresholdUp(int _tag)
        {
            CLog.logInfo("onPriceThresholdUp");
        }

        private void onPriceThresholdDown(int _tag)
        {
            CLog.logInfo("onPriceThresholdDown");
        }
    }

}
