using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using prileto_quad_weather;
using Xunit;

namespace QuadClient.Tests.WeatherStation
{
    // The weather station quad (007): its project data as config plug-in 1-2 writes it, its design, its values' formats.
    // CQuadWeatherStation itself is WPF (does not load under Mono); its data classes are read here as it reads them.
    public class WeatherStationTests
    {

        // the quad's onProjectData: each <station_item> becomes a CStationItemContent
        static List<CStationItemContent> Stations(XmlReader xml)
        {
            List<CStationItemContent> list = new List<CStationItemContent>();
            while (xml.ReadToFollowing("station_item")) list.Add(new CStationItemContent(xml));
            return list;
        }

        static List<CStationItemContent> Stations(string project)
        {
            return Stations(XmlReader.Create(new StringReader(project)));
        }

        [Fact]
        public void ReadsTheStationsConfigPluginWrote()
        {
            List<CStationItemContent> stations = Stations(XmlReader.Create(Repo.Sample("quadconfig/plugins/1-2_507.xml")));
            Assert.Equal(new[] { "Aussen", "Wind", "Regen", "Luftdruck", "Helligkeit", "Temperatur", "Feuchte" },
                stations.ConvertAll(s => s.Caption));
            CStationItemContent wind = stations[1];
            Assert.Equal((int)CQuadWeatherConst.TYPE.EXTEND_3, wind.ContentType);
            Assert.Equal("sun.xaml", wind.Icon);
            // Values keep the order of their <value> elements, here speed, direction and storm.
            Assert.Equal(new[] { 9020, 9021, 9022 }, wind.myValueList.ConvertAll(v => v.DPT));
            Assert.Equal(new[] { "Geschwindigkeit", "Richtung", "Sturm" }, wind.myValueList.ConvertAll(v => v.Title));
            Assert.Equal(new[] { "m/s", "", "" }, wind.myValueList.ConvertAll(v => v.Unit));
            Assert.Equal((int)CQuadWeatherConst.TYPE.BASIC, stations[2].ContentType);
        }

        [Fact]
        public void FormatsEachValuePerItsFormatWhenItsTagChanges()
        {
            List<CStationItemContent> stations = Stations("<project><station_item caption='A'><value dpt='1' format='0'/><value dpt='2' format='0.0'/>"
                + "<value dpt='3' format='0.000'/></station_item><station_item caption='B'><value dpt='4' format='0.00'/><value dpt='5' format='BOOLEAN'/>"
                + "<value dpt='6' format='TEXT'/></station_item></project>");
            List<CStationItemValue> values = new List<CStationItemValue>(stations[0].myValueList);
            values.AddRange(stations[1].myValueList);
            // With de-DE the decimal separator is a comma. The culture is set back in finally so
            // that later tests, which run one after another, see the original.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // With 12.3456, "0" gives 12, "0.000" rounds to 12,346 and "0.00" to 12,35.
                // BOOLEAN turns the nonzero number into KEY_ON, and TEXT shows the string
                // argument.
                foreach (CStationItemValue v in values) v.onDPTChanged(v.DPT, 12.3456, "NW");
                Assert.Equal(new[] { "12", "12,3", "12,346", "12,35", CQuadWeatherConst.KEY_ON, "NW" }, values.ConvertAll(v => v.DPTValue));
                // For BOOLEAN, 0 gives KEY_OFF. For TEXT, a null string is shown as "".
                values[4].onDPTChanged(5, 0, null);
                values[5].onDPTChanged(6, 0, null);
                Assert.Equal(CQuadWeatherConst.KEY_OFF, values[4].DPTValue);
                Assert.Equal("", values[5].DPTValue);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        // a tile shows one to three values; the quad skips a station item it cannot read and reads on
        [Theory]
        [InlineData("<station_item caption='A'/>")]
        [InlineData("<station_item caption='A'><value dpt='1'/><value dpt='2'/><value dpt='3'/><value dpt='4'/></station_item>")]
        [InlineData("<station_item caption='A'><value dpt='x'/></station_item>")]
        public void RefusesAStationItemWithoutOneToThreeReadableValues(string item)
        {
            XmlReader xml = XmlReader.Create(new StringReader("<project>" + item + "</project>"));
            xml.ReadToFollowing("station_item");
            // No values, four values and a non-numeric dpt each end in a FormatException or a type
            // derived from it.
            Assert.ThrowsAny<FormatException>(() => new CStationItemContent(xml));
        }

        [Fact]
        public void ReadsTheTileDesignPerValueCount()
        {
            XmlReader xml = XmlReader.Create(Repo.Sample("plugins/weatherstation/design_1/design.xml"));
            xml.ReadToFollowing("station_item");
            CStationItemData data = new CStationItemData(xml);
            // The first index picks the layout for one, two or three values, and the second picks
            // the value within it. In the one-value layout the value has no title.
            Assert.Equal("1-2_tile.xaml", data.Background._icon);
            Assert.Null(data.Icon._icon);
            Assert.Null(data.Titles[0][0]);
            Assert.Equal(28, data.Values[0][0].Size);
            Assert.Equal(50, data.Units[1][1].Top);
            Assert.Equal(58, data.Titles[2][2].Top);
            // The design reader stops on the <station_item> it was given, so a caller moves on
            // with Read and MoveToContent to the next element, here <scroll>.
            Assert.Equal("station_item", xml.Name);
            xml.Read();
            xml.MoveToContent();
            Assert.Equal("scroll", xml.Name);
        }
    }
}
