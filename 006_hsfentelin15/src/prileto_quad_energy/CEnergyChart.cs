/*
 * Turns archived meter readings into cumulative year curves and draws them on a WPF canvas,
 * together with a regression forecast and a straight reference line to the previous total.
 * CEnergyGraphItem reads tariff settings from XML and asks the archive for two years of values,
 * starting one year before its start date. In the archive callback it folds each year's 365 or 366
 * days into slots 0 to 359 of data.prevYear and data.consumption, then calls onDrawGraph.
 * CEnergyChartData holds the plot rectangle and label layouts read from XML, and CEnergyChart
 * builds its labels from them in run. CEnergyChart.drawGraph applies due tariff changes, converts
 * days to prices if asked, picks the axis scale, draws the lines and broadcasts summary values.
 * run must come before drawGraph, because the tick and legend texts exist only after it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using dalnetix;

namespace prileto_quad_energy
{
    /// <summary>
    /// A canvas that owns one meter's tariff data (RateInfo) and its daily running totals (data).
    /// loadXMLData fills the tariff, ReadArchive starts the archive request, and
    /// onArchivItemComplete fills the curves and then invokes onDrawGraph.
    /// </summary>
    class CEnergyGraphItem : Canvas
    {
        /// <summary>
        /// Callback type raised once the archive values have been folded into data; it passes the
        /// item so the receiver can draw it.
        /// </summary>
        internal delegate void DelegateOnDrawGraph(CEnergyGraphItem _module);

        internal string Caption;
        internal EnergyType Type;
        /// <summary>
        /// Key passed to getArchiv to select this meter's values.
        /// </summary>
        internal int ArchiveID;
        internal CEnergyData data;
        internal CEnergyRateInformation RateInfo;
        internal DelegateOnDrawGraph onDrawGraph = null;
        /// <summary>
        /// Reset to false once ReadArchive has issued its request without an exception.
        /// </summary>
        public bool UpdateFlag = false;
        public bool VisibleFlag = false;

        /// <summary>
        /// Start of the displayed year; ReadArchive sets it, and onArchivItemComplete uses it to
        /// size and index the two year segments.
        /// </summary>
        private DateTime myStartDate = DateTime.MinValue;

        #region constructor
        public CEnergyGraphItem()
        {
            data = new CEnergyData();
            RateInfo = new CEnergyRateInformation();
        }

        #endregion

        /// <summary>
        /// Reads tariff attributes from the reader's current element, then its history child
        /// elements. An absent attribute leaves the matching RateInfo value untouched, while a
        /// present one that does not parse throws out of this method, since nothing here catches
        /// it. Dates use the fixed de-DE culture, decimals use CQuadEnergyGraphics.CultureInfo, and
        /// the two thresholds use the current culture.
        /// </summary>
        public void loadXMLData(XmlReader _xml)
        {
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("de-DE");

            string attr = _xml.GetAttribute("billing_date");
            if (attr != null)
            {
                RateInfo.BillingDate = DateTime.Parse(attr, cultureInfo);
            }

            attr = _xml.GetAttribute("base_charge");
            if (attr != null)
            {
                RateInfo.BaseCharge = Double.Parse(attr, CQuadEnergyGraphics.CultureInfo);
            }

            attr = _xml.GetAttribute("price_per_unit");
            if (attr != null)
            {
                RateInfo.PricePerUnit = Double.Parse(attr, CQuadEnergyGraphics.CultureInfo);
            }

            attr = _xml.GetAttribute("tax");
            if (attr != null)
            {
                RateInfo.Tax = Double.Parse(attr, CQuadEnergyGraphics.CultureInfo);
            }

            attr = _xml.GetAttribute("price_mode");
            if (attr != null)
            {
                // Boolean.Parse accepts only true or false, ignoring case and surrounding white
                // space; PriceMode switches the chart between prices and raw consumption.
                RateInfo.PriceMode = Boolean.Parse(attr);
            }

            attr = _xml.GetAttribute("next_basecharge");
            if (attr != null)
            {
                RateInfo.NextBasicCharge = Double.Parse(attr, CQuadEnergyGraphics.CultureInfo);
            }

            attr = _xml.GetAttribute("next_ppu");
            if (attr != null)
            {
                RateInfo.NextPricePerUnit = Double.Parse(attr, CQuadEnergyGraphics.CultureInfo);
            }

            attr = _xml.GetAttribute("next_tax");
            if (attr != null)
            {
                RateInfo.NextTax = Double.Parse(attr, CQuadEnergyGraphics.CultureInfo);
            }

            attr = _xml.GetAttribute("change_basecharge");
            if (attr != null)
            {
                RateInfo.ChangeBasicCharge = DateTime.Parse(attr, cultureInfo);
            }

            attr = _xml.GetAttribute("change_ppu");
            if (attr != null)
            {
                RateInfo.ChangePricePerUnit = DateTime.Parse(attr, cultureInfo);
            }

            attr = _xml.GetAttribute("change_tax");
            if (attr != null)
            {
                RateInfo.ChangeTax = DateTime.Parse(attr, cultureInfo);
            }

            attr = _xml.GetAttribute("previous_consumption");
            if (attr != null)
            {
                RateInfo.PreviousConsumption = Double.Parse(attr, CQuadEnergyGraphics.CultureInfo);
            }

            attr = _xml.GetAttribute("previous_price");
            if (attr != null)
            {
                RateInfo.PreviousPrice = Double.Parse(attr, CQuadEnergyGraphics.CultureInfo);
            }

            attr = _xml.GetAttribute("lower_threshold");
            if (attr != null)
            {
                RateInfo.LowerThreshold = Int32.Parse(attr);
            }

            attr = _xml.GetAttribute("upper_threshold");
            if (attr != null)
            {
                RateInfo.UpperThreshold = Int32.Parse(attr);
            }

            // The history list is rebuilt from scratch on each load, so entries added earlier by
            // checkChangeCharge are dropped unless the XML carries them.
            RateInfo.ChargeList.Clear();
            // A self-closing element has no children and no end tag, so reading on would walk into
            // the elements that follow it.
            if (!(_xml.IsEmptyElement))
            {
                string startElement = _xml.Name;
                while(_xml.Read())
                {
                    // Stops at the end tag with the same name as the start element and leaves the
                    // reader positioned on it for the caller.
                    if((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == startElement))
                    {
                        break;
                    }

                    if (_xml.NodeType == XmlNodeType.Element)
                    {
                        string ele = _xml.Name;
                        switch (ele)
                        {
                            // Each history element becomes one past tariff entry. All four
                            // attributes are required here: GetAttribute returns null for a
                            // missing one, and Parse then throws. ValidTo is parsed with
                            // CQuadEnergyGraphics.CultureInfo, not with the de-DE culture used for
                            // the dates above.
                            case "history":
                                CEnergieCharge ec = new CEnergieCharge();
                                attr = _xml.GetAttribute("validto_date");
                                ec.ValidTo = DateTime.Parse(attr, CQuadEnergyGraphics.CultureInfo);
                                attr = _xml.GetAttribute("base_charge");
                                ec.BaseCharge = Double.Parse(attr, CQuadEnergyGraphics.CultureInfo);
                                attr = _xml.GetAttribute("price_per_unit");
                                ec.PricePerUnit = Double.Parse(attr, CQuadEnergyGraphics.CultureInfo);
                                attr = _xml.GetAttribute("tax");
                                ec.Tax = Double.Parse(attr, CQuadEnergyGraphics.CultureInfo);
                                RateInfo.ChargeList.Add(ec);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the start date and requests 2*366 values from one year before it, keyed by
        /// ArchiveID. Results arrive through onArchivItemComplete, and onArchivComplete is passed
        /// as the second callback.
        /// </summary>
        public void ReadArchive(DateTime _startDate)
        {
            myStartDate = _startDate;
            // getArchiv takes key and count arrays; one key is requested here, and its count slot
            // starts at 0.
            int[] mykey = new int[1];
            int[] mycount = new int[1];

            mykey[0] = this.ArchiveID;
            mycount[0] = 0;

            try
            {
                // The window covers the previous year and the displayed year, so
                // onArchivItemComplete can split it into two segments.
                CQuadEnvironment._item.getArchiv(_startDate.AddYears(-1), 1440, (366*2),
                    mykey, mycount, onArchivItemComplete, onArchivComplete);
                UpdateFlag = false;
            }
            catch (Exception ex)
            {
                // A failed request is only logged, and UpdateFlag then keeps its earlier value.
                CLog.logError(GetType().FullName, ex);
            }

        }

        private const int DAYS_IN_YEAR = 365;
        /// <summary>
        /// Archive callback. _max is treated as a rising meter reading, so the differences between
        /// consecutive entries give each day's amount. Readings are gap-filled, differenced and
        /// written as running totals: the first segment goes into data.prevYear and the following
        /// one into data.consumption. Any exception, such as _max being shorter than the loops
        /// expect, is logged, and onDrawGraph is then not called.
        /// </summary>
        protected void onArchivItemComplete(int _key, int[] _count, double[] _sum, double[] _min, double[] _max)
        {
            try
            {
                int myCountDays = 0;
                // The first segment has 366 days when the year starting at myStartDate is 366 days
                // long according to has29Feb, and 365 days otherwise.
                if (has29Feb(myStartDate))
                {
                    myCountDays = DAYS_IN_YEAR + 1;
                }
                else
                {
                    myCountDays = DAYS_IN_YEAR;
                }

                Double myLastVal = 0;
                Boolean myTrigger = false;
                // Forward fill over indexes 0 to myCountDays: after the first non-zero reading,
                // each zero takes the last non-zero value, so a missing reading yields a zero
                // daily difference instead of a large negative one. Leading zeros stay zero; for
                // example, 0,5,0,8 becomes 0,5,5,8. This loop reads index myCountDays before the
                // length check below.
                for (int i = 0; i <= myCountDays; i++)
                {
                    if (_max[i] != 0)
                    {
                        myTrigger = true;
                        myLastVal = _max[i];
                    }

                    if ((_max[i] == 0) && (myTrigger))
                    {
                        _max[i] = myLastVal;
                    }
                }

                // The previous year counts as valid only when its very first reading is positive;
                // drawGraph uses this flag to choose what to broadcast.
                data.PrevYearValid = _max[0] > 0;
                // Needs myCountDays+1 readings to form myCountDays differences.
                if ((_count.Length >= myCountDays+1))
                {
                    for (int i = 1; i <= myCountDays; i++)
                    {
                        // The difference of readings i and i-1 becomes the amount of day i-1, and
                        // a falling reading counts as 0.
                        double val = _max[i] - _max[i - 1];
                        if (val < 0) val = 0;

                        // Maps the day offset into the shorter slot range; on a merge day
                        // appendValue spreads the amount over earlier slots instead of appending
                        // it.
                        int idx = getArrayIndex(myStartDate, i - 1);

                        appendValue(data.prevYear, val, idx, isCompressDay(myStartDate, i - 1));

                    }
                }

                // Index of the first reading of the second segment; that segment's first
                // difference uses the last reading of the first segment as its base.
                int myLen = myCountDays+1;

                DateTime myNextYearStart = myStartDate.AddYears(1);

                // Length of the second segment, again 365 or 366 days.
                if (has29Feb(myNextYearStart))
                {
                    myCountDays = DAYS_IN_YEAR + 1;
                }
                else
                {
                    myCountDays = DAYS_IN_YEAR;
                }

                // Both segments must fit in the returned data before the current year is
                // processed.
                if ((_count.Length >= myLen + myCountDays) )
                {
                    myLastVal = 0;
                    myTrigger = false;
                    // Backward fill over the whole array: walking from the end, a zero that comes
                    // before a later non-zero reading takes that later value. Trailing zeros after
                    // the last reading stay zero, which the loop below uses to mark days without
                    // data; for example, 5,0,8,0 becomes 5,8,8,0. The prevYear pass above has
                    // already run, so it is not affected.
                    for (int i = _count.Length-1; i >= 0; i--)
                    {
                        if (_max[i] != 0)
                        {
                            myTrigger = true;
                            myLastVal = _max[i];
                        }

                        if ((_max[i] == 0) && (myTrigger))
                        {
                            _max[i] = myLastVal;
                        }
                    }

                    for (int i = 0; i < myCountDays; i++)
                    {
                        // For i = 0 this subtracts the last reading of the first segment, at index
                        // myLen-1.
                        double val = _max[myLen + i] - _max[myLen + i -1];
                        if (val < 0)
                        {
                            val = 0;
                        }

                        int idx = getArrayIndex(myNextYearStart, i);

                        // Days whose reading is still zero lie after the last recorded value.
                        // Their slot is set to 0 rather than carrying the running total, and
                        // drawGraph skips zero slots when drawing.
                        if (_max[myLen + i] != 0)
                        {
                            appendValue(data.consumption, val, idx, isCompressDay(myNextYearStart, i));
                        }
                        else
                        {
                            data.consumption.dataArray[idx] = 0;
                        }
                    }
                }

                // Notifies the owner only after both segments are written.
                if (onDrawGraph != null)
                {
                    onDrawGraph(this);
                }

                
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Passed to getArchiv as the second callback; the base class does nothing here, and
        /// derived classes may override it.
        /// </summary>
        protected virtual void onArchivComplete()
        {
            
        }

        /// <summary>
        /// True when the year starting at _date is 366 days long, that is, when it spans a 29
        /// February. A start in March of the year before a leap year gives true, and a start in
        /// March of the leap year itself gives false.
        /// </summary>
        private Boolean has29Feb(DateTime _date)
        {
            return (_date.AddYears(1) - _date).TotalDays == (DAYS_IN_YEAR+1);
        }

        /// <summary>
        /// Folds a day offset into slots 0 to 359 by dropping one slot after each of offsets 60,
        /// 120, 180, 240 and 300, and one more from offset 360 on in a 366-day year. Each step
        /// merges two days into one slot: offsets 60 and 61 both give 60, and 121 and 122 both give
        /// 120. Offset 364 of a 365-day year gives 359, and in a 366-day year offsets 364 and 365
        /// both give 359.
        /// </summary>
        private int getArrayIndex(DateTime _startDate, int idx)
        {
            
            if (idx > 60) idx--;
            if (idx > 120) idx--;
            if (idx > 180) idx--;
            if (idx > 240) idx--;
            if (idx > 300) idx--;
            if (has29Feb(_startDate) && (idx >= 360)) idx--;
            return idx;
        }

        /// <summary>
        /// Same mapping for a calendar date, using the whole days elapsed since _startDate, with
        /// the fraction truncated.
        /// </summary>
        private int getArrayIndex(DateTime _startDate, DateTime _today)
        {
            int idx = (int)((_today - _startDate).TotalDays);
            return getArrayIndex(_startDate, idx);
        }

        /// <summary>
        /// True for the second day of each merged pair from getArrayIndex: offsets 61, 122, 183,
        /// 244 and 305, plus 365 in a 366-day year. appendValue spreads the amount of such a day
        /// over all earlier slots.
        /// </summary>
        private Boolean isCompressDay(DateTime _startDate, int idx)
        {
            if (idx == 61) return true;
            if (idx == 122) return true;
            if (idx == 183) return true;
            if (idx == 244) return true;
            if (idx == 305) return true;
            if (has29Feb(_startDate) && (idx == 365)) return true;

            return false;
        }

        private Boolean isCompressDay(DateTime _startDate, DateTime _today)
        {
            int idx = (int)((_today - _startDate).TotalDays);
            return isCompressDay(_startDate, idx);
        }

        /// <summary>
        /// Writes one day's amount into a running-total array. Normally slot _idx becomes _val plus
        /// slot _idx-1 (or just _val at slot 0), which relies on days arriving in increasing order.
        /// For a merge day the amount is spread over slots 0 to _idx with linearly growing shares:
        /// slot i gains (i+1)*_val/(_idx+1), so the totals keep rising. For example, _idx 60 and
        /// _val 6.1 add 0.1 to slot 0 and 6.1 to slot 60. Returns false if an index is out of
        /// range.
        /// </summary>
        private Boolean appendValue(CDataArray _array, double _val, int _idx, Boolean _compress)
        {
            try
            {
                if (_compress)
                {
                    double val = 0;
                    for (int i = 0; i <= _idx; i++)
                    {
                        val = val + (_val / (_idx + 1));
                        _array.dataArray[i] = _array.dataArray[i] + val;
                    }
                }
                else
                {
                    double var = 0;
                    if (_idx > 0)
                    {
                        var = _array.dataArray[_idx - 1];
                    }

                    _array.dataArray[_idx] = _val + var;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Layout read from a chart XML element: the plot rectangle in canvas coordinates (graph), text
    /// layouts for the X and Y ticks in document order, and the optional legend, unit and factor
    /// labels. Labels absent from the XML stay null, and CEnergyChart then creates no text for
    /// them.
    /// </summary>
    class CEnergyChartData
    {
        internal List<CTextData> myXTickDataList;
        internal List<CTextData> myYTickDataList;
        internal int myLeft;
        internal int myTop;
        internal int myWidth;
        internal int myHeight;

        internal CTextData txtPaymentData;
        internal CTextData txtForecastData;
        internal CTextData txtConsumptionData;
        internal CTextData txtUnitData;
        internal CTextData txtFactorData;

        #region constructor
        internal CEnergyChartData(XmlReader _xml)
        {
            myXTickDataList = new List<CTextData>();
            myYTickDataList = new List<CTextData>();
            loadXMLData(_xml);
        }
        #endregion

        /// <summary>
        /// Walks the children until the matching end tag, constructing each CTextData on the reader
        /// positioned at its element. A parse error stops reading and is logged, and whatever was
        /// loaded before it is kept.
        /// </summary>
        private void loadXMLData(XmlReader _xml)
        {
            String str = null;
            try
            {
                if (!_xml.IsEmptyElement)
                {
                    String parent = _xml.Name;
                    while (_xml.Read())
                    {
                        if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == parent))
                        {
                            break;
                        }

                        if (_xml.NodeType == XmlNodeType.Element)
                        {
                            string ele = _xml.Name;
                            CTextData td;

                            switch (ele)
                            {
                                case "graph":
                                    str = _xml.GetAttribute("top");
                                    if (str != null)
                                    {
                                        myTop = Int32.Parse(str);
                                    }
                                    str = _xml.GetAttribute("left");
                                    if (str != null)
                                    {
                                        myLeft = Int32.Parse(str);
                                    }
                                    str = _xml.GetAttribute("width");
                                    if (str != null)
                                    {
                                        myWidth = Int32.Parse(str);
                                    }
                                    str = _xml.GetAttribute("height");
                                    if (str != null)
                                    {
                                        myHeight = Int32.Parse(str);
                                    }
                                    break;
                                case "x_tick":
                                    td = new CTextData(_xml);
                                    myXTickDataList.Add(td);
                                    break;
                                case "y_tick":
                                    td = new CTextData(_xml);
                                    myYTickDataList.Add(td);
                                    break;
                                case "legend_payment":
                                    txtPaymentData = new CTextData(_xml);
                                    break;
                                case "legend_forecast":
                                    txtForecastData = new CTextData(_xml);
                                    break;
                                case "legend_consumption":
                                    txtConsumptionData = new CTextData(_xml);
                                    break;
                                case "unit":
                                    txtUnitData = new CTextData(_xml);
                                    break;
                                case "factor":
                                    txtFactorData = new CTextData(_xml);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }
    }

    /// <summary>
    /// Draws one set of energy curves onto a shared canvas from a CEnergyChartData layout. run
    /// creates the tick and legend texts, drawGraph recomputes and redraws the lines, clear removes
    /// the texts, and clearGraph removes the lines.
    /// </summary>
    class CEnergyChart
    {
        /// <summary>
        /// Called after checkChangeCharge has moved due tariff changes into RateInfo, so the owner
        /// can persist them.
        /// </summary>
        internal delegate void DelegateOnWriteUserDef();

        private CEnergyChartData myChartData;
        private Canvas myDisplay;
        private List<CText> myXTickList;
        private List<CText> myYTickList;
        private List<Line> myGraph;
        /// <summary>
        /// Power of ten by which the value range is divided to bring it to 36 or below; set by
        /// calculate.
        /// </summary>
        private double myFactor;
        /// <summary>
        /// Value step between neighbouring Y ticks, in units of myFactor.
        /// </summary>
        private double myScaleY;

        private CText txtPayment;
        private CText txtForecast;
        private CText txtConsumption;
        private CText txtUnit;
        private CText txtFactor;

        /// <summary>
        /// Scratch copy reused on each draw: the daily amounts, priced or not, turned back into
        /// running totals.
        /// </summary>
        private CEnergyData myCalcData;
        private DelegateOnWriteUserDef myOnSaveSettings;

        #region constructor
        public CEnergyChart(Canvas _display, CEnergyChartData _data, DelegateOnWriteUserDef _onSaveSettings)
        {
            myDisplay = _display;
            myOnSaveSettings = _onSaveSettings;
            myXTickList = new List<CText>();
            myYTickList = new List<CText>();
            myGraph = new List<Line>();
            loadData(_data);

            myCalcData = new CEnergyData();
        }

        #endregion

        private void loadData(CEnergyChartData _data)
        {
            myChartData = _data;
        }

        /// <summary>
        /// Creates a CText on the display for every configured tick and label. Each call adds a new
        /// set, which clear removes.
        /// </summary>
        public void run()
        {
            CText ct;

            foreach(CTextData v in myChartData.myXTickDataList)
            {
                ct = new CText(v);
                myXTickList.Add(ct);
                ct.run(myDisplay);
            }

            foreach (CTextData v in myChartData.myYTickDataList)
            {
                ct = new CText(v);
                myYTickList.Add(ct);
                ct.run(myDisplay);
            }

            if (myChartData.txtPaymentData != null)
            {
                txtPayment = new CText(myChartData.txtPaymentData);
                txtPayment.run(myDisplay);
                // Translation keys used as placeholders; drawGraph overwrites these texts when it
                // draws with _visible true.
                txtPayment._text = "#info_payment";
            }

            if (myChartData.txtForecastData != null)
            {
                txtForecast = new CText(myChartData.txtForecastData);
                txtForecast.run(myDisplay);
                txtForecast._text = "#info_forecast";
            }

            if (myChartData.txtConsumptionData != null)
            {
                txtConsumption = new CText(myChartData.txtConsumptionData);
                txtConsumption.run(myDisplay);
                txtConsumption._text = "#info_consumption";
            }

            if (myChartData.txtUnitData != null)
            {
                txtUnit = new CText(myChartData.txtUnitData);
                txtUnit.run(myDisplay);
                txtUnit._text = "?";
            }

            if (myChartData.txtFactorData != null)
            {
                txtFactor = new CText(myChartData.txtFactorData);
                txtFactor.run(myDisplay);
                txtFactor._text = "";
            }          
        }

        /// <summary>
        /// Removes the tick and legend texts and drops the references; the drawn lines in myGraph
        /// stay until clearGraph.
        /// </summary>
        public void clear()
        {
            foreach(CText ct in myXTickList)
            {
                ct.clear();
            }
            myXTickList.Clear();

            foreach (CText ct in myYTickList)
            {
                ct.clear();
            }
            myYTickList.Clear();

            if (txtPayment != null)
            {
                txtPayment.clear();
                txtPayment = null;
            }

            if (txtForecast != null)
            {
                txtForecast.clear();
                txtForecast = null;
            }

            if (txtConsumption != null)
            {
                txtConsumption.clear();
                txtConsumption = null;
            }

            if (txtUnit != null)
            {
                txtUnit.clear();
                txtUnit = null;
            }

            if (txtFactor != null)
            {
                txtFactor.clear();
                txtFactor = null;
            }
        }

        /// <summary>
        /// Picks the Y scale for a maximum value. It divides by 10 until the remainder x is at most
        /// 36, counting the divisions in myFactor, then sets the tick step to trunc(x/4)+1, using
        /// 1.5 instead of 2 when x is below 6. Four steps always exceed x. For example, 1234 gives
        /// myFactor 100, x 12.34 and step 4, so the ticks read 0, 400, 800 and so on.
        /// </summary>
        public void calculate(double _maxVal)
        {
            myFactor = 1;
            double x = _maxVal;

            while(x > 36)
            {
                myFactor *= 10;
                x /= 10;
            }

            myScaleY = (Math.Truncate(x / 4) + 1);
            if ((myScaleY == 2) && (x < 6))
            {
                myScaleY = 1.5;
            }
        }

        /// <summary>
        /// Labels the X ticks with dates two months apart, starting two months after _date, and the
        /// Y ticks with multiples of the step. When myFactor exceeds 1000, the Y labels are shown
        /// in thousands and the factor label reads x1000; for example, myFactor 10000 and step 2
        /// give labels 0, 20, 40.
        /// </summary>
        public void drawLegend(DateTime _date, CEnergyData _energyData, String _unit)
        {
            DateTime myDate = _date;

            int scale = 1;

            for (int i = 0; i < myXTickList.Count; i++)
            {
                myDate = _date.AddMonths( i*2 + 2);
                myXTickList[i]._text = myDate.ToString("d", CQuadEnergyGraphics.CultureInfo);
            }

            if (myFactor > 1000)
            {
                scale = 1000;
            }

            for (int i = 0; i < myYTickList.Count; i++)
            {
                myYTickList[i]._text = ((i * myFactor / scale * myScaleY).ToString());
            }

            // The unit label is updated only together with the factor label.
            if (txtFactor != null)
            {
                txtFactor._text = (scale > 1 ? "x" + scale.ToString() : String.Empty);
                txtUnit._text = _unit;
            }
        }

        /// <summary>
        /// Applies tariff changes whose date has come. The current base charge, unit price and tax
        /// are first saved as a history entry valid until one minute before the earliest due
        /// change, and then each due value is replaced by its Next value. A processed change date
        /// becomes DateTime.MaxValue, which is never at or before now, so each change fires once;
        /// MinValue means no change is set.
        /// </summary>
        private void checkChangeCharge(CEnergyRateInformation _ri)
        {
            Boolean myFlag = false;

            if ((_ri.ChangeBasicCharge <= DateTime.Now && _ri.ChangeBasicCharge != DateTime.MinValue)
                || (_ri.ChangePricePerUnit <= DateTime.Now && _ri.ChangePricePerUnit != DateTime.MinValue)
                || (_ri.ChangeTax <= DateTime.Now && _ri.ChangeTax != DateTime.MinValue))
            {
                CEnergieCharge ec = new CEnergieCharge();
                DateTime myChange = DateTime.MaxValue;  // the earliest change date that has passed
                foreach (DateTime d in new DateTime[] { _ri.ChangeBasicCharge, _ri.ChangePricePerUnit, _ri.ChangeTax })
                    if (d <= DateTime.Now && d != DateTime.MinValue && d < myChange) myChange = d;
                // ValidTo lies just before the new tariff starts, so the old charges cover the
                // period up to the change.
                ec.ValidTo = myChange.AddMinutes(-1);
                ec.BaseCharge = _ri.BaseCharge;
                ec.PricePerUnit = _ri.PricePerUnit;
                ec.Tax = _ri.Tax;

                if (_ri.ChangeBasicCharge <= DateTime.Now && _ri.ChangeBasicCharge != DateTime.MinValue)
                {
                    _ri.BaseCharge = _ri.NextBasicCharge;
                    _ri.ChangeBasicCharge = DateTime.MaxValue;
                    _ri.NextBasicCharge = 0;
                    myFlag = true;
                }

                if (_ri.ChangePricePerUnit <= DateTime.Now && _ri.ChangePricePerUnit != DateTime.MinValue)
                {
                    _ri.PricePerUnit = _ri.NextPricePerUnit;
                    _ri.ChangePricePerUnit = DateTime.MaxValue;
                    _ri.NextPricePerUnit = 0;
                    myFlag = true;
                }

                if (_ri.ChangeTax <= DateTime.Now && _ri.ChangeTax != DateTime.MinValue)
                {
                    _ri.Tax = _ri.NextTax;
                    _ri.ChangeTax = DateTime.MaxValue;
                    _ri.NextTax = 0;
                    myFlag = true;
                }

                // The saved entry is added once, even when several changes fall due together.
                _ri.ChargeList.Add(ec);
                if (myFlag)
                {
                    // Lets the owner persist the changed RateInfo.
                    if (myOnSaveSettings != null)
                    {
                        myOnSaveSettings();
                    }
                }
            }
        }

        /// <summary>
        /// In price mode, turns an amount into a gross daily cost: the unit price times the amount,
        /// plus a 1/360 share of the base charge, with tax then added as a percentage. For example,
        /// 10 units at 0.3 with base charge 360 and tax 19 give (3 + 1) * 1.19 = 4.76. Outside
        /// price mode the amount is returned unchanged.
        /// </summary>
        private double calculatePrice(CEnergyRateInformation _ri, DateTime _date, double _val)
        {
            double ret = _val;

            if (_ri.PriceMode)
            {
                try
                {
                    ret = ( (_val  * _ri.PricePerUnit)
                              + _ri.BaseCharge / 360)
                              * (100+_ri.Tax)
                              / 100;
                }
                catch
                {                    
                    ret = 0;
                }
            }

            return ret;
        }

        /// <summary>
        /// Fills myCalcData from the running totals in _energyData: it differences them into daily
        /// amounts, prices each day, then sums them again into running totals. Slot 0 keeps its
        /// total as the first daily amount.
        /// </summary>
        private void calculateData(DateTime _date, CEnergyData _energyData, CEnergyRateInformation _rateinfo)
        {
            DateTime myloopDate = DateTime.MinValue;
            Boolean myFlag = false;

            myCalcData.prevYear.dataArray[0] =  _energyData.prevYear.dataArray[0];
            myCalcData.consumption.dataArray[0] = _energyData.consumption.dataArray[0];

            for (int i = 1; i < _energyData.Size; i++)
            {
                myCalcData.prevYear.dataArray[i] = _energyData.prevYear.dataArray[i] - _energyData.prevYear.dataArray[i - 1];
                myCalcData.consumption.dataArray[i] = _energyData.consumption.dataArray[i] - _energyData.consumption.dataArray[i - 1];
            }

            // Previous year: days before the first positive amount are zeroed, and every later day
            // is priced, zero days included, so in price mode those days still carry the base
            // charge share.
            myFlag = false;
            for (int i = 0; i < myCalcData.Size; i++)
            {
                if (myCalcData.prevYear.dataArray[i] > 0)
                    myFlag = true;

                if (myFlag)
                {
                    myloopDate = _date.AddDays(i);
                    myCalcData.prevYear.dataArray[i] = calculatePrice(_rateinfo, myloopDate.AddYears(-1), myCalcData.prevYear.dataArray[i]);
                }
                else
                {
                    myCalcData.prevYear.dataArray[i] = 0;
                }
            }

            // The current year is walked backwards, so days after the last positive amount become
            // 0 and get no base charge share while they have no data yet.
            myFlag = false;
            for (int i = myCalcData.Size - 1; i >= 0; i--)
            {
                if (myCalcData.consumption.dataArray[i] > 0)
                    myFlag = true;

                if (myFlag)
                {
                    myloopDate = _date.AddDays(i);
                    myCalcData.consumption.dataArray[i] = calculatePrice(_rateinfo, myloopDate, myCalcData.consumption.dataArray[i]);
                }
                else
                {
                    myCalcData.consumption.dataArray[i] = 0;
                }
            }

            // Rebuilds running totals, so each slot holds the accumulated (possibly priced) value
            // up to that day; drawGraph plots these.
            double myPrevYearValue = 0;
            double myConstumptionValue = 0;
            for (int i = 0; i < myCalcData.Size; i++)
            {
                myPrevYearValue += myCalcData.prevYear.dataArray[i];
                myConstumptionValue += myCalcData.consumption.dataArray[i];

                myCalcData.prevYear.dataArray[i] =  myPrevYearValue;
                myCalcData.consumption.dataArray[i] = myConstumptionValue;
            }
        }

        /// <summary>
        /// Least-squares line through the current-year running totals in myCalcData, using day
        /// numbers i starting at 1 and only days whose raw total in _energyData is positive.
        /// Returns the line's value at day myCalcData.Size as the forecast. fx0 gets the value at
        /// day 0, f0 the day where the line crosses zero, and _constumptionPerDay the gain between
        /// two running totals divided by the number of days used. For example, points (1,2), (2,4)
        /// and (3,6) give slope 2, intercept 0 and a forecast of 720 for size 360.
        /// </summary>
        private double calculateForecast(CEnergyData _energyData, ref double _constumptionPerDay, ref double fx0, ref double f0)
        {
            double mySumX = 0;
            double mySumY = 0;
            double myAverageX = 0, myAverageY = 0;
            double mySumXY = 0, mySumXX = 0;

            double mySlope = 1;
            double myIntercept = 0;
            int myValueCounter = 0;
            int myDayStart = 0;
            for (int i = 1; i <= myCalcData.Size; i++)
            {
                if (_energyData.consumption.dataArray[i-1] > 0)
                {
                    if (myDayStart == 0)
                    {
                        myDayStart = i-1;
                    }
                    myValueCounter++;
                    mySumX += i;
                    mySumXX += i*i;
                    mySumY += myCalcData.consumption.dataArray[i-1];
                    mySumXY += i * myCalcData.consumption.dataArray[i-1];
                }
            }

            try
            {
                if (myValueCounter > 0)
                {
                    // Guards the index myDayStart + myValueCounter - 2 used for the per-day value.
                    if ((myDayStart + myValueCounter) > 2)
                    {
                        _constumptionPerDay = (myCalcData.consumption.dataArray[myDayStart + myValueCounter-2] - myCalcData.consumption.dataArray[myDayStart]) / myValueCounter;
                    }
                    myAverageX = mySumX / myValueCounter;
                    myAverageY = mySumY / myValueCounter;
                }

                // Double division does not throw: with one used day or none, the slope becomes
                // NaN, and drawGraph clamps that before drawing.
                try
                {
                    mySlope = ((mySumXY - myAverageX * mySumY) / (mySumXX - myAverageX * mySumX));
                    myIntercept = myAverageY - (mySlope * myAverageX);
                }
                catch
                {
                    CLog.logInfo("exception on calculateForecast [a] [b]");
                }

                fx0 = myIntercept;
                // The x at which intercept + slope * x is 0; drawGraph starts the forecast line
                // there.
                f0 = (-1) * myIntercept / mySlope;

                return myIntercept + mySlope * myCalcData.Size;

            }
            catch
            {
                CLog.logInfo("exception on calculateForecast");
                return 0;
            }
        }


        /// <summary>
        /// Full redraw for one meter. It applies due tariff changes, builds the priced or raw
        /// running totals, takes the largest of the current maximum, the previous total and the
        /// forecast as the Y range, and scales the axes. With _visible false nothing is drawn, but
        /// the unit, thresholds and comparison values are still broadcast. Each of the three lines
        /// is drawn in its own try, so one failure does not stop the others.
        /// </summary>
        public void drawGraph(DateTime _date, CEnergyData _energyData, CEnergyRateInformation _rateinfo, Boolean _visible)
        {
            double x0 = 0, f0 = 0, fx0 = 0;

            try
            {
                checkChangeCharge(_rateinfo);
                calculateData(_date, _energyData, _rateinfo);

                double maxVal = myCalcData.MaxConsumption;
                if (_rateinfo.PriceMode)
                {               
                    if (_rateinfo.PreviousPrice > maxVal)
                        maxVal = _rateinfo.PreviousPrice;
                }
                else
                {
                    if (_rateinfo.PreviousConsumption > maxVal)
                        maxVal = _rateinfo.PreviousConsumption;
                }

                // x0 receives the per-day value, fx0 the forecast line's value at day 0, and f0
                // its zero crossing.
                double fc = calculateForecast(_energyData, ref x0, ref fx0, ref f0);
                if (fc > maxVal) maxVal = fc;

                // Must run before drawLegend and the wy computation, which both use myFactor and
                // myScaleY.
                calculate(maxVal);

                String u = "";
                if (_rateinfo.PriceMode)
                {
                    u = _rateinfo.Currency;
                }
                else
                {
                    u = _rateinfo.Unit;
                }

                if (_visible)
                {                
                    drawLegend(_date, _energyData, u);

                    clearGraph();

                    // wx is pixels per day slot. wy is pixels per value unit, chosen so that the
                    // top Y tick, (tick count - 1) * myFactor * myScaleY, lands at the top edge. Y
                    // grows downwards on a canvas, hence the subtraction from myTop + myHeight.
                    double wx = ((double)myChartData.myWidth / _energyData.Size);
                    double wy = (myChartData.myHeight / ((myYTickList.Count - 1) * myFactor * myScaleY));

                    double ofsY = myChartData.myTop + (myChartData.myHeight - myCalcData.consumption.dataArray[0] * wy);

                    try
                    {
                        SolidColorBrush myBrush = (txtConsumption != null ?
                            new SolidColorBrush(txtConsumption._fontColor) : new SolidColorBrush());
                        
                        // Joins consecutive running totals with 2-pixel segments. Slots whose raw
                        // total is 0 are skipped, and ofsY then keeps the last drawn height, so
                        // the next segment starts from there.
                        for (int i = 1; i < _energyData.Size; i++)
                        {
                            if (_energyData.consumption.dataArray[i] != 0)
                            {
                                Line myLine = new Line();

                                myLine.X1 = myChartData.myLeft + ((i - 1) * wx);
                                myLine.Y1 = ofsY;
                                ofsY = myChartData.myTop + (myChartData.myHeight - myCalcData.consumption.dataArray[i] * wy);

                                myLine.X2 = myChartData.myLeft + (i * wx);
                                myLine.Y2 = ofsY;

                                myLine.StrokeThickness = 2;
                                myLine.Stroke = myBrush;
                                myDisplay.Children.Add(myLine);
                                myGraph.Add(myLine);


                            }
                        }
                    }    
                    catch
                    {
                        CLog.logInfo("Graph Verbrauch konnte nicht gezeichnet werden ");
                    }                    
                    
                    try
                    {
                        SolidColorBrush myBrush = (txtForecast != null ?
                            new SolidColorBrush(txtForecast._fontColor) : new SolidColorBrush());

                        // Equals is used because NaN == NaN is false, while Double.Equals treats
                        // NaN as equal to NaN.
                        if (fc.Equals(Double.NaN))
                        {
                            fc = 0;
                        }

                        Line myLine = new Line();

                        // A NaN crossing, or one before day 0, makes the line start at the left
                        // edge; a negative or NaN start value is replaced by 1.
                        if (f0.Equals(Double.NaN) || (f0 < 0))
                        {
                            f0 = 0;
                        }

                        myLine.X1 = myChartData.myLeft + f0 * wx;

                        if(fx0.Equals(Double.NaN) || (fx0 < 0))
                        {
                            fx0 = 1;
                        }
                        myLine.Y1 = myChartData.myTop + myChartData.myHeight - fx0 * wy;

                        // The forecast line ends at the right edge, at the forecast height.
                        myLine.X2 = myChartData.myLeft + myChartData.myWidth;
                        myLine.Y2 = myChartData.myTop + myChartData.myHeight - fc * wy;
                        myLine.StrokeThickness = 1;
                        myLine.Stroke = myBrush;
                        myDisplay.Children.Add(myLine);
                        myGraph.Add(myLine);

                    }                        
                    catch
                    {
                        CLog.logInfo("Graph Prognose konnte nicht gezeichnet werden ");
                    }

                    try
                    {
                        SolidColorBrush myBrush = (txtPayment != null ?
                            new SolidColorBrush(txtPayment._fontColor) : new SolidColorBrush());

                        // Reference line from 0 at the left edge to the previous period's total,
                        // price or consumption, at the right edge.
                        Line myLine = new Line();

                        myLine.X1 = myChartData.myLeft;
                        myLine.Y1 = myChartData.myTop + myChartData.myHeight;
                        myLine.X2 = myChartData.myLeft + myChartData.myWidth;

                        if (_rateinfo.PriceMode)
                        {
                            myLine.Y2 = myChartData.myTop + myChartData.myHeight - _rateinfo.PreviousPrice * wy;
                        }
                        else
                        {
                            myLine.Y2 = myChartData.myTop + myChartData.myHeight - _rateinfo.PreviousConsumption * wy;
                        }                        
                        
                        myLine.StrokeThickness = 1;
                        myLine.Stroke = myBrush;
                        myDisplay.Children.Add(myLine);
                        myGraph.Add(myLine);

                    }
                    catch
                    {
                        CLog.logInfo("Graph Vorauszahlung konnte nicht gezeichnet werden ");
                    }

                    // Legend texts are filled only when a payment label exists, and txtForecast
                    // and txtConsumption are then written as well.
                    if (txtPayment != null)
                    {
                        if (_rateinfo.PriceMode)
                        {
                            txtPayment._text = CTranslate.translate("#info_payment") + ": " + _rateinfo.PreviousPrice.ToString("0.00")
                                + " " + _rateinfo.Currency;
                            txtForecast._text = CTranslate.translate("#info_forecast") + ": " + fc.ToString("0.00")
                                + " " + _rateinfo.Currency;
                            // Shows x0, the per-day value from calculateForecast, followed by the
                            // translated suffix.
                            txtConsumption._text = CTranslate.translate("#info_consumption") + ": " + x0.ToString("0.00")
                                + " " + _rateinfo.Currency + " " + CTranslate.translate("#info_consumption_post");
                        }
                        else
                        {
                            txtPayment._text = CTranslate.translate("#info_last_consumption") + ": " + _rateinfo.PreviousConsumption.ToString("0.00")
                                + " " + _rateinfo.Unit;
                            txtForecast._text = CTranslate.translate("#info_forecast") + ": " + fc.ToString("0.00")
                                + " " + _rateinfo.Unit;
                            txtConsumption._text = CTranslate.translate("#info_consumption") + ": " + x0.ToString("0.00")
                                + " " + _rateinfo.Unit + " " + CTranslate.translate("#info_consumption_post");
                        }
                    }
                }
               
                // Broadcast names are built from this prefix, the rate's ID and a value name; they
                // are sent even when the chart is hidden.
                String idxPostString = "1-5_" + _rateinfo.ID + "_";
                CQuadEnvironment._item.sendBroadcast(idxPostString + "Unit", _rateinfo.Unit);

                CQuadEnvironment._item.sendBroadcast(idxPostString + "UpperThreshold", _rateinfo.UpperThreshold.ToString());
                CQuadEnvironment._item.sendBroadcast(idxPostString + "LowerThreshold", _rateinfo.LowerThreshold.ToString());

                // With a valid previous year, getMaxCompare supplies the pair; otherwise the
                // configured previous consumption and the current maximum are sent.
                if (_energyData.PrevYearValid)
                {
                    double x = 0;
                    double y = 0;

                    _energyData.getMaxCompare(ref x, ref y);

                    CQuadEnvironment._item.sendBroadcast(idxPostString + "PrevYear", x.ToString());
                    CQuadEnvironment._item.sendBroadcast(idxPostString + "Consumption", y.ToString());
                }
                else
                {
                    CQuadEnvironment._item.sendBroadcast(idxPostString + "PrevYear", _rateinfo.PreviousConsumption.ToString());
                    CQuadEnvironment._item.sendBroadcast(idxPostString + "Consumption", _energyData.MaxConsumption.ToString());
                }
            }
            catch(Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Removes only the lines this chart added to the canvas.
        /// </summary>
        public void clearGraph()
        {
            foreach(Line v in myGraph)
            {
                myDisplay.Children.Remove(v);
            }
            myGraph.Clear();
        }
    }
}
