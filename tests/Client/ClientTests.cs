using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml;
using dalnetix;
using prileto_net;
using Xunit;

namespace QuadClient.Tests.Client
{
    // The client prileto_net (034) under Mono, its WPF types stood in by WpfShim. CHomeServer's session channel is driven as its socket
    // thread drives it (bytes appended to recvString, then checkInput), its answers are read from a loopback socket.
    public class ClientTests : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Port 0 lets the system pick a free port.
        /// </summary>
        private readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpClient client = new TcpClient();
        private readonly Socket serverSide;

        static ClientTests() { WpfShim.Init(); }

        public ClientTests()
        {
            server.Start();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)server.LocalEndpoint).Port);
            serverSide = server.AcceptSocket();
            // Sent fails after two seconds instead of blocking when the client wrote nothing.
            serverSide.ReceiveTimeout = 2000;
            // CHomeServer._item is one shared instance; its stream is pointed at this test's
            // loopback socket and cleared again in Dispose.
            typeof(CHomeServer).GetField("tcpClientStream", Private).SetValue(CHomeServer._item, client.GetStream());
        }

        public void Dispose()
        {
            typeof(CHomeServer).GetField("tcpClientStream", Private).SetValue(CHomeServer._item, null);
            client.Close();
            serverSide.Close();
            server.Stop();
        }

        /// <summary>
        /// This is what the socket thread does: append the bytes, then let checkInput take out the
        /// complete messages.
        /// </summary>
        private static void Receive(string _bytes)
        {
            ((StringBuilder)typeof(CHomeServer).GetField("recvString", Private).GetValue(CHomeServer._item)).Append(_bytes);
            typeof(CHomeServer).GetMethod("checkInput", Private).Invoke(CHomeServer._item, null);
        }

        private string Sent()
        {
            byte[] buffer = new byte[4096];
            // Each answer is expected to arrive in one read.
            return Encoding.ASCII.GetString(buffer, 0, serverSide.Receive(buffer));
        }

        [Fact]
        public void LoginSendsTheUserThenTheSaltedHashEvenWhenTheSaltArrivesInTwoReads()
        {
            CHomeServer._item._user = "admin";
            CHomeServer._item._password = "secret";
            // Messages end with a zero byte; the greeting 100 makes the client send the user (90).
            Receive("100|\0");
            Assert.Equal("90|admin|\0", Sent());

            // The salt is split across two reads. checkInput must keep the unfinished message in
            // recvString and answer 92 only once the zero byte arrives.
            Receive("91|A");
            Receive("BC\0");
            Assert.Equal("92|02A6AE92AB94FEC3884D414307184B07|\0", Sent());
        }

        [Fact]
        public void ServerValuesReachTheQuadsAndQuadWritesReachTheServer()
        {
            // what CQuads.init joins
            CQuadEnvironment env = CQuadEnvironment._item;
            // The environment's callbacks are joined to CTags, as CQuads.init joins them.
            env.cbRegisterTag = CTags._item.registerChangeEvents;
            env.cbReleaseTag = CTags._item.releaseChangeEvent;
            env.cbWriteTagNum = CTags._item.writeTagNum;
            env.cbWriteTagText = CTags._item.writeTagString;
            // Tags 7001 and 7002 are mapped to ko 71 and 72.
            using (XmlReader xml = XmlReader.Create(new StringReader("<project><tags><tag id='7001' ko='71'/><tag id='7002' ko='72'/></tags></project>")))
            {
                xml.ReadToDescendant("tags");
                CTags._item.onProjectData(xml);
            }
            List<string> seen = new List<string>();
            CQuadEnvironment.DelegateOnTagChanged quad = (id, num, text) => seen.Add(id + "=" + num + "/" + text);
            env.registerTag(7001, quad);
            env.registerTag(7002, quad);
            // 7999 has no ko, so it never reports.
            env.registerTag(7999, quad);

            // A numeric value (1), a text value (2) and a ko no tag uses (79), which is ignored.
            // The first two entries seen come from registering.
            Receive("1|71|21.5|0\0" + "2|72|on|1\0" + "1|79|5|0\0");
            Assert.Equal(new[] { "7001=0/", "7002=0/", "7001=21.5/", "7002=0/on" }, seen);

            env.writeTagNum(7001, 3);
            // A write goes to the server as 1|ko|value and is also reported to the registered quad
            // (seen[4]).
            Assert.Equal("1|71|3\0", Sent());
            Assert.Equal("7001=3/", seen[4]);

            env.releaseTag(7001, quad);
            Receive("1|71|4|0\0");
            // After release, the tag's changes no longer reach the quad.
            Assert.Equal(5, seen.Count);
        }

        // CMain.run's first step: the client's config file (the one the editor 036 writes), here the sample installation's
        [Fact]
        public void ConfigFileGivesServerLoginLanguageAndScreen()
        {
            // The language code is static, so it is restored after the test.
            string lang = CTranslate._langCode;
            try
            {
                CConfig.readConfigData(Repo.Sample("client/config.xml"));
                Assert.Equal(new object[] { "127.0.0.1", 8080, "admin", "admin", "de", "de", "DE", "de", 1024, 768, 1, 1, 55100 },
                    new object[] { CConfig.homeServerIp, CConfig.homeServerPort, CConfig.loginUser, CConfig.loginPassword, CTranslate._langCode,
                        CConfig.LanguageCode, CConfig.CountryCode, CConfig.keyboardLanguage1, CConfig.screenWidth, CConfig.screenHeight,
                        CConfig.designKey, CConfig.screenBorder, CConfig.controlPort });
                Assert.Equal(clientType.Pro, CQuadEnvironment._item.ClientType);
            }
            finally
            {
                CTranslate._langCode = lang;
                CLog.init(null, null);   // the sample logs to files beside the program
            }
        }

        // quad_plugin.xml as the Quadconverter writes it (CClient.write_quad_plugin_xml), read as CHomeServer hands it on
        // (CQuads.readQuadData, then preparePlugins) into the collections CQuads.init makes, for a user of group 2 and a
        // design of three quad panels: the classes, the instances of the user's group, one assembly for both energy quads.
        [Fact]
        public void QuadPluginXmlGivesClassesInstancesOfTheUsersGroupAndOneAssemblyAFile()
        {
            const string xml = "<root><classes>" +
                "<plugin_class id='1-4' master_id='' assembly='prileto_quad_energy.dll' class='prileto_quad_energy.CQuadEnergyGraphics' useComponents='false' iconSource='Mixed' design='1-4_design.xml' language='1-4_language.xml'/>" +
                "<plugin_class id='1-5' master_id='' assembly='prileto_quad_energy.dll' class='prileto_quad_energy.CQuadEnergyTendency' useComponents='true' iconSource='mixed'/>" +
                "<plugin_class id='0-9' master_id='' assembly='prileto_quad_ajax.dll' class='prileto_quad_ajax.CQuadAjax' useComponents='false'/>" +
                "</classes><instances>" +
                "<plugin_instance id='506' class='1-4' master_id='' title='Energy chart' group='3' coCallPlugIn='0' quad_1='1' quad_2='1' quad_3='1' project='1-4_506.xml' userdef='1-4_506.xml'/>" +
                "<plugin_instance id='516' class='1-5' master_id='' title='Energy tendency' group='2' coCallPlugIn='7001' quad_1='1' quad_2='2' quad_3='2' project='1-5_516.xml'/>" +
                "<plugin_instance id='500' class='0-9' master_id='' title='Web page' group='1' coCallPlugIn='0' quad_1='1' quad_2='1' quad_3='1'/>" +
                "</instances></root>";
            // The user group is set in the private field that login fills.
            typeof(CHomeServer).GetField("myExtUserGroup", Private).SetValue(CHomeServer._item, 2L);   // login: user group 2
            CQuads.maxQuad = 3;
            CConfig.designKey = 1;
            // These collections are static, so each run starts from fresh ones.
            CQuads.quadClassDict = new Dictionary<string, CQuadClass>();
            CQuads.quadInstanceList = new List<CQuadInstance>();
            CQuads.quadInstanceDict = new Dictionary<int, CQuadInstance>();
            CQuads.quadAssemblyDict = new Dictionary<string, CQuadAssembly>();

            CQuads.readQuadData(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            CQuads.preparePlugins();

            CQuadClass chart = CQuads.quadClassDict["1-4"], tendency = CQuads.quadClassDict["1-5"], web = CQuads.quadClassDict["0-9"];
            Assert.Equal(new object[] { "prileto_quad_energy.dll", "prileto_quad_energy.CQuadEnergyGraphics", "1-4_design.xml", "1-4_language.xml", false, "Mixed" },
                new object[] { chart.myAssemblyName, chart.myClass, chart.myDesign, chart.myLanguage, chart.UseComponents, chart.IconSource.ToString() });
            // Lower-case 'mixed' gives None, and a missing design attribute gives null.
            Assert.Equal(new object[] { true, "None", null }, new object[] { tendency.UseComponents, tendency.IconSource.ToString(), tendency.myDesign });
            // For user group 2, instances 506 (group 3) and 516 (group 2) are kept and 500 (group
            // 1) is not. 516 has no userdef, hence the double space.
            Assert.Equal(new[] { "506 1-4 Energy chart 1-4_506.xml 1-4_506.xml 0 1", "516 1-5 Energy tendency 1-5_516.xml  7001 2" },
                CQuads.quadInstanceList.Select(i => string.Join(" ", i.myId, i.myClass, i.myTitle, i.myProject, i.myUserDef, i.myCoCallPlugIn, i.myQuadId)));
            Assert.Same(CQuads.quadInstanceList[1], CQuads.quadInstanceDict[516]);
            // Both energy classes share one assembly entry; the unused web class adds none.
            Assert.Equal(new[] { "prileto_quad_energy.dll" }, CQuads.quadAssemblyDict.Keys);
            Assert.Same(chart.myAssemblyItem, tendency.myAssemblyItem);
            Assert.False(web.isUsed);
        }
    }
}
