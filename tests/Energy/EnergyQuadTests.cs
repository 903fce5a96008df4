using System;
using System.IO;
using System.Xml;
using prileto_quad_energy;
using Xunit;

namespace QuadClient.Tests.Energy
{
    // The energy quads (006) as far as Mono loads them. CQuadEnergyGraphics, CQuadEnergyTendency, CEnergyGraphItem,
    // CEnergyChart, CEnergyTendency and CSlider hold WPF types (Canvas, Line) and do not load here: the archive days,
    // the billing-year window, the forecast, the price and the traffic light's thresholds are checked by reading.
    // Here: the sample packages' designs as both quads' onDesignData read them, and the values the chart hands the
    // traffic light (drawGraph: CEnergyData.getMaxCompare -> 1-5_<ID>_PrevYear / _Consumption).
    public class EnergyQuadTests
    {
        static string Design(string _package)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "QuadClient.sln"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "samples", "plugins", _package, "design_1", "design.xml");
        }

        [Fact]
        public void ChartDesign_GivesGraphAreaTicksAndLegends_AndLeavesTheDialogToTheQuad()
        {
            CEnergyChartData chart = null;
            bool popupSeen = false;
            using (XmlReader xml = XmlReader.Create(Design("energygraph")))
            {
                xml.MoveToContent();
                while (xml.Read())   // as CQuadEnergyGraphics.onDesignData walks its design
                {
                    if (xml.NodeType != XmlNodeType.Element) continue;
                    if (xml.Name == "chart") chart = new CEnergyChartData(xml);
                    if (xml.Name == "popup_config") popupSeen = true;
                }
            }

            Assert.True(popupSeen);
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

        [Fact]
        public void TendencyDesign_GivesEachSignItsLightsTextsAndSlider()
        {
            CEnergyTendencyData sign = null;
            using (XmlReader xml = XmlReader.Create(Design("energytendency")))
            {
                while (xml.Read())
                    if (xml.NodeType == XmlNodeType.Element && xml.Name == "energy_sign")
                        sign = new CEnergyTendencyData(xml);
            }

            Assert.Equal(new[] { "1-5_red.xaml", "1-5_yellow.xaml", "1-5_green.xaml", "1-5_gray.xaml" },
                         new[] { sign.myTopIcon, sign.myMiddleIcon, sign.myBottomIcon, sign.myGrayIcon });
            Assert.NotNull(sign.myText2Data);   // RefreshDisplay writes last year's value and
            Assert.NotNull(sign.myText4Data);   // the consumption so far into these two
            Assert.Equal("%", sign.mySliderData.myUnit);
            Assert.NotNull(sign.mySliderData.myForegroundRedIconData);
            Assert.NotNull(sign.mySliderData.myTextValueData);
        }

        [Fact]
        public void TrafficLightCompares_ThisYearSoFar_WithLastYearOnTheSameDay()
        {
            CEnergyData data = new CEnergyData();
            for (int i = 0; i < data.Size; i++)
            {
                data.prevYear.dataArray[i] = 10 * (i + 1);           // cumulative, the whole previous year
                if (i < 100) data.consumption.dataArray[i] = 9 * (i + 1);   // cumulative up to today (day 99)
            }
            double prev = 0, now = 0;

            data.getMaxCompare(ref prev, ref now);

            Assert.Equal(1000, prev);
            Assert.Equal(900, now);
            Assert.Equal(900, data.MaxConsumption);

            data.Init();
            data.getMaxCompare(ref prev, ref now);
            Assert.Equal(0, now);
            Assert.Equal(1, data.MaxConsumption);   // the chart's y scale starts at 1, not 0
        }
    }
}
