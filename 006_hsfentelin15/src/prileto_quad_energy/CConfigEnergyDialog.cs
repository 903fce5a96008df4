using System;
using System.Windows.Controls;
using System.Xml;

using dalnetix;
using dalnetix.Core.Extension;

namespace prileto_quad_energy
{
    /// <summary>
    /// Popup with three pages, switched by keys 3 and 4. Page 0 holds the current rate and the
    /// price/consumption mode, page 1 the next rate and its change dates, page 2 the previous price
    /// or consumption and the thresholds. Values live in the my* fields, and a page's controls
    /// exist only while that page is shown.
    /// </summary>
    public class CConfigEnergyDialog : CAlphaPopupBase
    {
        private CEnergyRateInformation myRateInfo = null;

        // values
        public Boolean          myPriceMode = false;
        
        /// <summary>
        /// DateTime.MinValue marks a date as not set and is shown as an empty field. This holds for
        /// the change dates too.
        /// </summary>
        public DateTime myBillingDate = DateTime.MinValue;

        public double myBaseCharge = 0.0;
        public double myPricePerUnit = 0.0;
        public double myTax = 0.0;

        public DateTime myChangeBasicCharge = DateTime.MinValue;
        public DateTime myChangePricePerUnit = DateTime.MinValue;
        public DateTime myChangeTax = DateTime.MinValue;

        public double myNextBaseCharge = 0.0;
        public double myNextPricePerUnit = 0.0;
        public double myNextTax = 0.0;

        public double myPreviousPrice = 0.0;
        public double myPreviousConsumption = 0.0;

        /// <summary>
        /// These are kept when storeData gets null. CheckPercent accepts 0 to 100.
        /// </summary>
        public int myLowerThreshold = 5;  // default values
        public int myUpperThreshold = 5;  // default values


        /// <summary>
        /// A null callback is skipped; OK still stores and commits without one.
        /// </summary>
        public delegate void dlgOnAction();
        CConfigEnergyDialog.dlgOnAction myOnOk = null;
        CConfigEnergyDialog.dlgOnAction myOnAbort = null;


        public CConfigEnergyDialog() {}

