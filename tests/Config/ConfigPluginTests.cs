/*
 * Drives each config plug-in the way the ConfigHost program does and checks what it saves,
 * validates, links and shows. The constructor puts sample objects, keyed by ID, into
 * CQConfig.FW.Objects and writes empty image files under one temporary root. Tests then take one
 * of two paths. RunSession writes a session document, runs Program.Main against a new project
 * folder and reads back the file the host saved. Open creates a CPluginSession directly, so a test
 * can call AddChild, SelectChild, Set, Validate and Save on it. Project gives every session its
 * own folder, so saved plug-in data never carries over between sessions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ConfigHost;
using de.welvavia.config_framework;
using Xunit;

namespace QuadClient.Tests.Config
{
    /// <summary> The config plug-ins as the configuration program's example drives them (ConfigHost). </summary>
    public class ConfigPluginTests
    {
        /// <summary>
        /// Root is static, so all test instances in one process share this folder; the GUID keeps
        /// separate runs apart.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "qc_config_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance for every test, so this constructor runs before each one.
        /// Assigning by ID overwrites earlier entries rather than adding duplicates. The link tests
        /// show that plug-ins accept or refuse these IDs according to the object's kind.
        /// </summary>
        public ConfigPluginTests()
        {
            // Each object gets an ID, a second number and a name; the IDs are the values the
            // session inputs below link to.
            foreach (CHsBase o in new[] { new CHsBase(9010, 15001, "Licht"), new CHsBase(9011, 15001, "Temperatur"), new CHsBase(9012, 15002, "Feuchte"),
                new CHsBase(7001, 16000, "Gas"), new CHsBase(7100, 16100, "Kamera"), new CHsBase(7300, 16300, "Meldungen") })
                CQConfig.FW.Objects[o.ID] = o;
            // The icon files are written with no content under Root/images, which is the image
            // folder every session receives.
            foreach (string png in new[] { "Station/sun.png", "Standard/alarm.png" })
            {
                // The directory is taken from the full file path, so nested folders such as
                // Station exist before the file is written.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Root, "images/" + png)));
                File.WriteAllBytes(Path.Combine(Root, "images/" + png), new byte[0]);
            }
        }

        /// <summary>
        /// Returns a new subfolder path without creating it; each call yields a fresh GUID, so no
        /// two sessions share saved data.
        /// </summary>
        static string Project()
        {
            return Path.Combine(Root, Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Wraps input as the body of one plug-in element with the fixed id 7 and runs the host,
        /// which must return 0. The saved file is found at quadconfig/plugins/&lt;parent&gt;_7.xml
        /// under the project; for example, parent "1-4" gives 1-4_7.xml.
        /// </summary>
        static string RunSession(string project, Type plugin, string parent, string input)
        {
            // The same session.xml is overwritten on every call, so only the project folder
            // distinguishes runs.
            string session = Path.Combine(Root, "session.xml");
            File.WriteAllText(session, "<session lang='de'><plugin assembly='" + plugin.Assembly.Location + "' parent='" + parent + "' id='7' images='"
                + Path.Combine(Root, "images") + "'>" + input + "</plugin></session>");
            Assert.Equal(0, Program.Main(new[] { session, project }));
            // Reads the file as UTF-8, so the caller can compare it character for character with a
            // second save.
            return File.ReadAllText(Path.Combine(project, "quadconfig/plugins/" + parent + "_7.xml"), Encoding.UTF8);
        }

        /// <summary>
        /// Opens a plug-in in a new project without running the host, using language "de", the
        /// shared image folder and optional config text, and returns the open session.
        /// </summary>
        static CPluginSession Open(Type plugin, string parent, string config = null)
        {
            CPluginSession s = new CPluginSession(Project(), plugin.Assembly.Location, null, parent, 7);
            s.Open("de", config, Path.Combine(Root, "images"), parent);
            return s;
        }

        /// <summary>
        /// Each row gives the plug-in type, its parent ID, the host instructions (set member/value,
        /// child, drop object, config) and the expected body of &lt;project&gt;. An empty string
        /// means an empty &lt;project /&gt;, and null means the test body has its own assertion for
        /// that plug-in.
        /// </summary>
        [Theory]
        [InlineData(typeof(plugin_vWS.CConfigVWS), "1-6", "<set member='IPAddress' value='127.0.0.1'/>",
            "<login ipaddress=\"127.0.0.1\" receive_port=\"55554\" send_port=\"55555\" />")]
        [InlineData(typeof(plugin_mediaserver.CConfigUPnPMediaServer), "1-8", "", "")]
        [InlineData(typeof(plugin_energygraph.CConfigEnergyGraph), "1-4", "<child><set member='SourceType' value='#WATER'/><set member='Archive' value='7001'/></child><child/>",
            "<module idx=\"0\" type=\"#WATER\" archive=\"7001\" /><module idx=\"1\" type=\"#GAS\" archive=\"0\" />")]
        [InlineData(typeof(plugin_energytendency.CConfigEnergyTendency), "1-5", "<child><set member='SourceType' value='#POWER'/></child>",
            "<module idx=\"0\" type=\"#POWER\" />")]
        [InlineData(typeof(hs_config_feedReader.CConfigFeedReader), "1-13", "<config><icon caption='RSS' filename='rss.png'/></config><child><set member='Caption' value='News'/>"
            + "<set member='Url' value='http://127.0.0.1/feed.xml'/><set member='Icon' value='RSS'/><set member='Interval' value='15 min'/></child>",
            "<channel id=\"N\" interval=\"15\" url=\"http://127.0.0.1/feed.xml\" title=\"News\" icon=\"rss.png\" />")]
        [InlineData(typeof(kameraarchive_config.CKameraarchive), "0-7", "<drop object='7100'><set member='caption' value='Tor'/></drop>",
            "<archive><camarchiv id=\"N\" title=\"Tor\" archid=\"7100\" /></archive>")]
        [InlineData(typeof(plugin_Weatherstation.CWeatherStation), "1-2", "<child><set member='ValueCount' value='#2fach'/><set member='Name' value='Aussen'/>"
            + "<set member='Icon' value='sun.xaml'/><set member='Name' n='2' value='T'/><set member='Tag1' value='9011'/><set member='Unit' value='C'/>"
            + "<set member='Tag1' n='2' value='9012'/><set member='FormatString' n='2' value='0'/></child>",
            "<station_item caption=\"Aussen\" icon=\"sun.xaml\"><value title=\"T\" dpt=\"9011\" format=\"0.0\" unit=\"C\" />"
            + "<value title=\"#new_title\" dpt=\"9012\" format=\"0\" unit=\"\" /></station_item>")]
        [InlineData(typeof(kameras_config.CKameras), "0-2", "<child><set member='caption' value='Tor'/><set member='url' value='http://127.0.0.1/cam.jpg'/>"
            + "<set member='refresh' value='1000'/><set member='caption' n='2' value='Licht'/><set member='cmd' value='#0-2_cmd_set'/><set member='ko' value='9010'/>"
            + "<set member='value' value='1'/><set member='cmd' n='2' value='#0-2_cmd_toggle'/></child>",
            "<cam titel=\"Tor\" url=\"http://127.0.0.1/cam.jpg\" refresh=\"1000\" buttons=\"1\"><cmd pos=\"1\" text=\"Licht\" tag=\"9010\" op=\"set\" value=\"1\" /></cam>")]
        [InlineData(typeof(plugin_weatherforecast.CConfigWeatherForecast), "1-3", "<config><portal urlDratalix='http://127.0.0.1/p'/><server urlDratalix='http://127.0.0.1/w.xml'/></config>"
            + "<set member='PortalID' value='QC123456'/><set member='Interval' value='2 h'/><set member='WindSpeedUnit' value='kn'/><set member='IconSet' value='#1-3_iconSet_s1'/>", null)]
        [InlineData(typeof(diagramm_config.CDiagramm), "0-3", "<config><color caption='rot' key='1'/></config><set member='axis_count' value='#0-3_axis2_count'/>"
            + "<set member='yAxis2_minmax_enabled' value='1'/><set member='yAxis2_min' value='-5'/><set member='yAxis2_max' value='5'/><set member='reload_hour' value='2'/>"
            + "<child><set member='color' value='rot'/><set member='archiv_week' value='7001'/><set member='aktWert' value='9011'/></child>"
            + "<child><set member='caption' value='B'/><set member='axis' value='#0-3_axis2'/></child>", null)]
        [InlineData(typeof(plugin_mediarenderer.CConfigMediaRenderer), "1-9", "<set member='KO' value='9010'/>", "<ko id=\"9010\" />")]
        [InlineData(typeof(meldungsarchive_config.CMeldungsarchive), "0-4", "<set member='Reload' value='200'/><drop object='7300'>"
            + "<set member='Name' value='Alarme'/><set member='Icon' value='alarm.xaml'/></drop>",
            "<archive reload=\"200\"><msgarchiv id=\"N\" title=\"Alarme\" icon=\"alarm.xaml\" archid=\"7300\" /></archive>")]
        [InlineData(typeof(plugin_ajax.CAjax), "0-9", "<set member='startURL' value='http://127.0.0.1/'/><set member='Interval' value='1 h'/>",
            "<settings starturl=\"http://127.0.0.1/\" refresh=\"60\" />")]
        [InlineData(typeof(plugin_miele.CConfigMiele), "1-10", "<set member='IP' value='127.0.0.1'/><set member='Port' value='8080'/>",
            "<settings ip=\"127.0.0.1\" port=\"8080\" account=\"xgw2000\" password=\"xgw2000\" timeout=\"60\" multicastIP=\"239.255.68.139\" multicastPort=\"2810\" />")]
        public void Plugin_WritesTheProjectDataItsQuadReads_AndReadsItBack(Type plugin, string parent, string input, string expected)
        {
            // A new project per row, so the first save starts from no existing data.
            string project = Project();
            // The first run applies the row's instructions and saves.
            string saved = RunSession(project, plugin, parent, input);
            // Everything through the XML declaration is cut off, and the numeric id of channel,
            // camarchiv and msgarchiv elements becomes N, because the input does not fix those
            // ids; for example, <channel id="42" becomes <channel id="N". The intervals show the
            // unit conversion: "2 h" is saved as 120, "1 h" as refresh 60, and "15 min" as 15.
            string xml = Regex.Replace(saved.Substring(saved.IndexOf("?>") + 2), "(<(channel|camarchiv|msgarchiv) id=\")\\d+", "${1}N");
            // Two plug-ins get their own expected XML. For the forecast, the portal and server
            // URLs come from the config block and the icon set "#1-3_iconSet_s1" is saved as "s1".
            // For the chart, both axes are written with their reload spans, and only the set
            // archive and tag values are non-zero.
            if (plugin == typeof(plugin_weatherforecast.CConfigWeatherForecast))
                Assert.Equal("<project server=\"http://127.0.0.1/w.xml\" portalUrl=\"http://127.0.0.1/p\" portalID=\"QC123456\" interval=\"120\" temperatureUnit=\"°C\""
                    + " windSpeedUnit=\"kn\" iconSet=\"s1\" />", xml);
            else if (plugin == typeof(diagramm_config.CDiagramm)) // two axes: the line whose axis was left alone is on axis 1
                Assert.Equal("<project><chart axis=\"2\"><scale_1 prec=\"0\" unit=\"\" /><scale_2 prec=\"0\" min=\"-5\" max=\"5\" unit=\"\" /><reload><archiv_hour span=\"2\" />"
                    + "<archiv_day span=\"0\" /><archiv_week span=\"0\" /><archiv_month span=\"0\" /><archiv_year span=\"0\" /></reload><lines>"
                    + "<line color=\"1\" title=\"\" calc=\"1\" tag=\"9011\" axis=\"1\"><archiv_hour id=\"0\" /><archiv_day id=\"0\" /><archiv_week id=\"7001\" />"
                    + "<archiv_month id=\"0\" /><archiv_year id=\"0\" /></line><line title=\"B\" calc=\"1\" tag=\"0\" axis=\"2\"><archiv_hour id=\"0\" /><archiv_day id=\"0\" />"
                    + "<archiv_week id=\"0\" /><archiv_month id=\"0\" /><archiv_year id=\"0\" /></line></lines></chart></project>", xml);
            else
                Assert.Equal(expected == "" ? "<project />" : "<project>" + expected + "</project>", xml);

            // The second run gets only the input's <config> block (an empty string if there is
            // none), so the plug-in has to rebuild everything else from its saved file and write
            // exactly the same text again.
            Assert.Equal(saved, RunSession(project, plugin, parent, Regex.Match(input, "<config>.*</config>").Value)); // opened again: nothing lost
        }

        /// <summary>
        /// Each session is left in one state that its plug-in should report, and Assert.Single
        /// makes sure there is exactly one message, of type Error.
        /// </summary>
        [Fact]
        public void Validate_ReportsWhatTheQuadCouldNotUse()
        {
            CPluginSession feeds = Open(typeof(hs_config_feedReader.CConfigFeedReader), "1-13");
            // A new feed child whose Url is the text "no url".
            feeds.Set(feeds.SelectChild(feeds.AddChild()), "Url", 1, "no url");
            CPluginSession cams = Open(typeof(kameras_config.CKameras), "0-2");
            // A camera child is added and left with nothing set.
            cams.AddChild();
            CPluginSession forecast = Open(typeof(plugin_weatherforecast.CConfigWeatherForecast), "1-3");
            forecast.Set(forecast.SelectNode(), "PortalID", 1, "QC1234");
            CPluginSession chart = Open(typeof(diagramm_config.CDiagramm), "0-3");
            CGridFields root = chart.SelectNode();
            // Axis 1 has its min/max switch on but only a minimum set.
            chart.Set(root, "yAxis1_minmax_enabled", 1, "true");
            chart.Set(root, "yAxis1_min", 1, "3");
            CPluginSession station = Open(typeof(plugin_Weatherstation.CWeatherStation), "1-2");
            // A station child is added with its value's tag left unset.
            station.AddChild();

            foreach (CPluginSession s in new[] { feeds, cams, forecast, chart, station })
                Assert.Equal(EPluginErrorMsgType.Error, Assert.Single(s.Validate()).Type);
            // Setting the full ID clears the forecast's only message, tying that message to the
            // portal ID.
            forecast.Set(forecast.SelectNode(), "PortalID", 1, "QC123456");
            Assert.Empty(forecast.Validate());

            CGridFields values = station.SelectChild(station.AddChild());   // a station whose first value has no tag, its second has
            station.Set(values, "ValueCount", 1, "#2fach");
            station.Set(values, "Tag1", 2, "9012");
            List<CPluginErrorItem> errors = new List<CPluginErrorItem>();
            // Calls the plug-in's own Validate, which fills a list passed by ref, instead of the
            // session's Validate; it returns false here.
            Assert.False(station.Plugin.Validate(ref errors));
        }

        /// <summary>
        /// DropOnList returns non-null when the dropped object is taken and null when it is
        /// refused. Set works the other way round: null means the value was accepted and non-null
        /// means it was refused.
        /// </summary>
        [Fact]
        public void Links_TakeOnlyObjectsOfTheirKind()
        {
            CPluginSession camArchives = Open(typeof(kameraarchive_config.CKameraarchive), "0-7");
            // The message archive object 7300 is refused by the camera archive list; below, the
            // message archive refuses the camera archive 7100.
            Assert.Null(camArchives.DropOnList(7300));
            Assert.NotNull(camArchives.DropOnList(7100));
            CPluginSession msgArchives = Open(typeof(meldungsarchive_config.CMeldungsarchive), "0-4");
            Assert.Null(msgArchives.DropOnList(7100));
            Assert.NotNull(msgArchives.DropOnList(7300));

            CPluginSession station = Open(typeof(plugin_Weatherstation.CWeatherStation), "1-2");
            CGridFields fields = station.SelectChild(station.AddChild());
            // 7001 is refused as a station tag, while the object 9012 is accepted.
            Assert.NotNull(station.Set(fields, "Tag1", 1, "7001"));
            Assert.Null(station.Set(fields, "Tag1", 1, "9012"));
            CPluginSession energy = Open(typeof(plugin_energygraph.CConfigEnergyGraph), "1-4");
            fields = energy.SelectChild(energy.AddChild());
            // The energy graph refuses 9010 as an archive and accepts 7001.
            Assert.NotNull(energy.Set(fields, "Archive", 1, "9010"));
            Assert.Null(energy.Set(fields, "Archive", 1, "7001"));

            CPluginSession cams = Open(typeof(kameras_config.CKameras), "0-2");
            fields = cams.SelectChild(cams.AddChild());
            // Button 3 gets the toggle command before its object is linked.
            cams.Set(fields, "cmd", 3, "#0-2_cmd_toggle");
            Assert.Null(cams.Set(fields, "ko", 3, "9010"));
            // The saved button keeps position 3 with an empty text, and its op comes from the
            // command name.
            Assert.Contains("<cmd pos=\"3\" text=\"\" tag=\"9010\" op=\"toggle\"", Encoding.UTF8.GetString(cams.Save()));
            // With buttons turned off, the same link on button 3 is refused.
            cams.Set(fields, "buttons", 1, "false");
            Assert.NotNull(cams.Set(fields, "ko", 3, "9010"));
        }

        [Fact]
        public void DeletedObject_IsUnlinked()
        {
            // These two objects exist only for this test, so deleting them cannot disturb the
            // shared ones.
            CQConfig.FW.Objects[7009] = new CHsBase(7009, 16000, "alt");
            CQConfig.FW.Objects[9019] = new CHsBase(9019, 15001, "alt");
            CPluginSession energy = Open(typeof(plugin_energygraph.CConfigEnergyGraph), "1-4");
            energy.Set(energy.SelectChild(energy.AddChild()), "Archive", 1, "7009");
            CPluginSession station = Open(typeof(plugin_Weatherstation.CWeatherStation), "1-2");
            station.Set(station.SelectChild(station.AddChild()), "Tag1", 1, "9019");

            // DeleteObject clears every link to that ID, and the saved XML then shows 0 where the
            // ID stood.
            energy.DeleteObject(7009);
            station.DeleteObject(9019);
            Assert.Contains("archive=\"0\"", Encoding.UTF8.GetString(energy.Save()));
            Assert.Contains("dpt=\"0\"", Encoding.UTF8.GetString(station.Save()));
        }

        [Theory]
        [InlineData(typeof(plugin_energygraph.CConfigEnergyGraph), "1-4")]
        [InlineData(typeof(plugin_energytendency.CConfigEnergyTendency), "1-5")]
        public void EnergyPlugin_OpensAnEmptyDataFileAsNoModules(Type plugin, string parent)
        {
            // The session is created before Open so that DataFile is known and a zero-length file
            // can be put there.
            CPluginSession s = new CPluginSession(Project(), plugin.Assembly.Location, null, parent, 7);
            Directory.CreateDirectory(Path.GetDirectoryName(s.DataFile));
            File.WriteAllBytes(s.DataFile, new byte[0]);
            s.Open("de", null, Path.Combine(Root, "images"), parent);
            // A zero-length data file opens as a plug-in with no modules, so the save ends in an
            // empty <project />.
            Assert.EndsWith("<project />", Encoding.UTF8.GetString(s.Save()));
        }

        [Fact]
        public void WeatherStation_ShowsTheFieldsOfItsValueCount()
        {
            // The lambda counts visible fields on the selected child each time it is called, so
            // every count reflects the latest Set.
            CPluginSession station = Open(typeof(plugin_Weatherstation.CWeatherStation), "1-2");
            CGridFields fields = station.SelectChild(station.AddChild());
            Func<int> visible = () => fields.Fields.FindAll(f => f.Visible).Count;

            Assert.Equal(6, visible()); // symbol, count, caption; one value: KO, format, unit
            station.Set(fields, "ValueCount", 1, "#3fach");
            // Going from one value to three raises the count from 6 to 15, and going back to two
            // gives 11, so a third value adds 4 fields.
            Assert.Equal(15, visible());
            station.Set(fields, "ValueCount", 1, "#2fach");
            Assert.Equal(11, visible());
            // Two <value> elements are saved for the two-value station.
            Assert.Equal(2, Regex.Matches(Encoding.UTF8.GetString(station.Save()), "<value ").Count);
            station.AddChild();   // a new station (one value) leaves the selected station's values as they were
            Assert.Equal(11, visible());
            // Three elements: two from the first station and one from the new station.
            Assert.Equal(3, Regex.Matches(Encoding.UTF8.GetString(station.Save()), "<value ").Count);
        }
    }
}
