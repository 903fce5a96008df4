using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;
using dalnetix;
using Xunit;

namespace QuadClient.Tests.Quads
{
    // The camera quads' project data as CQuadCamera / CQuadCamArch.onProjectData hand each element on (the quad classes
    // themselves hold WPF fields and do not load under Mono).
    public class CameraQuadTests
    {
        /// <summary>
        /// Expects the element to be present. The returned subtree reader starts before that
        /// element, so a caller that needs to be on the element calls MoveToContent first (see the
        /// archive test).
        /// </summary>
        static XmlReader On(string _xml, string _element)
        {
            XmlReader xml = XmlReader.Create(new StringReader(_xml));
            while (xml.Read() && !(xml.NodeType == XmlNodeType.Element && xml.Name == _element)) { }
            return xml.ReadSubtree();
        }

        static prileto_quad_cam.CQuadCameraItem Camera(string _cam)
        {
            prileto_quad_cam.CQuadCameraItem cam = new prileto_quad_cam.CQuadCameraItem();
            cam.onProjectData(On("<project>" + _cam + "</project>", "cam"));
            return cam;
        }

        [Fact]
        public void CameraFromConfig023_ItsCommandButtonsWriteTheirTags()
        {
            List<string> writes = new List<string>();
            // Both callbacks append to one list, so the final assert also checks the order in
            // which the buttons were pressed.
            CQuadEnvironment._item.cbWriteTagNum = (id, v) => writes.Add("set " + id + "=" + v);
            CQuadEnvironment._item.cbToggleTagNum = (id, v) => writes.Add("toggle " + id + "=" + v);
            prileto_quad_cam.CQuadCameraItem cam = Camera("<cam titel=\"Entrance\" url=\"http://127.0.0.1:8000/cam1.jpg\" refresh=\"2000\" buttons=\"1\">"
                + "<cmd pos=\"1\" text=\"Light on\" tag=\"1001\" op=\"set\" value=\"1\" /><cmd pos=\"3\" text=\"Light\" tag=\"1001\" op=\"toggle\" value=\"1\" /></cam>");

            Assert.Equal("Entrance", cam.myTitel);
            Assert.Equal(new Uri("http://127.0.0.1:8000/cam1.jpg"), cam.myUri);
            Assert.Equal(2000, cam.myRefresh);
            // A refresh of 2000 ms gives a timeout of 10000 ms. The theory below checks the 3000
            // and 30000 ms bounds.
            Assert.Equal(10000, cam.Timeout);
            // pos is 1-based: pos 1 lands at index 0 and pos 3 at index 2. The unused pos 2 leaves
            // a null slot.
            Assert.Null(cam.myCmdList[1]);
            cam.myCmdList[0].callCmd();
            cam.myCmdList[2].callCmd();
            Assert.Equal(new[] { "set 1001=1", "toggle 1001=1" }, writes);
            // Two commands on the same tag each keep their own text.
            Assert.Equal("Light", cam.myCmdList[2].Text);
        }

        [Theory]
        [InlineData("127.0.0.1/cam.jpg", "10", "http://127.0.0.1/cam.jpg", null, 3000)]             // no scheme; timeout at least 3 s
        [InlineData("https://cam:pw@127.0.0.1/a.jpg", "60000", "https://cam:pw@127.0.0.1/a.jpg", "cam", 30000)] // at most 30 s
        public void CameraUrlGetsItsSchemeCredentialsAndTimeout(string _url, string _refresh, string _uri, string _user, int _timeout)
        {
            prileto_quad_cam.CQuadCameraItem cam = Camera("<cam titel=\"c\" url=\"" + _url + "\" refresh=\"" + _refresh + "\"/>");

            Assert.Equal(new Uri(_uri), cam.myUri);
            Assert.Equal(_user, cam.myCredential == null ? null : cam.myCredential.UserName);
            Assert.Equal(_timeout, cam.Timeout);
            // Without a buttons attribute the camera has no command list at all, not an empty one.
            Assert.Null(cam.myCmdList);
        }

        [Fact]
        public void CameraPictureIsFetchedWithTheCredentialsOfItsUrl()
        {
            int port = Repo.FreePort();
            using (HttpListener camera = new HttpListener())
            {
                camera.Prefixes.Add("http://127.0.0.1:" + port + "/");
                // With Basic authentication required, the download succeeds only if the user and
                // password taken from the URL are sent.
                camera.AuthenticationSchemes = AuthenticationSchemes.Basic;
                camera.Start();
                Task serve = Task.Run(() =>
                {
                    HttpListenerContext ctx = camera.GetContext();
                    HttpListenerBasicIdentity who = (HttpListenerBasicIdentity)ctx.User.Identity;
                    // After 0xff 0xd8 (the JPEG start marker), the body echoes the lengths of the
                    // name and password it received: "cam" gives 3 and "secret" gives 6.
                    byte[] body = { 0xff, 0xd8, (byte)who.Name.Length, (byte)who.Password.Length };
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                });
                prileto_quad_cam.CQuadCameraItem cam = Camera("<cam titel=\"c\" url=\"cam:secret@127.0.0.1:" + port + "/cam1.jpg\" refresh=\"1000\"/>");

                using (prileto_quad_cam.ResponsiveWebClient web = new prileto_quad_cam.ResponsiveWebClient(cam.myCredential, cam.Timeout))
                    Assert.Equal(new byte[] { 0xff, 0xd8, 3, 6 }, web.DownloadData(cam.myUri));
                // Waiting here brings out any exception from the serving task, and fails the test
                // if the request never reached the listener.
                Assert.True(serve.Wait(5000));
            }
        }

        [Fact]
        public void CameraArchiveFromConfig019_NamesTheHomeServersArchive()
        {
            prileto_quad_camarchiv.CQuadCameraArchiv arch = new prileto_quad_camarchiv.CQuadCameraArchiv();
            XmlReader xml = On("<project><archive><camarchiv id=\"1\" title=\"Entrance\" archid=\"7100\" /></archive></project>", "camarchiv");
            // Moves the subtree reader onto <camarchiv> itself before the quad reads it. Camera()
            // hands its reader on without this step.
            xml.MoveToContent();

            arch.onProjectData(xml);

            Assert.Equal("Entrance", arch.myTitel);
            Assert.Equal(7100, arch.myArchID);
        }
    }
}
