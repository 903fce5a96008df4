using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using dalnetix;
using prileto_quad_energy;
using Xunit;

namespace QuadClient.Tests.Energy
{
    // The energy quads (006): the chart quad 1-4 as the client drives it (design, project and user data, run), its
    // archive reading and drawing maths, and the traffic light of the tendency quad 1-5 fed by the chart's broadcasts.
    // Their classes hold WPF types: WpfShim lets them load; what they would show on screen is checked by reading.
    public class EnergyQuadTests : IDisposable
    {
        static EnergyQuadTests() { WpfShim.Init(); }
        /// <summary>
        /// For reading and setting the private fields of the quads and their parts.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// The environment is one static object shared by all tests. Its callbacks are set for each
        /// test and cleared again in Dispose, so none reaches another test.
        /// </summary>
        static readonly CQuadEnvironment env = CQuadEnvironment._item;
        readonly List<string> asked = new List<string>();
        readonly Dictionary<string, string> sent = new Dictionary<string, string>();
        double[] readings = new double[0];

        // the home server's archive (CQuadEnvironment.getArchiv): one row a day, "max" is the meter reading of that day
        public EnergyQuadTests()
        {
            // Each request is recorded as "key start size count" and answered at once, within the
            // call, with one item and then _onDone.
            env.cbGetArchiv = (_start, _size, _count, _keys, _prec, _onItem, _onDone) => {
                asked.Add(_keys[0] + " " + _start.ToString("yyyy-MM-dd") + " " + _size + " " + _count);
                double[] max = new double[_count];
                // Rows beyond readings stay 0, the same as a day without a reading. The other
                // arrays are all 0.
                for (int i = 0; i < readings.Length && i < _count; i++) max[i] = readings[i];
                _onItem(_keys[0], new int[_count], new double[_count], new double[_count], max);
                _onDone();
            };
            env.cbSendBroadcast = (_key, _value) => sent[_key] = _value;
        }

        public void Dispose()
        {
            env.cbGetArchiv = null;
            env.cbSendBroadcast = null;
            env.cbUploadUserDef = null;
        }

        /// <summary>
        /// Private instance fields by name. A wrong name makes GetField return null and the call
        /// throw.
        /// </summary>
        static object Get(object _obj, string _field) { return _obj.GetType().GetField(_field, Private).GetValue(_obj); }
        static void Set(object _obj, string _field, object _value) { _obj.GetType().GetField(_field, Private).SetValue(_obj, _value); }

        [Fact]
        public void ChartDesign_GivesGraphAreaTicksAndLegends()
        {
            CEnergyChartData chart = null;
            using (XmlReader xml = XmlReader.Create(Repo.Sample("plugins/energygraph/design_1/design.xml")))
            {
                // Every element named chart makes a new chart, so the last one in the design is
                // kept.
                while (xml.Read())   // as CQuadEnergyGraphics.onDesignData walks its design
                    if (xml.NodeType == XmlNodeType.Element && xml.Name == "chart") chart = new CEnergyChartData(xml);
            }

            Assert.Equal(new[] { 50, 138, 360, 180 }, new[] { chart.myLeft, chart.myTop, chart.myWidth, chart.myHeight });
            Assert.Equal(new CEnergyData().Size, chart.myWidth);   // one pixel a day slot
            Assert.Equal(5, chart.myXTickDataList.Count);          // every 2 months
            Assert.Equal(5, chart.myYTickDataList.Count);          // 0 .. 4 steps: calculate() keeps the maximum below 4 steps
            Assert.Equal("#60FF60", chart.txtConsumptionData.Color);  // the line takes its legend's colour
            Assert.NotNull(chart.txtForecastData);
            Assert.NotNull(chart.txtPaymentData);
            Assert.NotNull(chart.txtUnitData);
            Assert.NotNull(chart.txtFactorData);
        }

