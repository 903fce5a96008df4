/*
 * Builds and updates an energy chart on a WPF Canvas. CEnergyChartData reads the chart layout from
 * an XML element: the plot rectangle, the tick labels and the legend, unit and factor labels.
 * CEnergyChart turns that layout into CText labels in run() and removes them again in clear().
 * drawGraph is the main entry point. It applies due tariff changes, fills the shared myCalcData
 * with cumulative (optionally priced) daily values, fits a straight-line forecast and picks the Y
 * scaling via calculate. It then draws the consumption, forecast and payment lines, writes the
 * legend texts and broadcasts key values. run() must be called before drawGraph, because drawGraph
 * writes to the label objects that run() creates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using dalnetix;

namespace prileto_quad_energy
{
    /// <summary>
    /// Holds the layout of one chart: the plot rectangle in canvas units plus label descriptors for
    /// the X ticks, the Y ticks, the three legends, the unit and the factor.
    /// </summary>
    class CEnergyChartData
    {
        /// <summary>
        /// The tick lists are created before parsing, so they exist, possibly empty, even when
        /// parsing stops early on an exception.
        /// </summary>
        internal CEnergyChartData(XmlReader _xml)
        {
            myXTickDataList = new List<CTextData>();
            myYTickDataList = new List<CTextData>();
            // hier wird geladen 
            loadXMLData(_xml);
        }

        /// <summary>
        /// Expects the reader to be on the chart's start element and reads forward until the end
        /// tag with the same name; an empty element yields no data. Unknown child elements are
        /// ignored. A repeated legend, unit or factor element replaces the earlier one, while each
        /// x_tick or y_tick adds a label in document order. A parse failure is logged and keeps
        /// whatever was read up to that point.
        /// </summary>
        private void loadXMLData(XmlReader _xml)
        {
            string sTemp;

            try
            {
                if (!_xml.IsEmptyElement)
                {
                    // The element name is remembered so that the loop stops at this element's own
                    // end tag.
                    string name = _xml.Name;
                    while (_xml.Read())
                    {
                        if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == name))
                        {
                            break;
                        }
                        if (_xml.NodeType == XmlNodeType.Element)
                        {
                            switch (_xml.Name)
                            {
                                case "graph":
                                    {
                                        // A missing attribute leaves the field at 0. A value that
                                        // is not an integer throws, and the catch below ends
                                        // parsing.
                                        sTemp = _xml.GetAttribute("top");
                                        if (sTemp != null) myTop = Int32.Parse(sTemp);
                                        sTemp = _xml.GetAttribute("left");
                                        if (sTemp != null) myLeft = Int32.Parse(sTemp);
                                        sTemp = _xml.GetAttribute("width");
                                        if (sTemp != null) myWidth = Int32.Parse(sTemp);
                                        sTemp = _xml.GetAttribute("height");
                                        if (sTemp != null) myHeight = Int32.Parse(sTemp);
                                    }
                                    break;
                                case "x_tick":
                                    {
                                        // Tick order in the XML decides which value each label
                                        // gets in drawLegend: the i-th tick becomes label index i.
                                        CTextData textData = new CTextData(_xml);
                                        myXTickDataList.Add(textData);
                                    }
                                    break;
                                case "y_tick":
                                    {
                                        CTextData textData = new CTextData(_xml);
                                        myYTickDataList.Add(textData);
                                    }
                                    break;
                                case "legend_payment":
                                    {
                                        txtPaymentData = new CTextData(_xml);
                                    }
                                    break;
                                case "legend_forecast":
                                    {
                                        txtForecastData = new CTextData(_xml);
                                    }
                                    break;
                                case "legend_consumption":
                                    {
                                        txtConsumptionData = new CTextData(_xml);
                                    }
                                    break;
                                case "unit":
                                    {
                                        txtUnitData = new CTextData(_xml);
                                    }
                                    break;
                                case "factor":
                                    {
                                        txtFactorData = new CTextData(_xml);
                                    }
                                    break;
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

        internal List<CTextData> myXTickDataList;
        internal List<CTextData> myYTickDataList;
        /// <summary>
        /// Plot rectangle in canvas coordinates. drawGraph maps day 0 to myLeft, the end of the
        /// period to myLeft + myWidth, and the value 0 to the bottom edge myTop + myHeight.
        /// </summary>
        internal int myLeft;
        internal int myTop;
        internal int myWidth;
        internal int myHeight;
        internal CTextData txtPaymentData;
        internal CTextData txtForecastData;
        internal CTextData txtConsumptionData;
        internal CTextData txtUnitData;
        internal CTextData txtFactorData;
    }

    /// <summary>
    /// Keeps every label and line shape it places on myDisplay, so clear() and clearGraph() remove
    /// exactly those and nothing else on the canvas.
    /// </summary>
    class CEnergyChart
    {
        /// <summary>
        /// Called after due rate changes have been applied, so the owner can persist the changed
        /// rate information.
        /// </summary>
        internal delegate void DelegateOnWriteUserDef();
        private CEnergyChartData myChartData;
        private Canvas myDisplay;
        private List<CText> myXTickList;
        private List<CText> myYTickList;
        /// <summary>
        /// Lines currently drawn; clearGraph removes them from the canvas before each redraw.
        /// </summary>
        private List<Line> myGraph;
        /// <summary>
        /// Power of ten set by calculate. Together with myScaleY it gives the value of one Y tick
        /// step, which is myFactor × myScaleY.
        /// </summary>
        private double myFactor;
        private double myScaleY;

        private CText txtPayment;
        private CText txtForecast;
        private CText txtConsumption;
        private CText txtUnit;
        private CText txtFactor;
        // den gleiche für beide berreche - prevyear und aktuell 
        private CEnergyData myCalcData;
        private CEnergyChart.DelegateOnWriteUserDef myOnSaveSettings;

        public CEnergyChart(Canvas _display, CEnergyChartData _data, CEnergyChart.DelegateOnWriteUserDef _onSaveSettings)
        {
            myDisplay = _display;
            myOnSaveSettings = _onSaveSettings;
            myXTickList = new List<CText>();
            myYTickList = new List<CText>();
            myGraph = new List<Line>();
            loadData(_data);
            // myCalcData is reused across drawGraph calls, and calculateData overwrites every slot
            // on each call.
            myCalcData = new CEnergyData();
        }

        private void loadData(CEnergyChartData _data)
        {
            myChartData = _data;
        }

        /// <summary>
        /// Creates CText objects from the layout and places them on the canvas. A legend, unit or
        /// factor label is only created when the XML supplied its descriptor. The legends get
        /// translated captions, the unit gets a placeholder and the factor an empty text;
        /// drawLegend and drawGraph overwrite these later.
        /// </summary>
        public void run()
        {
            foreach (CTextData td in myChartData.myXTickDataList)
            {
                CText text = new CText(td);
                myXTickList.Add(text);
                text.run(myDisplay);
            }
            foreach (CTextData td in myChartData.myYTickDataList)
            {
                CText text = new CText(td);
                myYTickList.Add(text);
                text.run(myDisplay);
            }
            if (myChartData.txtPaymentData != null)
            {
                txtPayment = new CText(myChartData.txtPaymentData);
                txtPayment.run(myDisplay);
                txtPayment._text = CTranslate.translate("#info_payment");
            } 
            if (myChartData.txtForecastData != null)
            {
                txtForecast = new CText(myChartData.txtForecastData);
                txtForecast.run(myDisplay);
                txtForecast._text = CTranslate.translate("#info_forecast");
            }
            if (myChartData.txtConsumptionData != null)
            {
                txtConsumption = new CText(myChartData.txtConsumptionData);
                txtConsumption.run(myDisplay);
                txtConsumption._text = CTranslate.translate("#info_consumption");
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
        /// Reverses run(): each label is cleared and its reference dropped, so run() can build the
        /// labels again. Graph lines are left alone; clearGraph removes those.
        /// </summary>
        public void clear()
        {
            foreach (CText ta in myXTickList)
            {
                ta.clear();
            }
            myXTickList.Clear();
            foreach (CText ta in myYTickList)
            {
                ta.clear();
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
        /// nice(Numbers)
        /// calculate the best factor to draw a nice chart 
        /// </summary> 

        public void calculate(double _maxVal)
        {
            // Divides by ten until the value is at most 36, counting the powers of ten in
            // myFactor. It then sets the step per tick to just over a quarter of the reduced
            // value. Example: 1234 becomes 123.4, then 12.34, with myFactor 100; myScaleY =
            // trunc(3.085) + 1 = 4, so one tick step is 400. Because myScaleY is always above a
            // quarter of the reduced value, four steps exceed the maximum (4 × 4 = 16 > 12.34). A
            // maximum of 0 or less gives myFactor 1 and myScaleY 1.
            double round = _maxVal;
            myFactor = 1;
            while (round > 36)
            {
                myFactor *= 10;
                round /= 10;
            } 
            myScaleY = Math.Truncate(round / 4) + 1;

            // For a reduced value below 6 the step of 2 becomes 1.5. Example: 5 gives trunc(1.25)
            // + 1 = 2, which is lowered to 1.5, and four steps of 1.5 still reach 6.
            if ((myScaleY == 2) && (round < 6)) myScaleY = 1.5;
        }

        public void drawLegend(DateTime _date, CEnergyData _energyData, string _unit)
        { 
            DateTime mDate1 = _date;
            int sFact = 1;

            // X tick i shows the date 2i + 2 months after _date (2, 4, 6 … months), formatted with
            // a translated format string.
            for (int i = 0 ; i < myXTickList.Count; i++)
            { 
                mDate1 = _date.AddMonths(i * 2 + 2);
                myXTickList[i]._text = mDate1.ToString(CTranslate.translate("#shortdateformatstring"));
            }

            // myFactor is a power of ten, so this condition holds from 10000 upward. Labels are
            // then shown in thousands and the factor text reads x1000. Example: myFactor 10000 and
            // myScaleY 3 give tick i the text i × 30.
            if (myFactor > 1000)
            {
                sFact = 1000;
            }
            for (int i = 0; i < myYTickList.Count; i++)
            {
                // Tick i shows i × myFactor × myScaleY, divided by sFact for display. This matches
                // the scaleY that drawGraph uses to place the lines.
                myYTickList[i]._text = ((i * myFactor / sFact) * myScaleY).ToString();
            }

            // txtFactor and txtUnit are written without a null check, so the layout must contain
            // factor and unit elements and run() must already have been called.
            if (sFact > 1)
            {
                txtFactor._text = "x" + sFact.ToString();
            }
            else
            {
                txtFactor._text = "";
            }
            txtUnit._text = _unit;
        }
        /// <summary>
        /// Applies tariff changes whose date has passed. A change date only counts when it is set
        /// (not MinValue) and not in the future. The current rates are first saved as a history
        /// entry valid until one minute before the earliest due change. Then each due Next value
        /// becomes the current rate, its change date is set to MaxValue so it never fires again,
        /// and the Next value is reset to 0.
        /// </summary>
        private void checkChangeCharge(CEnergyRateInformation _ri)
        {
            var rettung = false;
            if ((((_ri.ChangeBasicCharge <= DateTime.Now) && (_ri.ChangeBasicCharge != DateTime.MinValue)) ||
                ((_ri.ChangePricePerUnit <= DateTime.Now) && (_ri.ChangePricePerUnit != DateTime.MinValue)) ||
                ((_ri.ChangeTax <= DateTime.Now) && (_ri.ChangeTax != DateTime.MinValue))))
            {
                CEnergieCharge charge = new CEnergieCharge();

                // Example: a price change due a week ago and a tax change due yesterday are both
                // applied. validTo is the earlier of the two dates, and the saved entry ends one
                // minute before it.
                DateTime validTo = DateTime.MaxValue;
                if ((_ri.ChangeBasicCharge <= DateTime.Now) && (_ri.ChangeBasicCharge != DateTime.MinValue) && (_ri.ChangeBasicCharge < validTo)) validTo = _ri.ChangeBasicCharge;
                if ((_ri.ChangePricePerUnit <= DateTime.Now) && (_ri.ChangePricePerUnit != DateTime.MinValue) && (_ri.ChangePricePerUnit < validTo)) validTo = _ri.ChangePricePerUnit;
                if ((_ri.ChangeTax <= DateTime.Now) && (_ri.ChangeTax != DateTime.MinValue) && (_ri.ChangeTax < validTo)) validTo = _ri.ChangeTax;
                charge.ValidTo = validTo.AddMinutes(-1);
                charge.BaseCharge = _ri.BaseCharge;
                charge.PricePerUnit = _ri.PricePerUnit;
                charge.Tax = _ri.Tax;

                if ((_ri.ChangeBasicCharge <= DateTime.Now) && (_ri.ChangeBasicCharge != DateTime.MinValue))
                {
                    _ri.BaseCharge = _ri.NextBasicCharge;
                    _ri.ChangeBasicCharge = DateTime.MaxValue;

                    _ri.NextBasicCharge = 0;

                    rettung = true;
                    
                }

                if ((_ri.ChangePricePerUnit <= DateTime.Now) && (_ri.ChangePricePerUnit != DateTime.MinValue))
                {
                    _ri.PricePerUnit = _ri.NextPricePerUnit;
                    _ri.ChangePricePerUnit = DateTime.MaxValue;

                    _ri.NextPricePerUnit = 0;

                    rettung = true;
                }

                if ((_ri.ChangeTax <= DateTime.Now) && (_ri.ChangeTax != DateTime.MinValue))
                {
                    _ri.Tax = _ri.NextTax;
                    _ri.ChangeTax = DateTime.MaxValue;

                    _ri.NextTax = 0;

                    rettung = true;
                }
                _ri.ChargeList.Add(charge);
                // The save callback runs after the history entry has been appended, so the
                // promoted rates and the new entry can be stored together.
                if (rettung && (myOnSaveSettings != null)) { myOnSaveSettings(); }
            }
        }
        /// <summary>
        /// Returns _val unchanged when PriceMode is off. Otherwise it starts from the current rates
        /// and lets history entries override them. Scanning from the end, every entry whose ValidTo
        /// lies after _date overwrites the rates, so the matching entry with the lowest index wins.
        /// With entries appended in ascending ValidTo order, that is the period containing _date.
        /// </summary>
        private double calculatePrice(CEnergyRateInformation _ri, DateTime _date, double _val)
        {
            double basecharge = _ri.BaseCharge;
            double ppu = _ri.PricePerUnit;
            double tax = _ri.Tax;
            double sum = _val;

            if (_ri.PriceMode)
            {
                for (int i = _ri.ChargeList.Count - 1; i >= 0; i--)
                {
                    if (_date  < _ri.ChargeList[i].ValidTo)
                    {
                        basecharge = _ri.ChargeList[i].BaseCharge;
                        ppu = _ri.ChargeList[i].PricePerUnit;
                        tax = _ri.ChargeList[i].Tax;
                    }
                }

                try
                {
                    // Daily price: units times the price per unit, plus a 1/360 share of the base
                    // charge, with the tax percentage added on top. Example: 10 units at 0.30,
                    // base charge 120 and tax 19 give (3 + 0.333) × 1.19 ≈ 3.97.
                    sum = ((_val * ppu) + (basecharge / 360)) * (100 + tax) / 100;
                }
                catch
                {
                    sum = 0;
                }
            }
            
            return sum;
        }

        /// <summary>
        /// Fills myCalcData from the cumulative readings in _energyData. First differences give the
        /// daily values, with slot 0 keeping its own value. Each day is then priced via
        /// calculatePrice, and a running sum makes the arrays cumulative again. Both CEnergyData
        /// objects must have the same Size.
        /// </summary>
        private void calculateData(DateTime _date, CEnergyData _energyData, CEnergyRateInformation _rateinfo)
        {
            DateTime aktDate = DateTime.MinValue;

            bool valsFlag = false;

            myCalcData.prevYear.dataArray[0] = _energyData.prevYear.dataArray[0];
            myCalcData.consumption.dataArray[0] = _energyData.consumption.dataArray[0];

            for (int i = 1; i < _energyData.Size; ++i)
            {
                myCalcData.prevYear.dataArray[i] = _energyData.prevYear.dataArray[i] - _energyData.prevYear.dataArray[i - 1];
                myCalcData.consumption.dataArray[i] = _energyData.consumption.dataArray[i] - _energyData.consumption.dataArray[i - 1];
            }

            valsFlag = false;
            // Previous year: days before the first positive daily value stay 0. From that day on
            // every day is priced, with its date moved back one year so the rates valid at that
            // time apply.
            for (int i = 0; i < myCalcData.Size; ++i)
            {
                if (myCalcData.prevYear.dataArray[i] > 0) valsFlag = true;

                if (valsFlag)
                {
                    aktDate = _date.AddDays(i);
                    myCalcData.prevYear.dataArray[i] = calculatePrice(_rateinfo, aktDate.AddYears(-1), myCalcData.prevYear.dataArray[i]);
                }
                else
                {
                    myCalcData.prevYear.dataArray[i] = 0;
                }
            }

            valsFlag = false;
            // The current year is scanned backwards, so trailing days after the last positive
            // value stay 0. In the running sum below, they hold the total flat at its last value.
            for (int i = myCalcData.Size - 1; i >= 0; --i)
            {
                if (myCalcData.consumption.dataArray[i] > 0) valsFlag = true;

                if (valsFlag)
                {
                    aktDate = _date.AddDays(i);
                    myCalcData.consumption.dataArray[i] = calculatePrice(_rateinfo, aktDate, myCalcData.consumption.dataArray[i]);
                }
                else
                {
                    myCalcData.consumption.dataArray[i] = 0;
                }
            }

            // sum up the daily values
            double sumPrev = 0;
            double sumCons = 0;
            // After this loop both arrays are cumulative, and each slot holds the total from the
            // start of the period up to that day.
            for (int i = 0; i < myCalcData.Size; ++i)
            {
                sumPrev += myCalcData.prevYear.dataArray[i];
                sumCons += myCalcData.consumption.dataArray[i];
                myCalcData.prevYear.dataArray[i] = sumPrev;
                myCalcData.consumption.dataArray[i] = sumCons;
            }
        }

        // Methode zur berechnende ergebnis 

        private double calculateForecast(CEnergyData _energyData, ref double _constumptionPerDay, ref double fx0, ref double f0)
        {
            // 1. suche start index  
            // 2. setze Wert für _constumptionPerDay 
            // 3. berechne forecast

            double sumXY = 0;
            // Fits a least-squares line y = a + b·x over the days whose raw cumulative reading is
            // positive. Here x is the 1-based day number and y is the cumulative value from
            // myCalcData. Example: the points (1,2), (2,4) and (3,6) give sumX 6, sumX2 14, sumY
            // 12, sumXY 28 and means 2 and 4. That yields b = (28 − 24)/(14 − 12) = 2 and a = 4 −
            // 2·2 = 0.
            double sumX = 0;
            double sumY = 0;
            double sumX2 = 0;
            double xMean = 0; 
            double yMean = 0; 

            double b = 1;
            double a = 0;

            int l = 0;
            int start = 0;

            // The raw _energyData decides which days count, but the values come from myCalcData,
            // so calculateData must run first.
            for (int i = 1; i <= myCalcData.Size; i++)
            {
                if (_energyData.consumption.dataArray[i - 1] > 0)
                {
                    if (start == 0) start = i - 1;
                    l++;

                    sumX += i;
                    sumX2 += i * i;

                    sumY += myCalcData.consumption.dataArray[i - 1];
                    sumXY += i * myCalcData.consumption.dataArray[i - 1];
                }
            }

            try
            { 
                if (l > 0)
                {
                    if ((start + l) > 2)
                    {
                        // Takes the change in the cumulative value from the first counted day to
                        // the slot before the last counted one and divides it by the number of
                        // counted days. drawGraph shows this value in the consumption legend.
                        _constumptionPerDay = (myCalcData.consumption.dataArray[start + l - 2] - myCalcData.consumption.dataArray[start]) / l;
                    }

                    xMean = sumX / l; // berechnet Mittelwert von x
                    yMean = sumY / l; // berechnet Mittelwert von y
                }

                try
                {
                    // With fewer than two counted days, both numerator and denominator are 0. The
                    // double division then gives NaN instead of throwing, and NaN flows into a, b
                    // and the return value.
                    b = (sumXY - xMean * sumY) / (sumX2 - xMean * sumX);
                    a = yMean - b * xMean;
                }
                catch
                {
                    CLog.logInfo("exception on calculateForecast [a] [b]");
                }
                // fx0 is the line's value at x = 0 and f0 is the x where the line crosses zero;
                // drawGraph starts the forecast line from these two values.
                fx0 = a;
                f0 = -a/ b;

                return a + b * myCalcData.Size; // formel kalcilieren für an den letzen stelle der messung
            }
            catch
            {
                CLog.logInfo("exception on calculateForecast");
                return 0;
            }
        }

        /// <summary>
        /// The order of steps matters. Due rate changes are applied before pricing, and
        /// calculateData fills myCalcData before the forecast reads it. calculate must also set
        /// myFactor and myScaleY before drawLegend and the scale below use them. The axis range is
        /// the largest of the current total, last period's price or consumption, and the forecast.
        /// When _visible is false nothing is drawn, but the broadcasts are still sent. Any
        /// exception ends the whole method with a logged message.
        /// </summary>
        public void drawGraph(DateTime _date, CEnergyData _energyData, CEnergyRateInformation _rateinfo, bool _visible)
        {
            double consumFuture = 0;
            double pZero = 0;
            double fxZero = 0;

            try
            {
                checkChangeCharge(_rateinfo);

                calculateData(_date, _energyData, _rateinfo);

                double maxVal = myCalcData.MaxConsumption;
                if (_rateinfo.PriceMode)
                {
                    if (_rateinfo.PreviousPrice > maxVal) maxVal = _rateinfo.PreviousPrice;
                }
                else
                {
                    if (_rateinfo.PreviousConsumption > maxVal) maxVal = _rateinfo.PreviousConsumption;
                }
                double forecastValue = calculateForecast(_energyData, ref consumFuture, ref fxZero, ref pZero);
                if (forecastValue > maxVal)
                {
                    maxVal = forecastValue;
                }
                calculate(maxVal);
                string unit = "";
                if (_rateinfo.PriceMode)
                {
                    unit = _rateinfo.Currency;
                }
                else
                {
                    unit = _rateinfo.Unit;
                }
                if (_visible)
                {
                    drawLegend(_date, _energyData, unit);
                    clearGraph();

                    // Horizontal distance per day slot: the plot width divided by the number of
                    // slots.
                    double stepX = (double)myChartData.myWidth / _energyData.Size;
                    // Pixels per value unit, chosen so that the top Y tick value (count − 1) ×
                    // myFactor × myScaleY lands on the plot's top edge. Example: height 200, 5
                    // ticks, factor 100 and step 4 give 200 / 1600 = 0.125.
                    double scaleY = myChartData.myHeight / ((myYTickList.Count - 1) * myFactor * myScaleY);

                    // consumption
                    SolidColorBrush brushConsumption = new SolidColorBrush(txtConsumption._fontColor);
                    // Canvas Y grows downward, so a value v is drawn at myTop + myHeight − v ×
                    // scaleY.
                    double posY = myChartData.myTop + myChartData.myHeight - myCalcData.consumption.dataArray[0] * scaleY;
                    try
                    {
                        for (int i = 1; i < _energyData.Size; i++)
                        {
                            // A day whose raw reading is 0 gets no segment. posY keeps the last
                            // drawn height, so the next segment starts from that height at the
                            // previous day's x position.
                            if (_energyData.consumption.dataArray[i] != 0)
                            {
                                Line line = new Line();
                                line.X1 = myChartData.myLeft + (i - 1) * stepX;
                                line.Y1 = posY;
                                posY = myChartData.myTop + myChartData.myHeight - myCalcData.consumption.dataArray[i] * scaleY;
                                line.X2 = myChartData.myLeft + i * stepX;
                                line.Y2 = posY;
                                line.StrokeThickness = 2;
                                line.Stroke = brushConsumption;
                                myDisplay.Children.Add(line);
                                myGraph.Add(line);
                            }
                        }
                    }
                    catch
                    {
                        CLog.logInfo("Graph Verbrauch konnte nicht gezeichnet werden ");
                    }

                    // forecast
                    try
                    {
                        SolidColorBrush brushForecast = new SolidColorBrush(txtForecast._fontColor);
                        Line lineForecast = new Line();
                        // The forecast line runs from the fitted line's zero crossing, clamped to
                        // day 0, at height fxZero, to the right edge at the forecast value. A
                        // negative intercept is drawn at height 1.
                        if (pZero < 0) pZero = 0;
                        lineForecast.X1 = myChartData.myLeft + pZero * stepX;
                        if (fxZero < 0) fxZero = 1;
                        lineForecast.Y1 = myChartData.myTop + myChartData.myHeight - fxZero * scaleY;
                        lineForecast.X2 = myChartData.myLeft + myChartData.myWidth;
                        lineForecast.Y2 = myChartData.myTop + myChartData.myHeight - forecastValue * scaleY;
                        lineForecast.StrokeThickness = 1;
                        lineForecast.Stroke = brushForecast;
                        myDisplay.Children.Add(lineForecast);
                        myGraph.Add(lineForecast);
                    }
                    catch
                    {
                        CLog.logInfo("Graph Prognose konnte nicht gezeichnet werden ");
                    }

                    // payment
                    try
                    {
                        SolidColorBrush brushPayment = new SolidColorBrush(txtPayment._fontColor);
                        Line linePayment = new Line();
                        // The payment line is a straight ramp from 0 at the left edge to last
                        // period's price or consumption at the right edge.
                        linePayment.X1 = myChartData.myLeft;
                        linePayment.Y1 = myChartData.myTop + myChartData.myHeight;
                        linePayment.X2 = myChartData.myLeft + myChartData.myWidth;
                        if (_rateinfo.PriceMode)
                        {
                            linePayment.Y2 = myChartData.myTop + myChartData.myHeight - _rateinfo.PreviousPrice * scaleY;
                        }
                        else
                        {
                            linePayment.Y2 = myChartData.myTop + myChartData.myHeight - _rateinfo.PreviousConsumption * scaleY;
                        }
                        linePayment.StrokeThickness = 1;
                        linePayment.Stroke = brushPayment;
                        myDisplay.Children.Add(linePayment);
                        myGraph.Add(linePayment);
                    }
                    catch
                    {
                        CLog.logInfo("Graph Vorauszahlung konnte nicht gezeichnet werden ");
                    }

                    if (_rateinfo.PriceMode)
                    {
                        // In price mode all three legends show amounts in the currency. Otherwise
                        // they show the unit, and the payment legend uses the last-consumption
                        // caption.
                        txtPayment._text = CTranslate.translate("#info_payment") + ": " + _rateinfo.PreviousPrice.ToString("0.00") + " " + _rateinfo.Currency;
                        txtForecast._text = CTranslate.translate("#info_forecast") + ": " + forecastValue.ToString("0.00") + " " + _rateinfo.Currency;
                        txtConsumption._text = CTranslate.translate("#info_consumption") + ": " + consumFuture.ToString("0.00") + " " + _rateinfo.Currency + " " + CTranslate.translate("#info_consumption_post");
                    }
                    else
                    {

                        txtPayment._text = CTranslate.translate("#info_last_consumption") + ": " + _rateinfo.PreviousConsumption.ToString("0.00") + " " + _rateinfo.Unit;
                        txtForecast._text = CTranslate.translate("#info_forecast") + ": " + forecastValue.ToString("0.00") + " " + _rateinfo.Unit;
                        txtConsumption._text = CTranslate.translate("#info_consumption") + ": " + consumFuture.ToString("0.00") + " " + _rateinfo.Unit + " " + CTranslate.translate("#info_consumption_post");
                    }
                }

                // send Broadcast  
                string baseKey = "1-5_" + _rateinfo.ID + "_";
                // These values are sent whether or not the chart is visible, under keys made from
                // the module prefix and the rate ID, such as 1-5_<ID>_Unit.
                CQuadEnvironment._item.sendBroadcast(baseKey + "Unit", _rateinfo.Unit);
                CQuadEnvironment._item.sendBroadcast(baseKey + "UpperThreshold", _rateinfo.UpperThreshold.ToString());
                CQuadEnvironment._item.sendBroadcast(baseKey + "LowerThreshold", _rateinfo.LowerThreshold.ToString());

                // When the archive holds valid previous-year data, the comparison values come from
                // getMaxCompare. Otherwise the previous consumption stored in the rate information
                // and the raw maximum are used.
                if (_energyData.PrevYearValid)
                { 
                    // calc values with archive data
                    double maxPrev = 0;
                    double maxCons = 0;
                    _energyData.getMaxCompare(ref maxPrev, ref maxCons);
                    CQuadEnvironment._item.sendBroadcast(baseKey + "PrevYear", maxPrev.ToString());
                    CQuadEnvironment._item.sendBroadcast(baseKey + "Consumption", maxCons.ToString());// assumed consumpt. over 12 months
                }
                else
                {
                    // calc values with old billing system
                    CQuadEnvironment._item.sendBroadcast(baseKey + "PrevYear", _rateinfo.PreviousConsumption.ToString());
                    CQuadEnvironment._item.sendBroadcast(baseKey + "Consumption", _energyData.MaxConsumption.ToString());// assumed consumpt. over 12 months
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.Message);
            }
        }

        /// <summary>
        /// Removes only the lines this chart added, leaving labels and other canvas children in
        /// place.
        /// </summary>
        public void clearGraph()
        {
            foreach (Line l in myGraph)
            {
                myDisplay.Children.Remove(l);
            }
            myGraph.Clear();
        }
    }
}
