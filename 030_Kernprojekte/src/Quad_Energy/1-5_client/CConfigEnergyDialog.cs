/*
 * Edits one energy rate record in a popup that pages through three input masks: current rates
 * (mask 0), upcoming changes with their dates (mask 1), and previous price or consumption with two
 * thresholds (mask 2). The static layout definitions are filled once by loadXmlData, and a null
 * one means that element is simply not built. storeData copies the record into the my* fields, and
 * run then creates the four navigation click areas. show builds mask 0 and relies on run having
 * created those areas and on myRateInfo being set. Each page change validates the visible mask,
 * parses its text back into the my* fields, destroys its widgets and builds the next mask. OK does
 * the same for the current mask, copies everything back with commitData and then calls the OK
 * callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using dalnetix;

namespace prileto_quad_energy
{
    //==============================================================================
    public class CConfigEnergyDialog : CAlphaPopupBase
    {
        /// <summary>
        /// True selects price mode and false selects consumption mode. Key 5 toggles it. It decides
        /// whether mask 2 shows and validates the previous price or the previous consumption.
        /// </summary>
        public bool myPriceMode;
        public DateTime myBillingDate = DateTime.MinValue;               // billing date
        public double myBaseCharge;                                      // basic charge
        public DateTime myChangeBasicCharge = DateTime.MinValue;            // change date of basic charge
        public double myPricePerUnit;                                    // price per unit
        public DateTime myChangePricePerUnit = DateTime.MinValue;           // change date of price per unit
        public double myTax;                                            // tax 
        public DateTime myChangeTax = DateTime.MinValue;                    // change date of tax
        public double myNextBaseCharge;                                  // new basic charge
        public double myNextPricePerUnit;                               // new price per unit
        public double myNextTax;                                        // new tax
        public double myPreviousPrice;                                   // old price (price mode)
        public double myPreviousConsumption;                             // old consumption (consumption mode)
        /// <summary>
        /// The defaults of 5 apply only until storeData copies real values in. Mask 2 accepts whole
        /// numbers from 0 to 100 for both thresholds, as enforced by CheckPercent.
        /// </summary>
        public int myLowerThreshold = 5;                                         // lower threshold for current consumption / production
        public int myUpperThreshold = 5;                                         // upper threshold for current consumption / production
        /// <summary>
        /// The record that storeData reads from and commitData writes back to. Its Caption is
        /// appended to the mask 0 and mask 2 header titles.
        /// </summary>
        CEnergyRateInformation myRateInfo;
        /// <summary>
        /// The index of the mask currently on screen: 0 for rates, 1 for next changes, 2 for
        /// previous values. It selects the validation set in CheckInputData and the transitions in
        /// onPrev and onNext.
        /// </summary>
        int myLastMask;

        /// <summary>
        /// Every *Data field is static, so all instances of the dialog share the layout loaded by
        /// loadXmlData. The matching instance field holds the widget and is null while its mask is
        /// not shown.
        /// </summary>
        private static CAlphaPopupHeaderData headerRateInfoData;           // shared definitions
        CAlphaPopupHeader headerRateInfo;                                  // object
        //---
        private static CAlphaPopupFieldData fldBillingDateData;            // shared definitions 
        internal CAlphaPopupField fldBillingDate;                          // object
        //---
        private static CAlphaPopupFieldData fldBasePriceData;              // shared definitions 
        internal CAlphaPopupField fldBasePrice;                            // object
        //---
        private static CAlphaPopupFieldData fldPricePerUnitData;           // shared definitions
        internal CAlphaPopupField fldPricePerUnit;                         // object
        private static CAlphaPopupFieldData fldTaxData;                    // shared definitions
        internal CAlphaPopupField fldTax;                                  // object
        //---
        private static CPopupClickAreaData clickModeData;                  // shared definitions
        private CPopupClickArea clickMode;

        //---
        private static CAlphaPopupHeaderData headerNextInfoData;           // shared definitions
        CAlphaPopupHeader headerNextInfo;                                  // object
        //---
        private static CAlphaPopupFieldData fldNextBaseData;               // shared definitions
        internal CAlphaPopupField fldNextBase;                             // object
        //---
        private static CAlphaPopupFieldData fldNextBaseDateData;           // shared definitions
        internal CAlphaPopupField fldNextBaseDate;                         // object
        //---
        private static CAlphaPopupFieldData fldNextPPUData;                // shared definitions
        internal CAlphaPopupField fldNextPPU;                              // object
        //---
        private static CAlphaPopupFieldData fldNextPPUDateData;            // shared definitions
        internal CAlphaPopupField fldNextPPUDate;                          // object
        //---
        private static CAlphaPopupFieldData fldNextTaxData;                // shared definitions
        internal CAlphaPopupField fldNextTax;                              // object
        //---
        private static CAlphaPopupFieldData fldNextTaxDateData;            // shared definitions
        internal CAlphaPopupField fldNextTaxDate;                          // object

        //---
        private static CAlphaPopupHeaderData headerPreviousInfoData;       // shared definitions
        CAlphaPopupHeader headerPreviousInfo;                              // object
        //---
        private static CAlphaPopupFieldData fldPreviousConsumptionData;    // shared definitions
        internal CAlphaPopupField fldPreviousConsumption;                  // object
        //---
        private static CAlphaPopupFieldData fldPreviousPriceData;          // shared definitions
        internal CAlphaPopupField fldPreviousPrice;                        // object
        //---
        private static CAlphaPopupFieldData fldLowerThresholdData;         // shared definitions
        internal CAlphaPopupField fldLowerThreshold;                       // object
        //---
        private static CAlphaPopupFieldData fldUpperThresholdData;         // shared definitions
        internal CAlphaPopupField fldUpperThreshold;                       // object

        //---
        private static CPopupClickAreaData clickOkData;                    // shared definitions
        private CPopupClickArea clickOk;                                   // object
        //---
        private static CPopupClickAreaData clickEscData;                   // shared definitions
        private CPopupClickArea clickEsc;                                  // object
        //---
        private static CPopupClickAreaData clickNextData;                  // shared definitions
        private CPopupClickArea clickNext;                                 // object
        //---
        private static CPopupClickAreaData clickPrevData;                  // shared definitions
        private CPopupClickArea clickPrev;

        //----------------------

        public delegate void dlgOnAction();
        /// <summary>
        /// Set through the write-only _onOk and _onAbort properties. Both are optional and are
        /// skipped when null.
        /// </summary>
        private dlgOnAction myOnOk;
        private dlgOnAction myOnAbort;

        //--------------------------
        internal void storeData(CEnergyRateInformation _RateInfo)
        {
            // The reference is kept even when null. In that case the my* fields keep their
            // previous values and onOk later skips commitData.
            myRateInfo = _RateInfo;
            if(myRateInfo != null)
            {
                CLog.logInfo("Energy: store data");
                myPriceMode = myRateInfo.PriceMode;
                myBillingDate = myRateInfo.BillingDate;
                myBaseCharge = myRateInfo.BaseCharge;
                myPricePerUnit = myRateInfo.PricePerUnit;
                myTax = myRateInfo.Tax;
                myChangeBasicCharge = myRateInfo.ChangeBasicCharge;
                myChangePricePerUnit = myRateInfo.ChangePricePerUnit;
                myChangeTax = myRateInfo.ChangeTax;
                myNextBaseCharge = myRateInfo.NextBasicCharge;
                myNextPricePerUnit = myRateInfo.NextPricePerUnit;
                myNextTax = myRateInfo.NextTax;
                myPreviousPrice = myRateInfo.PreviousPrice;
                myPreviousConsumption = myRateInfo.PreviousConsumption;
                myLowerThreshold = myRateInfo.LowerThreshold;
                myUpperThreshold = myRateInfo.UpperThreshold;
            }
        }
        /// <summary>
        /// This is the inverse of storeData, field for field. onOk calls it only after all visible
        /// masks have been parsed back into the my* fields, and only when myRateInfo is not null.
        /// </summary>
        private void commitData()
        {
            CLog.logInfo("Energy-Config: commit data");
            myRateInfo.PriceMode = myPriceMode;
            myRateInfo.BillingDate = myBillingDate;
            CLog.logInfo("commit data billingdate = "+myBillingDate.ToString());
            myRateInfo.BaseCharge = myBaseCharge;
            myRateInfo.PricePerUnit = myPricePerUnit;
            myRateInfo.Tax = myTax;
            myRateInfo.ChangeBasicCharge = myChangeBasicCharge;
            myRateInfo.ChangePricePerUnit = myChangePricePerUnit;
            myRateInfo.ChangeTax = myChangeTax;
            myRateInfo.NextBasicCharge = myNextBaseCharge;
            myRateInfo.NextPricePerUnit = myNextPricePerUnit;
            myRateInfo.NextTax = myNextTax;
            myRateInfo.PreviousPrice = myPreviousPrice;
            myRateInfo.PreviousConsumption = myPreviousConsumption;
            myRateInfo.LowerThreshold = myLowerThreshold;
            myRateInfo.UpperThreshold = myUpperThreshold;
        }
        /// <summary>
        /// Write-only, so callers can register a handler but cannot read it back.
        /// </summary>
        internal dlgOnAction _onOk
        {
            set{ myOnOk = value; }
        }

        internal dlgOnAction _onAbort
        {
            set { myOnAbort = value; }
        }

        //=============================================================================
        public static void loadXmlData(XmlReader _xml)
        {
            // Reads the child elements of the current XML element and builds the matching shared
            // definition for each known name. Unknown names are ignored, and a repeated name
            // replaces the earlier definition. Any exception is logged, and the definitions read
            // before the failure stay in place.
            try
            {
                // A self-closing element has no children and no end tag, so reading on would run
                // past it into its siblings.
                if (!_xml.IsEmptyElement)
                {
                    string myName = _xml.Name;
                    while (_xml.Read())
                    {
                        if (_xml.NodeType == XmlNodeType.EndElement)
                        {
                            // Only the end tag that carries the container's own name ends the
                            // loop. End tags of children are passed over.
                            if (_xml.Name == myName) break;
                        }
                        else if (_xml.NodeType == XmlNodeType.Element)
                        {
                            switch (_xml.Name)
                            {
                                case "rate_info_header": headerRateInfoData = new CAlphaPopupHeaderData(_xml); break;
                                case "billing_date": fldBillingDateData = new CAlphaPopupFieldData(_xml); break;
                                case "base_charge": fldBasePriceData = new CAlphaPopupFieldData(_xml); break;
                                case "price_per_unit": fldPricePerUnitData = new CAlphaPopupFieldData(_xml); break;
                                case "tax": fldTaxData = new CAlphaPopupFieldData(_xml); break;
                                case "click_pricemode": clickModeData = new CPopupClickAreaData(_xml); break;

                                case "next_info_header": headerNextInfoData = new CAlphaPopupHeaderData(_xml); break;
                                case "next_basecharge": fldNextBaseData = new CAlphaPopupFieldData(_xml); break;
                                case "next_ppu": fldNextPPUData = new CAlphaPopupFieldData(_xml); break;
                                case "next_tax": fldNextTaxData = new CAlphaPopupFieldData(_xml); break;
                                case "change_basecharge": fldNextBaseDateData = new CAlphaPopupFieldData(_xml); break;
                                case "change_ppu": fldNextPPUDateData = new CAlphaPopupFieldData(_xml); break;
                                case "change_tax": fldNextTaxDateData = new CAlphaPopupFieldData(_xml); break;

                                case "previous_info_header": headerPreviousInfoData = new CAlphaPopupHeaderData(_xml); break;
                                case "previous_price": fldPreviousPriceData = new CAlphaPopupFieldData(_xml); break;
                                case "previous_consumption": fldPreviousConsumptionData = new CAlphaPopupFieldData(_xml); break;
                                case "lower_threshold": fldLowerThresholdData = new CAlphaPopupFieldData(_xml); break;
                                case "upper_threshold": fldUpperThresholdData = new CAlphaPopupFieldData(_xml); break;

                                case "click_ok": clickOkData = new CPopupClickAreaData(_xml); break;
                                case "click_esc": clickEscData = new CPopupClickAreaData(_xml); break;
                                // The "up" area drives onPrev and the "down" area drives onNext
                                // through clickPrev and clickNext.
                                case "click_up": clickPrevData = new CPopupClickAreaData(_xml); break;
                                case "click_down": clickNextData = new CPopupClickAreaData(_xml); break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
        //=============================================================================
        public void run()
        {
            try
            {
                // Attaches the popup to the main canvas before any child is created, because the
                // children are run against this popup.
                base.run(CQuadEnvironment._item.mainCanvas);

                // run itself builds no mask. show builds mask 0, which also sets this index again.
                myLastMask = 0;
                //---- rate info ----
                if (clickOkData != null)
                {
                    // The four navigation areas live for the whole dialog, unlike the mask
                    // widgets, which are rebuilt on every page change. Each is built only if its
                    // definition was loaded.
                    clickOk = new CPopupClickArea(this, clickOkData);
                    clickOk.run(this);
                }
                if (clickEscData != null)
                {
                    clickEsc = new CPopupClickArea(this, clickEscData);
                    clickEsc.run(this);
                }

                if (clickPrevData != null)
                {
                    clickPrev = new CPopupClickArea(this, clickPrevData);
                    clickPrev.run(this);
                }

                if (clickNextData != null)
                {
                    clickNext = new CPopupClickArea(this, clickNextData);
                    clickNext.run(this);
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        public void show()
        {
            try
            {
                // Clears all three masks without storing first. Leftover text from a previous
                // showing is discarded, and the my* fields from storeData are shown instead.
                base.show();

                clear_RateInfo(false);
                clear_NextInfo(false);
                clear_PreviousInfo(false);
                run_RateInfo();
                // The state flags follow one pattern across masks. On mask 0 next is false and
                // prev is true, on mask 1 both are false, and on mask 2 next is true. True
                // therefore marks the direction in which there is no further mask.
                clickNext._secState = false;
                clickPrev._secState = true;
            }
            catch (Exception ex)
            {
                CLog.logInfo(ex.ToString());
                CLog.logError(ex.ToString());
            }
        }

        public void clear()
        {
            try
            {
                // Tears everything down without storing, so unconfirmed input is lost. The mode
                // click area goes away with the rate mask.
                clear_RateInfo(false);
                clear_NextInfo(false);
                clear_PreviousInfo(false);

                // Each area is cleared and then set to null so that a repeated clear skips it.
                if (clickOk != null) { clickOk.clear(); clickOk = null; }
                if (clickEsc != null) { clickEsc.clear(); clickEsc = null; }

                if (clickPrev != null) { clickPrev.clear(); clickPrev = null; }
                if (clickNext != null) { clickNext.clear(); clickNext = null; }

                base.clear();
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
        //------------------ Rate Info display ---------
        private void run_RateInfo()
        {
            // Builds mask 0 and sets the mask index first, so that CheckInputData and the
            // navigation handlers treat the new widgets as the current page.
            myLastMask = 0;

            CLog.logInfo("CONFIG: run_RateInfo");

            if (headerRateInfoData != null)
            {
                headerRateInfo = new CAlphaPopupHeader(headerRateInfoData);
                headerRateInfo.run(this);
                // The title is the translated header text with the record's caption appended
                // directly, with no separator added.
                headerRateInfo._title = CTranslate.translate("#rateinfo_header") + myRateInfo.Caption;     
            }
            if (fldBillingDateData != null)
            {
                fldBillingDate = myInputList.createInputField(fldBillingDateData);
                // DateTime.MinValue stands for "no date" and is shown as an empty field. Any other
                // date is formatted with the translated format string, and clear_RateInfo reads it
                // back with DateTime.Parse.
                if (myBillingDate != DateTime.MinValue) fldBillingDate._value = myBillingDate.ToString(CTranslate.translate("#dateformatstring"));
                else fldBillingDate._value = "";
            }
            if (fldBasePriceData != null)
            {
                fldBasePrice = myInputList.createInputField(fldBasePriceData);
                // Each value is shown with a fixed number of decimals: 2 for the base charge, 3
                // for the unit price and 1 for tax. A stored unit price of 0.28456 is shown as
                // "0.285" and is parsed back as 0.285 when the mask is left, even if it was never
                // edited.
                fldBasePrice._value = myBaseCharge.ToString("0.00");
            }
            if (fldPricePerUnitData != null)
            {
                fldPricePerUnit = myInputList.createInputField(fldPricePerUnitData);
                fldPricePerUnit._value = myPricePerUnit.ToString("0.000"); ;
            }
            if (fldTaxData != null)
            {
                fldTax = myInputList.createInputField(fldTaxData);
                fldTax._value = myTax.ToString("0.0");
            }
            // The mode area shows the translated name of the current mode. onClickMode flips the
            // mode and rewrites this text.
            if (clickModeData != null)
            {
                clickMode = new CPopupClickArea(this, clickModeData);
                clickMode.run(this);
                if (myPriceMode) clickMode._text = CTranslate.translate("#price_mode");
                else clickMode._text = CTranslate.translate("#consumption_mode");
            }
            // Keyboard input goes to the billing date field. It is null if that field is not
            // configured.
            CTastatur._item._focus = fldBillingDate;
        }
        private void clear_RateInfo(bool store)
        {
            // With store set to true, the text of each existing field is parsed back into its my*
            // field before the widget is destroyed. Only the mask on screen has non-null fields,
            // so calls for the other masks do nothing.
            try
            {
                if (headerRateInfo != null)
                {
                    headerRateInfo.clear();
                    headerRateInfo = null;
                }
                if (fldBillingDate != null)
                {
                    // An empty billing date leaves myBillingDate unchanged. The change dates in
                    // clear_NextInfo reset to MinValue instead.
                    if (store && (fldBillingDate._value != "")) myBillingDate = DateTime.Parse(fldBillingDate._value);
                    fldBillingDate.clear();
                    fldBillingDate = null;
                }
                if (fldBasePrice != null)
                {
                    // Parsing uses the current culture. Callers run CheckInputData first, so this
                    // text has already parsed once.
                    if (store) myBaseCharge = Double.Parse(fldBasePrice._value);
                    fldBasePrice.clear();
                    fldBasePrice = null;
                }
                if (fldPricePerUnit != null)
                {
                    if (store) myPricePerUnit = Double.Parse(fldPricePerUnit._value);
                    fldPricePerUnit.clear();
                    fldPricePerUnit = null;
                }
                if (fldTax != null)
                {
                    if (store) myTax = Double.Parse(fldTax._value);
                    fldTax.clear();
                    fldTax = null;
                }
                if (clickMode != null)
                {
                    // The mode click area belongs to mask 0 and is removed with it. The mode value
                    // itself stays in myPriceMode.
                    clickMode.clear();
                    clickMode = null;
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
        //------------------ Next Info display ---------
        private void run_NextInfo()
        {
            // Mask 1 shows each upcoming value next to the date on which it takes effect.
            myLastMask = 1;
            if (headerNextInfoData != null)
            {
                headerNextInfo = new CAlphaPopupHeader(headerNextInfoData);
                headerNextInfo.run(this);
            }
            if (fldNextBaseDateData != null)
            {
                fldNextBaseDate = myInputList.createInputField(fldNextBaseDateData);
                // Change dates use the default DateTime.ToString, which includes the time of day,
                // unlike the billing date's translated format. An empty field again stands for
                // MinValue.
                if (myChangeBasicCharge != DateTime.MinValue)
                    fldNextBaseDate._value = myChangeBasicCharge.ToString();
                else
                    fldNextBaseDate._value = "";
            }
            if (fldNextBaseData != null)
            {
                fldNextBase = myInputList.createInputField(fldNextBaseData);
                // Uses the same decimal counts as mask 0: 2 for the base charge, 3 for the unit
                // price and 1 for tax.
                fldNextBase._value = myNextBaseCharge.ToString("0.00");
            }
            if (fldNextPPUDateData != null)
            {
                fldNextPPUDate = myInputList.createInputField(fldNextPPUDateData);
                if (myChangePricePerUnit != DateTime.MinValue)
                    fldNextPPUDate._value = myChangePricePerUnit.ToString();
                else
                    fldNextPPUDate._value = "";
            }
            if (fldNextPPUData != null)
            {
                fldNextPPU = myInputList.createInputField(fldNextPPUData);
                fldNextPPU._value = myNextPricePerUnit.ToString("0.000");
            }
            if (fldNextTaxDateData != null)
            {
                fldNextTaxDate = myInputList.createInputField(fldNextTaxDateData);
                if (myChangeTax != DateTime.MinValue)
                    fldNextTaxDate._value = myChangeTax.ToString();
                else
                    fldNextTaxDate._value = "";
            }
            if (fldNextTaxData != null)
            {
                fldNextTax = myInputList.createInputField(fldNextTaxData);
                fldNextTax._value = myNextTax.ToString("0.0");
            }
            // Focus starts on the first change date.
            CTastatur._item._focus = fldNextBaseDate;
        }
        private void clear_NextInfo(bool store)
        {
            // Same pattern as clear_RateInfo. Each field is parsed back when store is set, then
            // cleared and set to null.
            try
            {
                if (headerNextInfo != null)
                {
                    headerNextInfo.clear();
                    headerNextInfo = null;
                }
                if (fldNextBase != null)
                {
                    if (store) myNextBaseCharge = Double.Parse(fldNextBase._value);
                    fldNextBase.clear();
                    fldNextBase = null;
                }
                if (fldNextPPU != null)
                {
                    if (store) myNextPricePerUnit = Double.Parse(fldNextPPU._value);
                    fldNextPPU.clear();
                    fldNextPPU = null;
                }
                if (fldNextTax != null)
                {
                    if (store) myNextTax = Double.Parse(fldNextTax._value);
                    fldNextTax.clear();
                    fldNextTax = null;
                }
                if (fldNextBaseDate != null)
                {
                    // When a date field exists but store is false or its text is empty, the date
                    // becomes MinValue. Clearing mask 1 without storing, as clear() does,
                    // therefore drops the three change dates.
                    if (store && (fldNextBaseDate._value != "")) myChangeBasicCharge = DateTime.Parse(fldNextBaseDate._value);
                    else myChangeBasicCharge = DateTime.MinValue;
                    fldNextBaseDate.clear();
                    fldNextBaseDate = null;
                }
                if (fldNextPPUDate != null)
                {
                    if (store && (fldNextPPUDate._value != "")) myChangePricePerUnit = DateTime.Parse(fldNextPPUDate._value);
                    else myChangePricePerUnit = DateTime.MinValue;
                    fldNextPPUDate.clear();
                    fldNextPPUDate = null;
                }
                if (fldNextTaxDate != null)
                {
                    if (store && (fldNextTaxDate._value != "")) myChangeTax = DateTime.Parse(fldNextTaxDate._value);
                    else myChangeTax = DateTime.MinValue;
                    fldNextTaxDate.clear();
                    fldNextTaxDate = null;
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
        //------------------ Previous Info display ---------
        private void run_PreviousInfo()
        {
            // Mask 2 shows either the price or the consumption field, never both, depending on
            // myPriceMode.
            myLastMask = 2;
            if (headerPreviousInfoData != null)
            {
                headerPreviousInfo = new CAlphaPopupHeader(headerPreviousInfoData);
                headerPreviousInfo.run(this);
                headerPreviousInfo._title = CTranslate.translate("#previousinfo_header") + myRateInfo.Caption;
            }
            // Only the field for the active mode is created. The other stays null, so CheckDouble
            // and clear_PreviousInfo skip it.
            if (myPriceMode)
            {
                if (fldPreviousPriceData != null)
                {
                    fldPreviousPrice = myInputList.createInputField(fldPreviousPriceData);
                    fldPreviousPrice._value = myPreviousPrice.ToString("0.00");
                }
                CTastatur._item._focus = fldPreviousPrice;
            }
            else
            {
                if (fldPreviousConsumptionData != null)
                {
                    fldPreviousConsumption = myInputList.createInputField(fldPreviousConsumptionData);
                    // Consumption is shown without decimals, so 1234.6 appears as "1235" and is
                    // stored back as 1235.
                    fldPreviousConsumption._value = myPreviousConsumption.ToString("0");
                }
                CTastatur._item._focus = fldPreviousConsumption;
            }
            if (fldLowerThresholdData != null)
            {
                fldLowerThreshold = myInputList.createInputField(fldLowerThresholdData);
                // Thresholds are integers and are shown as plain whole numbers.
                fldLowerThreshold._value = myLowerThreshold.ToString("0");
            }
            if (fldUpperThresholdData != null)
            {
                fldUpperThreshold = myInputList.createInputField(fldUpperThresholdData);
                fldUpperThreshold._value = myUpperThreshold.ToString("0");
            }
        }
        private void clear_PreviousInfo(bool store)
        {
            // Same pattern as the other clear methods. The thresholds are read back with
            // Int32.Parse, which matches the integer check in CheckPercent.
            try
            {
                if (headerPreviousInfo != null)
                {
                    headerPreviousInfo.clear();
                    headerPreviousInfo = null;
                }
                if (fldPreviousConsumption != null)
                {
                    if (store) myPreviousConsumption = Double.Parse(fldPreviousConsumption._value);
                    fldPreviousConsumption.clear();
                    fldPreviousConsumption = null;
                }
                if (fldPreviousPrice != null)
                {
                    if (store) myPreviousPrice = Double.Parse(fldPreviousPrice._value);
                    fldPreviousPrice.clear();
                    fldPreviousPrice = null;
                }
                if (fldLowerThreshold != null)
                {
                    if (store) myLowerThreshold = Int32.Parse(fldLowerThreshold._value);
                    fldLowerThreshold.clear();
                    fldLowerThreshold = null;
                }
                if (fldUpperThreshold != null)
                {
                    if (store) myUpperThreshold = Int32.Parse(fldUpperThreshold._value);
                    fldUpperThreshold.clear();
                    fldUpperThreshold = null;
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        //-------------------------------------------------------------------
        private void onOk()
        {
            // Only the mask on screen is validated. The other masks were validated and stored when
            // they were left. All three clear calls run with store set, but only the visible mask
            // has fields to store. The callback runs after the commit, so a handler sees the
            // updated record.
            if (CheckInputData())
            {
                clear_RateInfo(true);
                clear_NextInfo(true);
                clear_PreviousInfo(true);
                if (myRateInfo != null) commitData();

                if (myOnOk != null) myOnOk();
            }
        }
        private void onAbort()
        {
            // Nothing is stored or committed. Closing the popup is left to the callback.
            if (myOnAbort != null) myOnAbort();
        }
        private void onPrev()
        {
            // Invalid input shows an error popup, and the current mask stays on screen. Mask 1
            // goes back to 0 and mask 2 goes back to 1. On mask 0 the switch matches no case, so
            // nothing happens.
            if (CheckInputData())
            {
                switch (myLastMask)
                {
                    case 1: clear_NextInfo(true); run_RateInfo(); clickNext._secState = false; clickPrev._secState = true; break;
                    case 2: clear_PreviousInfo(true); run_NextInfo(); clickNext._secState = false; clickPrev._secState = false; break;
                }
            }
        }
        private void onNext()
        {
            // Forward moves go from 0 to 1 and from 1 to 2. Mask 2 has no next mask and ignores
            // the key. Moving from 1 to 2 leaves clickPrev's state at false, as it was on mask 1.
            if (CheckInputData())
            {
                switch (myLastMask)
                {
                    case 0: clear_RateInfo(true); run_NextInfo(); clickNext._secState = false; clickPrev._secState = false; break;
                    case 1: clear_NextInfo(true); run_PreviousInfo(); clickNext._secState = true; break;
                }
            }
        }

        private void onConfirm()
        {
            // Passed as the confirm action to every error popup raised by the Check methods.
            CAlphaPopupError._item.hide();
        }
        /// <summary>
        /// A missing field passes, because its element is not configured. An empty value passes
        /// only when _nullable is true. Otherwise the text must parse with DateTime.Parse, and on
        /// failure a translated error showing the offending text is raised and false is returned.
        /// </summary>
        private bool CheckDate(CAlphaPopupField fld, bool _nullable)
        {
            if (fld != null)
            {
                if (_nullable && (fld._value == "")) return true;
                try
                {
                    DateTime dt = DateTime.Parse(fld._value);
                }
                catch
                {
                    CAlphaPopupError._item.show(CTranslate.translate("#date_check"), CTranslate.translate("#input_not_valid") + "\n" + fld._value, onConfirm);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Works like CheckDate but with Double.Parse. For example, "12,5" or "12.5" is accepted
        /// depending on the current culture, while "abc" raises the error popup.
        /// </summary>
        private bool CheckDouble(CAlphaPopupField fld, bool _nullable)
        {
            if (fld != null)
            {
                if (_nullable && (fld._value == "")) return true;
                try
                {
                    Double num = Double.Parse(fld._value);
                }
                catch
                {
                    CAlphaPopupError._item.show(CTranslate.translate("#double_check"), CTranslate.translate("#input_not_valid") + "\n" + fld._value, onConfirm);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Requires a whole number from 0 to 100 inclusive. "50" passes, "101" fails the range
        /// check with its own message, and "5.5" fails parsing.
        /// </summary>
        private bool CheckPercent(CAlphaPopupField fld, bool _nullable)
        {
            int i = 0;
            if (fld != null)
            {
                if (_nullable && (fld._value == "")) return true;
                try
                {
                    i = Int32.Parse(fld._value);
                }
                catch
                {
                    CAlphaPopupError._item.show(CTranslate.translate("#percent_check"), CTranslate.translate("#input_not_valid") + "\n" + fld._value, onConfirm);
                    return false;
                }
                if ((i < 0) || (i > 100))
                {
                    CAlphaPopupError._item.show(CTranslate.translate("#percent_check"), CTranslate.translate("#percent_not_valid") + "\n" + fld._value, onConfirm);
                    return false;
                }
            }
            return true;
        }

        private bool CheckInputData()
        {
            // Each mask chains its checks with if (ret), so only the first invalid field raises an
            // error popup. A mask index outside 0 to 2 yields false and blocks navigation and OK.
            bool ret = false;
            switch (myLastMask)
            {
                case 0:
                    // On mask 0 the billing date is required, because an empty string does not
                    // parse.
                    ret = CheckDate(fldBillingDate, false);
                    if (ret) ret = CheckDouble(fldBasePrice, false);
                    if (ret) ret = CheckDouble(fldPricePerUnit, false);
                    if (ret) ret = CheckDouble(fldTax, false);
                    return ret;
                case 1:
                    // On mask 1 the change dates may stay empty, which means no change, but every
                    // value next to them must be a valid number.
                    ret = CheckDate(fldNextBaseDate, true);
                    if (ret) ret = CheckDouble(fldNextBase, false);
                    if (ret) ret = CheckDate(fldNextPPUDate, true);
                    if (ret) ret = CheckDouble(fldNextPPU, false);
                    if (ret) ret = CheckDate(fldNextTaxDate, true);
                    if (ret) ret = CheckDouble(fldNextTax, false);
                    return ret;
                case 2:
                    // Only the field for the active mode is checked. It matches the single field
                    // built by run_PreviousInfo.
                    if (myPriceMode) ret = CheckDouble(fldPreviousPrice, false);
                    else ret = CheckDouble(fldPreviousConsumption, false);
                    if (ret) ret = CheckPercent(fldLowerThreshold, false);
                    if (ret) ret = CheckPercent(fldUpperThreshold, false);
                    return ret;
            }
            return ret;
            
        }

        private void onClickMode()
        {
            // Only the flag and the label change. Mask 2, which depends on the mode, is built
            // later from the new value.
            myPriceMode = !myPriceMode;
            if (myPriceMode) clickMode._text = CTranslate.translate("#price_mode");
            else clickMode._text = CTranslate.translate("#consumption_mode");
        }

        //---------------------------------------------------------------------------
        public override void onKeyDown(int _key, bool _isPrimary)
        {
            // Keys 1 to 4 act only when _isPrimary is true: 1 is OK, 2 is abort, 3 is previous and
            // 4 is next. Key 5 toggles the mode whether or not _isPrimary is set.
            if (_isPrimary)
            {
                if (_key == 1) onOk();
                else if (_key == 2) onAbort();
                if (_key == 3) onPrev();
                else if (_key == 4) onNext();
            }
            if (_key == 5) onClickMode();
        }
    }
}