        // The client's calls on the chart quad (CQuads.createPlugins, CPanelQuad), its user data with a price change that
        // has come: the archive is asked for the billing year and the one before, the tariff moves on and is saved with
        // the history of the user data, and the traffic light gets the thresholds and, with no archive values yet, last
        // year's consumption from the user data.
        [Fact]
        public void ChartQuad_ReadsItsBillingYears_MovesAPassedPriceChangeIntoTheSavedHistory_AndTellsTheTrafficLight()
        {
            // The user data is written in the quad's own culture, so 96.5 and the dates come back
            // as the quad reads them.
            CultureInfo c = CQuadEnergyGraphics.CultureInfo;
            // The price change was yesterday, so it has already come. before is the end date of
            // the history entry that is already there.
            DateTime change = DateTime.Today.AddDays(-1), before = new DateTime(2023, 2, 14, 23, 59, 0);
            string userdef = string.Format(c, "<userdef><module id='Gas' billing_date='15.02.2024' base_charge='{0}' price_per_unit='{1}' tax='19' " +
                "next_ppu='{2}' change_ppu='{3:dd.MM.yyyy}' previous_consumption='1200' lower_threshold='3' upper_threshold='8'>" +
                "<history validto_date='{4}' base_charge='{0}' price_per_unit='{5}' tax='19'/></module></userdef>", 96.5, 0.25, 0.3, change, before, 0.2);
            byte[] saved = null;
            // Only an upload for quad 506 is kept.
            env.cbUploadUserDef = (_id, _data) => saved = _id == 506 ? _data : null;

            CQuadEnergyGraphics quad = new CQuadEnergyGraphics();
            quad.init(506, "Energy");
            quad.onDesignData(File.ReadAllBytes(Repo.Sample("plugins/energygraph/design_1/design.xml")));
            quad.onProjectData(File.ReadAllBytes(Repo.Sample("quadconfig/plugins/1-4_506.xml")));   // gas 7001, power 7003
            quad.onUserDefData(System.Text.Encoding.UTF8.GetBytes(userdef));
            quad.run(null);

            // The billing year starts on 15 February of this year, or of last year if today is on
            // or before that day. The archive is asked from one year before that start.
            DateTime billing = new DateTime(DateTime.Today.Year, 2, 15);
            if (DateTime.Today <= billing) billing = billing.AddYears(-1);
            Assert.Equal(new[] { "7001 " + billing.AddYears(-1).ToString("yyyy-MM-dd") + " 1440 732" }, asked);  // power has no user data yet

            Assert.NotNull(saved);   // the change was saved at once
            XElement gas;
            using (XmlReader xml = XmlReader.Create(new MemoryStream(saved)))
            {
                xml.MoveToContent();
                gas = ((XElement)XNode.ReadFrom(xml)).Element("module");
            }
            // The next price 0.3 has become the price, and next_ppu is cleared to 0.
            Assert.Equal(new[] { 0.3, 0 }, new[] { double.Parse((string)gas.Attribute("price_per_unit"), c), double.Parse((string)gas.Attribute("next_ppu"), c) });
            Assert.Equal("31.12.9999", (string)gas.Attribute("change_ppu"));
            // The old price 0.25 joins the history after the 0.2 entry. It is valid until one
            // minute before the change.
            Assert.Equal(new[] { before + " 0.2", change.AddMinutes(-1) + " 0.25" },
                gas.Elements("history").Select(h => DateTime.Parse((string)h.Attribute("validto_date"), c) + " "
                    + double.Parse((string)h.Attribute("price_per_unit"), c).ToString(CultureInfo.InvariantCulture)));

            Assert.Equal(new[] { "kWh", "3", "8", "1200", "1" }, new[] { "Unit", "LowerThreshold", "UpperThreshold", "PrevYear", "Consumption" }
                .Select(k => sent["1-5_G_" + k]));
        }

