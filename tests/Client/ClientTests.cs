using System;
using System.Collections.Generic;
using System.IO;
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
    // The client prileto_net (034): what runs without WPF. CHomeServer's session channel is driven as its socket
    // thread drives it (bytes appended to recvString, then checkInput), its answers are read from a loopback socket.
    public class ClientTests : IDisposable
    {
        private static readonly string Samples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../samples");
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpClient client = new TcpClient();
        private readonly Socket serverSide;

        public ClientTests()
        {
            server.Start();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)server.LocalEndpoint).Port);
            serverSide = server.AcceptSocket();
            serverSide.ReceiveTimeout = 2000;
            typeof(CHomeServer).GetField("tcpClientStream", Private).SetValue(CHomeServer._item, client.GetStream());
        }

        public void Dispose()
        {
            typeof(CHomeServer).GetField("tcpClientStream", Private).SetValue(CHomeServer._item, null);
            client.Close();
            serverSide.Close();
            server.Stop();
        }

        private static void Receive(string _bytes)
        {
            ((StringBuilder)typeof(CHomeServer).GetField("recvString", Private).GetValue(CHomeServer._item)).Append(_bytes);
            typeof(CHomeServer).GetMethod("checkInput", Private).Invoke(CHomeServer._item, null);
        }

        private string Sent()
        {
            byte[] buffer = new byte[4096];
            return Encoding.ASCII.GetString(buffer, 0, serverSide.Receive(buffer));
        }

        [Fact]
        public void LoginSendsTheUserThenTheSaltedHashEvenWhenTheSaltArrivesInTwoReads()
        {
            CHomeServer._item._user = "admin";
            CHomeServer._item._password = "secret";
            Receive("100|\0");
            Assert.Equal("90|admin|\0", Sent());

            Receive("91|A");
            Receive("BC\0");
            Assert.Equal("92|02A6AE92AB94FEC3884D414307184B07|\0", Sent());
        }

        [Fact]
        public void ServerValuesReachTheQuadsAndQuadWritesReachTheServer()
        {
            // what CQuads.init joins
            CQuadEnvironment env = CQuadEnvironment._item;
            env.cbRegisterTag = CTags._item.registerChangeEvents;
            env.cbReleaseTag = CTags._item.releaseChangeEvent;
            env.cbWriteTagNum = CTags._item.writeTagNum;
            env.cbWriteTagText = CTags._item.writeTagString;
            using (XmlReader xml = XmlReader.Create(new StringReader("<project><tags><tag id='7001' ko='71'/><tag id='7002' ko='72'/></tags></project>")))
            {
                xml.ReadToDescendant("tags");
                CTags._item.onProjectData(xml);
            }
            List<string> seen = new List<string>();
            CQuadEnvironment.DelegateOnTagChanged quad = (id, num, text) => seen.Add(id + "=" + num + "/" + text);
            env.registerTag(7001, quad);
            env.registerTag(7002, quad);
            env.registerTag(7999, quad);

            Receive("1|71|21.5|0\0" + "2|72|on|1\0" + "1|79|5|0\0");
            Assert.Equal(new[] { "7001=0/", "7002=0/", "7001=21.5/", "7002=0/on" }, seen);

            env.writeTagNum(7001, 3);
            Assert.Equal("1|71|3\0", Sent());
            Assert.Equal("7001=3/", seen[4]);

            env.releaseTag(7001, quad);
            Receive("1|71|4|0\0");
            Assert.Equal(5, seen.Count);
        }

        // CQuads itself (and CQuadInstance, CConfig.readConfigData) hold WPF types and do not load under Mono: the classes'
        // part of quad_plugin.xml as the Quadconverter writes it, read as CQuads.onQuadClassesData reads each element
        [Theory]
        [InlineData("<plugin_class id='0-9' assembly='a.dll' class='a.Quad' useComponents='true' iconSource='Mixed' design='d.xml'/>", true, "Mixed")]
        [InlineData("<plugin_class id='0-9' assembly='a.dll' class='a.Quad' useComponents='false' iconSource='mixed'/>", false, "None")]
        [InlineData("<plugin_class id='0-9' assembly='a.dll' class='a.Quad'/>", false, "None")]
        public void QuadPluginClassGivesTheFilesTheClientDownloads(string _xml, bool _components, string _icons)
        {
            CQuadClass quadClass = new CQuadClass();
            using (XmlReader xml = XmlReader.Create(new StringReader(_xml)))
            {
                xml.MoveToContent();
                quadClass.onQuadClassData(xml);
            }
            Assert.Equal("0-9", quadClass.myId);
            Assert.Equal("a.dll", quadClass.myAssemblyName);
            Assert.Equal("a.Quad", quadClass.myClass);
            Assert.Equal(_components, quadClass.UseComponents);
            Assert.Equal(_icons, quadClass.IconSource.ToString());
        }
    }
}