        /// <summary>
        /// Copies the rate info into the my* fields; with null they keep their defaults. The page
        /// headers read myRateInfo.Caption, so the pages expect a rate info set here before show.
        /// </summary>
        internal void storeData(CEnergyRateInformation _RateInfo)
        {
            myRateInfo = _RateInfo;
            if (myRateInfo != null)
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
        /// Expects a non-null myRateInfo. onOk calls this only after all pages have been stored
        /// into the my* fields.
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


        internal CConfigEnergyDialog.dlgOnAction _onOk
        {
            set { myOnOk = value; }
        }

        internal CConfigEnergyDialog.dlgOnAction _onAbort
        {
            set { myOnAbort = value; }
        }



        // XML for Popup itself
        private static CAlphaPopupHeaderData headerRateInfoData = null;
        /// <summary>
        /// Each static *Data field is shared by every instance and filled by loadXmlData. The
        /// instance control beside it is created from it per page, and stays null while its page is
        /// hidden or its data is missing.
        /// </summary>
        private CAlphaPopupHeader headerRateInfo = null; 

        private static CAlphaPopupFieldData fldBillingDateData = null;
        internal CAlphaPopupField fldBillingDate = null; 

        private static CAlphaPopupFieldData fldBasePriceData = null;    // standard base charge
        internal CAlphaPopupField fldBasePrice = null;        

        private static CAlphaPopupFieldData fldPricePerUnitData = null; // standard ppu
        internal CAlphaPopupField fldPricePerUnit = null;

        private static CAlphaPopupFieldData fldTaxData = null;    // tax
        internal CAlphaPopupField fldTax = null;

        private static CPopupClickAreaData clickModeData = null;
        private CPopupClickArea clickMode = null;

        private static CAlphaPopupHeaderData headerNextInfoData = null;
        private CAlphaPopupHeader headerNextInfo = null; 

        private static CAlphaPopupFieldData fldNextBaseData = null;  // next base charge
        internal CAlphaPopupField fldNextBase = null;        

        private static CAlphaPopupFieldData fldNextBaseDateData = null;  // change date of base charge
        internal CAlphaPopupField fldNextBaseDate = null;  

        private static CAlphaPopupFieldData fldNextPPUData = null; // next ppu
        internal CAlphaPopupField fldNextPPU = null;

        private static CAlphaPopupFieldData fldNextPPUDateData = null; // change date of ppu
        internal CAlphaPopupField fldNextPPUDate = null;

        private static CAlphaPopupFieldData fldNextTaxData = null;    // next tax
        internal CAlphaPopupField fldNextTax = null;

        private static CAlphaPopupFieldData fldNextTaxDateData = null;    // change date of tax
        internal CAlphaPopupField fldNextTaxDate = null;

        private static CAlphaPopupHeaderData headerPreviousInfoData = null;
        private CAlphaPopupHeader headerPreviousInfo = null;       

        private static CAlphaPopupFieldData fldPreviousConsumptionData = null; // previous consumption --> consumption mode
		internal CAlphaPopupField fldPreviousConsumption=null;        

        private static CAlphaPopupFieldData fldPreviousPriceData = null; // previous price -->price mode
        internal CAlphaPopupField fldPreviousPrice = null;      

        private static CAlphaPopupFieldData fldLowerThresholdData = null; // lower threshold
        internal CAlphaPopupField fldLowerThreshold = null;     
                
        private static CAlphaPopupFieldData fldUpperThresholdData = null; // upper threshold
        internal CAlphaPopupField fldUpperThreshold = null; 

        private static CPopupClickAreaData clickOkData = null;
        private CPopupClickArea clickOk = null;

        private static CPopupClickAreaData clickEscData = null;
        private CPopupClickArea clickEsc = null;


        private static CPopupClickAreaData clickNextData = null;
        private CPopupClickArea clickNext = null;

        private static CPopupClickAreaData clickPrevData = null;
        private CPopupClickArea clickPrev = null;


        /// <summary>
        /// Number of the page shown. It is set by the run_* methods and read by onPrev, onNext and
        /// CheckInputData.
        /// </summary>
        private int myLastMask = 0;


        // load all XML Data from setup file
        public static void loadXmlData(XmlReader _xml)
        {
            // Reads the children up to the end tag of the element the reader stands on; a
            // self-closing element leaves all data as it was. Unknown names are skipped, and a
            // repeated name replaces the earlier data. On an exception the data read so far stays.
            try
            {
                if (_xml.IsEmptyElement == false)
                {
                    String EndTag = _xml.Name;
                    while (_xml.Read())
                    {
                        if ((_xml.NodeType == XmlNodeType.EndElement)
                        && (_xml.Name == EndTag))
                        {
                            break;
                        }

                        if (_xml.NodeType == XmlNodeType.Element)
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
                                case "click_up": clickPrevData = new CPopupClickAreaData(_xml); break;
                                case "click_down": clickNextData = new CPopupClickAreaData(_xml); break;
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                CLog.logError(typeof(CConfigEnergyDialog).FullName, E);
            }
        }





        // create the UI for the Alpha Popup depending on the loadet XML Data
        public void run()
        {
            try
            {
                // Only the OK, Esc, up and down areas are made here. The page controls are built
                // by show and by the paging methods.
                base.run(CQuadEnvironment._item.mainCanvas);
                myLastMask = 0;

                if (clickOkData != null)
                {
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
            catch (Exception E)
            {
                CLog.logError(GetType().FullName, E);
            }
        }

        /// <summary>
        /// Refreshes the shown texts: header titles, the dates of set fields, and amounts passed
        /// through ReplaceDecimalSeparator with the separator of the current thread culture. Only
        /// the controls of the page shown exist; the rest are null and skipped.
        /// </summary>
        internal void Localize()
        {
            String _decimalSeperator = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

            if (headerRateInfo != null)
            {
                headerRateInfo._title = CTranslate.translate("#rateinfo_header") + CTranslate.translate(myRateInfo.Caption);
            }

            // An unset billing date leaves the field text as it is, while unset change dates below
            // are emptied.
            if (fldBillingDate != null && myBillingDate != DateTime.MinValue)
            {
                fldBillingDate._value = myBillingDate.ToString("d", CQuadEnergyGraphics.CultureInfo);
            }
            if (fldBasePrice != null)
            {
                fldBasePrice._value = fldBasePrice._value.ReplaceDecimalSeparator(_decimalSeperator);
            }
            if (fldPricePerUnit != null)
            {
                fldPricePerUnit._value = fldPricePerUnit._value.ReplaceDecimalSeparator(_decimalSeperator);
            }
            if (fldTax != null)
            {
                fldTax._value = fldTax._value.ReplaceDecimalSeparator(_decimalSeperator);
            }

            if (headerNextInfo != null)
            {
                headerNextInfo._title = CTranslate.translate("#nextinfo_header") + CTranslate.translate(myRateInfo.Caption);
            }

            if (fldNextBaseDate != null)
            {
                if (myChangeBasicCharge != DateTime.MinValue)
                    fldNextBaseDate._value = myChangeBasicCharge.ToString("d", CQuadEnergyGraphics.CultureInfo);
                else
                    fldNextBaseDate._value = "";
            }
            if (fldNextBase != null)
            {
                fldNextBase._value = fldNextBase._value.ReplaceDecimalSeparator(_decimalSeperator);
            }

            if (fldNextPPUDate != null)
            {
                if (myChangePricePerUnit != DateTime.MinValue)
                    fldNextPPUDate._value = myChangePricePerUnit.ToString("d", CQuadEnergyGraphics.CultureInfo);
                else
                    fldNextPPUDate._value = "";
            }
            if (fldNextPPU != null)
            {
                fldNextPPU._value = fldNextPPU._value.ReplaceDecimalSeparator(_decimalSeperator);
            }

            if (fldNextTaxDate != null)
            {
                if (myChangeTax != DateTime.MinValue)
                    fldNextTaxDate._value = myChangeTax.ToString("d", CQuadEnergyGraphics.CultureInfo);
                else
                    fldNextTaxDate._value = "";
            }
            if (fldNextTax != null)
            {
                fldNextTax._value = fldNextTax._value.ReplaceDecimalSeparator(_decimalSeperator);
            }


            if (headerPreviousInfo != null)
            {
                headerPreviousInfo._title = CTranslate.translate("#previousinfo_header") + CTranslate.translate(myRateInfo.Caption);
            }
            if (fldPreviousPrice != null)
            {
                fldPreviousPrice._value = fldPreviousPrice._value.ReplaceDecimalSeparator(_decimalSeperator);
            }
            if (fldPreviousConsumption != null)
            {
                fldPreviousConsumption._value = fldPreviousConsumption._value.ReplaceDecimalSeparator(_decimalSeperator);
            }

        }

        // show the UI of the Alpha Input Popup
        public void show()
        {
            try
            {
                base.show();
                // Clearing without store drops leftover controls and keeps the my* values. The
                // popup always opens on page 0.
                clear_RateInfo(false);
                clear_NextInfo(false);
                clear_PreviousInfo(false);
                run_RateInfo();

                // On page 0 clickPrev gets _secState true and clickNext false. The paging methods
                // set this pair for every page.
                clickNext._secState = false;
                clickPrev._secState = true;
            }
            catch(Exception e)
            {
                CLog.logInfo(e.ToString());
                CLog.logError(GetType().FullName, e);
                
            }
        }

        // clear the UI of the Alpha Input Popup
        public void clear()
        {
            try
            {
                // Pages are cleared without store, so edits not yet stored by paging or OK are
                // dropped.
                clear_RateInfo(false);
                clear_NextInfo(false);
                clear_PreviousInfo(false);

                if (clickOk != null)
                {
                    clickOk.clear();
                    clickOk = null;
                }

                if (clickEsc != null)
                {
                    clickEsc.clear();
                    clickEsc = null;
                }

                if (clickPrev != null)
                {
                    clickPrev.clear();
                    clickPrev = null;
                }

                if (clickNext != null)
                {
                    clickNext.clear();
                    clickNext = null;
                }

                base.clear();
            }
            catch(Exception E)
            {
                CLog.logError(GetType().FullName, E);
            }
        }


        private void run_RateInfo()
        {
			myLastMask = 0;

            CLog.logInfo("CONFIG: run_RateInfo");

            if (headerRateInfoData != null)
            {
                headerRateInfo = new CAlphaPopupHeader(headerRateInfoData);
                headerRateInfo.run(this);
                headerRateInfo._title = CTranslate.translate("#rateinfo_header") + CTranslate.translate(myRateInfo.Caption);
            }


            if (fldBillingDateData != null)
            {
                fldBillingDate = myInputList.createInputField(fldBillingDateData);
                if (myBillingDate != DateTime.MinValue)
                {
                    fldBillingDate._value = myBillingDate.ToString("d", CQuadEnergyGraphics.CultureInfo);
                }
                else
                {
                    fldBillingDate._value = "";
                }
            }

            if (fldBasePriceData != null)
            {
                fldBasePrice = myInputList.createInputField(fldBasePriceData);
                // With these formats, 12.5 shows as 12.50, a price per unit of 0.2834 as 0.283 and
                // a tax of 19 as 19.0. They use the separator of CQuadEnergyGraphics.CultureInfo,
                // the same culture that parses them back in the clear methods.
                fldBasePrice._value = myBaseCharge.ToString("0.00", CQuadEnergyGraphics.CultureInfo);
            }

            if (fldPricePerUnitData != null)
            {
                fldPricePerUnit = myInputList.createInputField(fldPricePerUnitData);
                fldPricePerUnit._value = myPricePerUnit.ToString("0.000", CQuadEnergyGraphics.CultureInfo);
            }

            if (fldTaxData != null)
            {
                fldTax = myInputList.createInputField(fldTaxData);
                fldTax._value = myTax.ToString("0.0", CQuadEnergyGraphics.CultureInfo);
            }

            if (clickModeData != null)
            {
                clickMode = new CPopupClickArea(this, clickModeData);
                clickMode.run(this);
                // clickMode exists only while page 0 is shown.
                clickMode._text = myPriceMode ? "#price_mode" : "#consumption_mode";
            }

            // initial focus:
            CTastatur._item._focus = fldBillingDate;
        }


        /// <summary>
        /// With store true, the field texts are parsed back into the my* fields before the controls
        /// are removed. With false, the edits are dropped. A parse error is caught and logged here.
        /// </summary>
        private void clear_RateInfo(bool store)
        {
            try
            {
                if (headerRateInfo != null)
                {
                    headerRateInfo.clear();
                    headerRateInfo = null;
                }

                if (fldBillingDate != null)
                {
                    // Unlike the change dates, an emptied billing date keeps the previous value.
                    if (store && fldBillingDate._value != "")
                    {
                        myBillingDate = DateTime.Parse(fldBillingDate._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    fldBillingDate.clear();
                    fldBillingDate = null;
                }

                if (fldBasePrice != null)
                {
                    if (store)
                    {
                        myBaseCharge = Double.Parse(fldBasePrice._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    fldBasePrice.clear();
                    fldBasePrice = null;
                }

                if (fldPricePerUnit != null)
                {
                    if (store)
                    {
                        myPricePerUnit = Double.Parse(fldPricePerUnit._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    fldPricePerUnit.clear();
                    fldPricePerUnit = null;
                }

                if (fldTax != null)
                {
                    if (store)
                    {
                        myTax = Double.Parse(fldTax._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    fldTax.clear();
                    fldTax = null;
                }

                if (clickMode != null)
                {
                    clickMode.clear();
                    clickMode = null;
                }
            }
            catch(Exception E)
            {
                CLog.logError(GetType().FullName, E);
            }
        }

        private void run_NextInfo()
        {
			myLastMask = 1;

            if (headerNextInfoData != null)
            {
                headerNextInfo = new CAlphaPopupHeader(headerNextInfoData);
                headerNextInfo.run(this);
                headerNextInfo._title = CTranslate.translate("#nextinfo_header") + CTranslate.translate(myRateInfo.Caption);
            }


            if (fldNextBaseDateData != null)
            {
                fldNextBaseDate = myInputList.createInputField(fldNextBaseDateData);
                if (myChangeBasicCharge != DateTime.MinValue)
                {
                    fldNextBaseDate._value = myChangeBasicCharge.ToString("d", CQuadEnergyGraphics.CultureInfo);
                }
                else
                {
                    fldNextBaseDate._value = "";
                }
            }

            if (fldNextBaseData != null)
            {
                fldNextBase = myInputList.createInputField(fldNextBaseData);
                // Same formats as on page 0: two decimals for the charge, three for the price per
                // unit, one for the tax.
                fldNextBase._value = myNextBaseCharge.ToString("0.00", CQuadEnergyGraphics.CultureInfo);
            }

            if (fldNextPPUDateData != null)
            {
                fldNextPPUDate = myInputList.createInputField(fldNextPPUDateData);
                if (myChangePricePerUnit != DateTime.MinValue)
                {
                    fldNextPPUDate._value = myChangePricePerUnit.ToString("d", CQuadEnergyGraphics.CultureInfo);
                }
                else
                {
                    fldNextPPUDate._value = "";
                }
            }

            if (fldNextPPUData != null)
            {
                fldNextPPU = myInputList.createInputField(fldNextPPUData);
                fldNextPPU._value = myNextPricePerUnit.ToString("0.000", CQuadEnergyGraphics.CultureInfo);
            }

            if (fldNextTaxDateData != null)
            {
                fldNextTaxDate = myInputList.createInputField(fldNextTaxDateData);
                if (myChangeTax != DateTime.MinValue)
                {
                    fldNextTaxDate._value = myChangeTax.ToString("d", CQuadEnergyGraphics.CultureInfo);
                }
                else
                {
                    fldNextTaxDate._value = "";
                }
            }

            if (fldNextTaxData != null)
            {
                fldNextTax = myInputList.createInputField(fldNextTaxData);
                fldNextTax._value = myNextTax.ToString("0.0", CQuadEnergyGraphics.CultureInfo);
            }

            // initial focus:
            CTastatur._item._focus = fldNextBaseDate;
        }


        /// <summary>
        /// Same store rule as clear_RateInfo. The amounts are always parsed, while an empty date
        /// resets to DateTime.MinValue.
        /// </summary>
        private void clear_NextInfo(bool store)
        {
            try
            {
                if (headerNextInfo != null)
                {
                    headerNextInfo.clear();
                    headerNextInfo = null;
                }               

                if (fldNextBase != null)
                {
                    if (store)
                    {
                        myNextBaseCharge = Double.Parse(fldNextBase._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    fldNextBase.clear();
                    fldNextBase = null;
                }

                if (fldNextPPU != null)
                {
                    if (store)
                    {
                        myNextPricePerUnit = Double.Parse(fldNextPPU._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    fldNextPPU.clear();
                    fldNextPPU = null;
                }
                if (fldNextTax != null)
                {
                    if (store)
                    {
                        myNextTax = Double.Parse(fldNextTax._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    fldNextTax.clear();
                    fldNextTax = null;
                }
                if (fldNextBaseDate != null)
                {
                    if (store && fldNextBaseDate._value!="")
                    {
                        myChangeBasicCharge = DateTime.Parse(fldNextBaseDate._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    else if (store)   // an emptied field clears the date; a clear without store (after Esc on page 2) keeps it
                        myChangeBasicCharge = DateTime.MinValue;

                    fldNextBaseDate.clear();
                    fldNextBaseDate = null;
                }

                // Same empty-date rule as for the base charge date.
                if (fldNextPPUDate != null)
                {
                    if (store && fldNextPPUDate._value!="")
                    {
                        myChangePricePerUnit = DateTime.Parse(fldNextPPUDate._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    else if (store)
                        myChangePricePerUnit = DateTime.MinValue;
                    fldNextPPUDate.clear();
                    fldNextPPUDate = null;
                }

                if (fldNextTaxDate != null)
                {
                    if (store && fldNextTaxDate._value!="")
                    {
                        myChangeTax = DateTime.Parse(fldNextTaxDate._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    else if (store)
                        myChangeTax = DateTime.MinValue;

                    fldNextTaxDate.clear();
                    fldNextTaxDate = null;
                }
            }
            catch(Exception E)
            {
                CLog.logError(GetType().FullName, E);
            }
        }

        private void run_PreviousInfo()
        {
			myLastMask = 2;
            if (headerPreviousInfoData != null)
            {
                headerPreviousInfo = new CAlphaPopupHeader(headerPreviousInfoData);
                headerPreviousInfo.run(this);
                headerPreviousInfo._title = CTranslate.translate("#previousinfo_header") + CTranslate.translate(myRateInfo.Caption);
            }

            // Only the field of the current mode is built, so clear_PreviousInfo stores only that
            // value. The other one keeps what it had.
            if (myPriceMode)
            {
                headerPreviousInfo._hint = CTranslate.translate("#info_payment");
                if (fldPreviousPriceData != null)
                {
                    fldPreviousPrice = myInputList.createInputField(fldPreviousPriceData);
                    fldPreviousPrice._value = myPreviousPrice.ToString("0.00", CQuadEnergyGraphics.CultureInfo);
                }

                CTastatur._item._focus = fldPreviousPrice;
            }
            else
            {
                headerPreviousInfo._hint = CTranslate.translate("#info_consumption");
                if (fldPreviousConsumptionData != null)
                {
                    fldPreviousConsumption = myInputList.createInputField(fldPreviousConsumptionData);
                    // Formatted with the current thread culture; "0" drops the decimals, so 1234.6
                    // shows as 1235.
                    fldPreviousConsumption._value = myPreviousConsumption.ToString("0");
                }

                CTastatur._item._focus = fldPreviousConsumption;
            }

            // The thresholds are shown in both modes.
            if (fldLowerThresholdData != null)
            {
                fldLowerThreshold = myInputList.createInputField(fldLowerThresholdData);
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
            try
            {
                if (headerPreviousInfo != null)
                {
                    headerPreviousInfo.clear();
                    headerPreviousInfo = null;
                }

                if (fldPreviousConsumption != null)
                {
                    if (store)
                    {
                        myPreviousConsumption = Double.Parse(fldPreviousConsumption._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    fldPreviousConsumption.clear();
                    fldPreviousConsumption = null;
                }

                if (fldPreviousPrice != null)
                {
                    if (store)
                    {
                        myPreviousPrice = Double.Parse(fldPreviousPrice._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    fldPreviousPrice.clear();
                    fldPreviousPrice = null;
                }

                if (fldLowerThreshold != null)
                {
                    if (store)
                    {
                        myLowerThreshold = Int32.Parse(fldLowerThreshold._value, CQuadEnergyGraphics.CultureInfo);
                    }
                    fldLowerThreshold.clear();
                    fldLowerThreshold = null;
                }
                if (fldUpperThreshold != null)
                {
                    if (store)
                    {
                        myUpperThreshold = Int32.Parse(fldUpperThreshold._value);
                    }
                    fldUpperThreshold.clear();
                    fldUpperThreshold = null;
                }
            }
            catch(Exception E)
            {
                CLog.logError(GetType().FullName, E);
            }
        }

        /// <summary>
        /// Only the page shown is checked. Pages left by paging were stored then and their controls
        /// are null, so they are skipped below. Pages never visited keep the values from storeData.
        /// </summary>
        private void onOk()
        {
            if (CheckInputData())
            {
                clear_RateInfo(true);
                clear_NextInfo(true);
                clear_PreviousInfo(true);

                // Values reach the rate info only when storeData got one; the callback runs either
                // way.
                if (myRateInfo != null)
                {
                    commitData();
                }
                
                if (myOnOk != null)
                    myOnOk();
            }
        }

        /// <summary>
        /// The my* fields may already hold values stored while paging, but myRateInfo is left
        /// unchanged.
        /// </summary>
        private void onAbort()
        {
            if (myOnAbort != null)
                myOnAbort();
        }

        /// <summary>
        /// A page is left only when its input passes the check. There is no case for page 0, so key
        /// 3 does nothing there.
        /// </summary>
        private void onPrev()
        {
            if (CheckInputData())
            {
                switch (myLastMask)
                {
                    case 1:
                        // Storing before rebuilding keeps the entered values when the user returns
                        // to this page.
                        clear_NextInfo(true);
                        run_RateInfo();
                        clickNext._secState = false;
                        clickPrev._secState = true;
                        break;

                    case 2:
                        clear_PreviousInfo(true);
                        run_NextInfo();
                        clickNext._secState = false;
                        clickPrev._secState = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Page 2 has no case, so key 4 does nothing there. Going to page 2 sets only clickNext;
        /// clickPrev keeps the false set on the way to page 1.
        /// </summary>
        private void onNext()
        {
            if (CheckInputData())
            {
                switch (myLastMask)
                {
                    case 0:
                        clear_RateInfo(true);
                        run_NextInfo();
                        clickNext._secState = false;
                        clickPrev._secState = false;

                        break;

                    case 1:
                        clear_NextInfo(true);
                        run_PreviousInfo();
                        clickNext._secState = true;
                        break;
                }
            }
        }

        void onConfirm()
        {
            CAlphaPopupError._item.hide();
        }

        /// <summary>
        /// A null field counts as valid, and with _nullable so does an empty text. A bad date shows
        /// an error popup with the text and returns false.
        /// </summary>
        Boolean CheckDate(CAlphaPopupField fld, Boolean _nullable)
        {
            if (fld != null)
            {
                if (_nullable && fld._value == "") return true;
                try
                {
                    // Same culture as the parse in the clear methods, so a text accepted here
                    // parses there as well.
                    DateTime.Parse(fld._value, CQuadEnergyGraphics.CultureInfo);
                    return true;
                }
                catch
                {
                    CAlphaPopupError._item.show(CTranslate.translate("#date_check"), CTranslate.translate("#input_not_valid") + "\n" + fld._value, onConfirm);
                    return false;
                }
            }
            else
                return true;
        }

        Boolean CheckDouble(CAlphaPopupField fld, Boolean _nullable)
        {
            if (fld != null)
            {
                if (_nullable && fld._value == "") return true;
                try
                {
                    Double.Parse(fld._value, CQuadEnergyGraphics.CultureInfo);
                    return true;
                }
                catch
                {
                    CAlphaPopupError._item.show(CTranslate.translate("#double_check"), CTranslate.translate("#input_not_valid") + "\n" + fld._value, onConfirm);
                    return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// Accepts a whole number from 0 to 100 inclusive: "50" passes, while "101" and "5.5" fail,
        /// each with its own message.
        /// </summary>
        Boolean CheckPercent(CAlphaPopupField fld, Boolean _nullable)
        {
            Int32 iValue = 0;
            if (fld != null)
            {
                if (_nullable && fld._value == "") return true;
                try
                {
                    iValue = Int32.Parse(fld._value);
                }
                catch
                {
                    CAlphaPopupError._item.show(CTranslate.translate("#percent_check"), CTranslate.translate("#input_not_valid") + "\n" + fld._value, onConfirm);
                    return false;
                }

                if (iValue < 0 || iValue > 100)
                {
                    CAlphaPopupError._item.show(CTranslate.translate("#percent_check"), CTranslate.translate("#percent_not_valid") + "\n" + fld._value, onConfirm);
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Checks stop at the first bad field, so one error popup is shown at a time. An unknown
        /// page number returns false.
        /// </summary>
        Boolean CheckInputData()
        {
            Boolean bResult = false;

            switch (myLastMask)
            {
                case 0:
                    bResult = CheckDate(fldBillingDate, false);
                    if (bResult) bResult = CheckDouble(fldBasePrice, false);
                    if (bResult) bResult = CheckDouble(fldPricePerUnit, false);
                    if (bResult) bResult = CheckDouble(fldTax, false);
                    break;
                case 1:
                    // The change dates may be left empty; the amounts may not.
                    bResult = CheckDate(fldNextBaseDate, true);
                    if (bResult) bResult = CheckDouble(fldNextBase, false);
                    if (bResult) bResult = CheckDate(fldNextPPUDate, true);
                    if (bResult) bResult = CheckDouble(fldNextPPU, false);
                    if (bResult) bResult = CheckDate(fldNextTaxDate, true);
                    if (bResult) bResult = CheckDouble(fldNextTax, false);
                    break;

                case 2:
                    if (myPriceMode)
                    {
                        bResult = CheckDouble(fldPreviousPrice, false);
                    }
                    else
                    {
                        bResult = CheckDouble(fldPreviousConsumption, false);
                    }

                    if (bResult) bResult = CheckPercent(fldLowerThreshold, false);
                    if (bResult) bResult = CheckPercent(fldUpperThreshold, false);
                    break;
            }

            return bResult;
        }


        /// <summary>
        /// The mode is read when page 2 is built and when it is checked, so a toggle changes which
        /// previous value is asked for and stored. commitData writes it back as PriceMode.
        /// </summary>
        private void onClickMode()
        {
            myPriceMode = !myPriceMode;
            clickMode._text = myPriceMode ? "#price_mode" : "#consumption_mode";
        }


        /// <summary>
        /// Keys 1 to 4 (OK, abort, previous, next) act only for the primary source. Key 5 toggles
        /// the mode for any source.
        /// </summary>
        public override void onKeyUp(int _key, Boolean _isPrimary)
        {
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