        // The archive's answer for a billing year from 1 March 2021 (the year before and this one have 365 days): the meter
        // readings become cumulative consumption per day slot, 365 days squeezed into 360, a day without a reading counts
        // from the one before. The chart compares both years on the last day read, and draws its forecast through them.
        [Fact]
        public void ArchiveAnswer_GivesDaySlotsOfBothYears_TheComparisonAndTheForecastInUnitsAndMoney()
        {
            // Indexes 0..365 are last year's 366 readings, from 1000 up to 1000 + 10 * 365 = 4650.
            // This year continues from 4650, so its slot 0 is 4662 - 4650 = 12.
            readings = new double[365 + 61];
            for (int i = 0; i <= 365; i++) readings[i] = 1000 + 10 * i;        // last year: 10 a day
            for (int i = 1; i <= 60; i++) readings[365 + i] = 4650 + 12 * i;   // this year: 12 a day, 60 days so far
            // Without a reading on that day the sum still reaches 3650 (4650 - 1000) at slot 359.
            readings[100] = 0;                                                 // no reading that day
            CEnergyGraphItem item = new CEnergyGraphItem { ArchiveID = 7001 };
            CEnergyGraphItem drawn = null;
            item.onDrawGraph = _item => drawn = _item;

            item.ReadArchive(new DateTime(2021, 3, 1));

            // The request starts one year before the billing year that was read.
            Assert.Equal(new[] { "7001 2020-03-01 1440 732" }, asked);
            Assert.Same(item, drawn);
            CEnergyData data = item.data;
            Assert.True(data.PrevYearValid);
            double squeezed = 1 / 61.0 + 1 / 121.0 + 1 / 181.0 + 1 / 241.0 + 1 / 301.0;   // days 61, 122, ..: spread over the slots before
            Assert.Equal(new[] { 10 * (1 + squeezed), 600 * (1 + squeezed), 3650 },
                new[] { data.prevYear.dataArray[0], data.prevYear.dataArray[59], data.prevYear.dataArray[359] }, new Near());
            // 60 days at 12 give 720 at slot 59. Slot 60 is not read yet, so it is 0.
            Assert.Equal(new[] { 12.0, 720, 0 }, new[] { data.consumption.dataArray[0], data.consumption.dataArray[59], data.consumption.dataArray[60] });

            // A chart without its WPF parts: only the calculation and the broadcasts are used.
            CEnergyChart chart = new CEnergyChart(null, null, null);
            CEnergyRateInformation rate = item.RateInfo;
            rate.ID = "G";
            chart.drawGraph(new DateTime(2021, 3, 1), data, rate, false);
            // Last year's value is taken at slot 59, the last day read this year, next to this
            // year's 720.
            Assert.Equal(new[] { data.prevYear.dataArray[59].ToString(), "720" }, new[] { sent["1-5_G_PrevYear"], sent["1-5_G_Consumption"] });
            // 12 a day over 360 slots gives 4320.
            Assert.Equal(12 * 360, Forecast(chart, data), 6);           // the straight line through the days read, at day 360

            rate.PriceMode = true;
            rate.PricePerUnit = 0.5;
            rate.NextPricePerUnit = 1;
            rate.ChangePricePerUnit = DateTime.Today;                   // the new price holds from today
            rate.BaseCharge = 36;                                       // a tenth a day
            rate.Tax = 10;
            chart.drawGraph(new DateTime(2021, 3, 1), data, rate, false);
            Assert.Equal(13.31 * 360, Forecast(chart, data), 6);        // (12 * 1 + 0.1) * 1.1 a day
        }

        class Near : IEqualityComparer<double>
        {
            /// <summary>
            /// The tolerance absorbs the rounding in the squeezed sums. A constant hash leaves
            /// every comparison to Equals.
            /// </summary>
            public bool Equals(double _a, double _b) { return Math.Abs(_a - _b) < 1e-9; }
            public int GetHashCode(double _a) { return 0; }
        }

        // drawGraph's forecast (calculateForecast on the values drawGraph has just calculated), which it writes to its legend
        static double Forecast(CEnergyChart _chart, CEnergyData _data)
        {
            // Private, so it is called through reflection. The result is unboxed to a double.
            return (double)typeof(CEnergyChart).GetMethod("calculateForecast", Private).Invoke(_chart, new object[] { _data, 0.0, 0.0, 0.0 });
        }

