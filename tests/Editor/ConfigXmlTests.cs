using System;
using System.IO;
using dalnetix.L10N;
using quad_client_config_editor;
using Xunit;

namespace QuadClient.Tests.Editor
{
    public class ConfigXmlTests
    {
        /// <summary>
        /// The cultures are loaded once for the class, from the test output directory, before any
        /// CConfig_xml is read.
        /// </summary>
        static ConfigXmlTests()
        {
            CultureProxy.LoadAvailableCultures(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cultures.xml"));
        }

        private static string TempCopy(string xml)
        {
            // saveFile writes back to the file that was read, so each test works on a copy with a
            // random name and the sample stays unchanged.
            string file = Path.Combine(Path.GetTempPath(), "editor_" + Path.GetRandomFileName() + ".xml");
            File.WriteAllText(file, xml);
            return file;
        }

        [Fact]
        public void SampleIsReadEditedAndSavedAndTheHashShowsTheChange()
        {
            string sample = Repo.Sample("client/config.xml");
            string file = TempCopy(File.ReadAllText(sample));
            CConfig_xml config = new CConfig_xml();
            config.readFile(file);
            Assert.Equal(8080, config.homeserver_port);
            Assert.Equal("DE", config.CultureItem.Country);
            // The hash is taken before the edits, so the next assert proves that port and culture
            // take part in it.
            int saved = config.GetHashCode();

            config.homeserver_port = 9090;
            config.CultureItem = CultureItem.Create("en", "GB", null);
            Assert.NotEqual(saved, config.GetHashCode());
            config.saveFile();

            CConfig_xml again = new CConfig_xml();
            again.readFile(file);
            Assert.Equal(9090, again.homeserver_port);
            Assert.Equal(config.CultureItem, again.CultureItem);
            // The second keyboard's language follows the culture that was set before saving.
            Assert.Equal("en", again.Keyboard2Item.Lang);
            // Equal after reloading: the hash depends on the values, not on the instance.
            Assert.Equal(config.GetHashCode(), again.GetHashCode());
            Assert.Contains("<language code=\"en\" key=\"en\" />", File.ReadAllText(file));
        }

        [Fact]
        public void BadPortReadsAsZeroPlacedWindowKeepsTopLeftAndFullScreenDropsThemAndTheBorder()
        {
            // Port "x" is not a number, and the window is placed by top and left.
            string file = TempCopy("<config><size width=\"800\" height=\"600\" top=\"10\" left=\"20\"/><homeserver ip=\"127.0.0.1\" port=\"x\"/>"
                + "<design key=\"2\" border=\"1\"/></config>");
            CConfig_xml config = new CConfig_xml();
            config.readFile(file);
            Assert.Equal(0, config.homeserver_port);
            Assert.Equal(0, config.size_center.id);
            config.saveFile();
            Assert.Contains("<size width=\"800\" height=\"600\" top=\"10\" left=\"20\" />", File.ReadAllText(file));

            // With a full screen set, the next save drops top and left and writes the border as 0.
            config.size_fullscreen = new CFullscreen(1, "#grid.fullscreen1");
            config.saveFile();
            string text = File.ReadAllText(file);
            Assert.Contains("<size full=\"1\" width=\"800\" height=\"600\" />", text);
            Assert.Contains("<design key=\"2\" border=\"0\" />", text);
        }

        [Fact]
        public void FullValueAboveTwoIsAFullScreenAndIsSavedUnchanged()
        {
            // Values above 2 are not mapped to another value on saving.
            string file = TempCopy("<config><size full=\"3\" width=\"800\" height=\"600\"/></config>");
            CConfig_xml config = new CConfig_xml();
            config.readFile(file);
            config.saveFile();
            Assert.Contains("<size full=\"3\" width=\"800\" height=\"600\" />", File.ReadAllText(file));
        }
    }
}