        // The tendency quad's gas sign (as show() makes it, its WPF parts left empty) fed with the chart's broadcasts:
        // green below 100 - lower threshold %, red above 100 + upper threshold %, yellow between.
        [Fact]
        public void TrafficLight_TurnsByTheThresholdsOfTheChartsBroadcasts()
        {
            CQuadEnergyTendency quad = new CQuadEnergyTendency();
            quad.onDesignData(File.ReadAllBytes(Repo.Sample("plugins/energytendency/design_1/design.xml")));
            quad.onProjectData(File.ReadAllBytes(Repo.Sample("quadconfig/plugins/1-5_516.xml")));
            // The sample project turns the gas sign on.
            Assert.True((bool)Get(quad, "gasEnabled"));
            CEnergyTendency sign = new CEnergyTendency((CEnergyTendencyData)Get(quad, "energyTendencyData"));
            // The parts are made without their constructors. Only the fields the sign writes
            // (_icon, _text, the slider's state and position) are read back.
            foreach (string icon in new[] { "SignTopIcon", "SignMiddleIcon", "SignBottomIcon" })
                Set(sign, icon, FormatterServices.GetUninitializedObject(typeof(CIconVector)));
            foreach (string text in new[] { "Text2", "Text4" })
            {
                CText t = (CText)FormatterServices.GetUninitializedObject(typeof(CText));
                Set(t, "myTextBlock", Activator.CreateInstance(typeof(CText).GetField("myTextBlock", Private).FieldType));
                Set(sign, text, t);
            }
            CSlider slider = new CSlider(null);
            Set(sign, "Slider", slider);
            Set(quad, "energyGas", sign);
            Func<string> light = () => string.Join(" ", new[] { "SignTopIcon", "SignMiddleIcon", "SignBottomIcon" }
                .Select(f => ((CIconVector)Get(sign, f))._icon)) + " " + slider.State + " " + slider.Position + " " + ((CText)Get(sign, "Text4"))._text;

            // The thresholds and last year's value come first. Each consumption broadcast then
            // updates the sign.
            foreach (string[] b in new[] { new[] { "Unit", "kWh" }, new[] { "LowerThreshold", "3" }, new[] { "UpperThreshold", "8" }, new[] { "PrevYear", "1000" } })
                quad.onBroadcast("1-5_G_" + b[0], b[1]);
            quad.onBroadcast("1-5_G_Consumption", "960");
            // 960 of 1000 is 96%, below 100 - 3 = 97, so the light is green and the slider stands
            // at 96.
            Assert.Equal("1-5_gray.xaml 1-5_gray.xaml 1-5_green.xaml green 96 960 kWh [96%]", light());
            Assert.Equal("1000 kWh [100%]", ((CText)Get(sign, "Text2"))._text);
            quad.onBroadcast("1-5_G_Consumption", "1080");
            // 1080 is 108%, not above 100 + 8, so the light is yellow. The slider stops at 100.
            Assert.Equal("1-5_gray.xaml 1-5_yellow.xaml 1-5_gray.xaml yellow 100 1080 kWh [108%]", light());
            quad.onBroadcast("1-5_G_Consumption", "1081");
            // 1081 is 108.1%, above 108, so the light is red. The text still shows 108%.
            Assert.Equal("1-5_red.xaml 1-5_gray.xaml 1-5_gray.xaml red 100 1081 kWh [108%]", light());
            quad.onBroadcast("1-5_W_Consumption", "5000");   // no water sign: nothing changes
            Assert.Equal("1-5_red.xaml 1-5_gray.xaml 1-5_gray.xaml red 100 1081 kWh [108%]", light());
            quad.onBroadcast("1-5_G_PrevYear", "0");   // a first year: nothing to compare with
            // With no last year, all three lights are gray and the slider goes to 0.
            Assert.Equal("1-5_gray.xaml 1-5_gray.xaml 1-5_gray.xaml green 0 1081 kWh [0%]", light());
        }
    }
}
