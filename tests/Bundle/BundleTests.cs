using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using de.welvavia.bundle_plugin;
using de.welvavia.config_framework;
using de.welvavia.config_net;
using de.welvavia.config_net.data;
using Xunit;

namespace QuadClient.Tests.Bundle
{
    /// <summary>
    /// These tests find dialogs through Application.OpenForms and click them from a timer, so a
    /// test running alongside could have its dialog clicked by another test's timer.
    /// </summary>
    [CollectionDefinition("bundle", DisableParallelization = true)]
    public class BundleCollection { }

    /// <summary> The bundle plug-in's export and import on copies of samples/, as the configuration example drives them. </summary>
    [Collection("bundle")]
    public class BundleTests
    {
        [Fact]
        public void ExampleExportsMenusWithWhatTheyOpenAndImportsThemRenumbered()
        {
            // The session file is written into the source copy; source and target start as the
            // same sample project.
            string source = Repo.ProjectCopy(), target = Repo.ProjectCopy(), session = SampleSession("bundle.xml", source);

            Assert.Equal(0, ConfigHost.Program.Main(new[] { session, source, target }));
            XmlDocument p = new XmlDocument();
            p.Load(Path.Combine(target, "quadconfig/project.xml"));
            // With the target's mid at 517, importing eight objects leaves 525, so mid minus 8 is
            // the old highest id and every id above it is imported.
            int mid = int.Parse(p.SelectSingleNode("//info/@mid").Value) - 8;   // eight objects come in, numbered after the target's highest id
            // The target's own floor is 100; the same holds below for room 200, menus 400 and 401
            // and device 10, so "not that id" selects the imported copy.
            XmlElement plugin = (XmlElement)p.SelectSingleNode("//plugin[@id>" + mid + "]"), floor = (XmlElement)p.SelectSingleNode("//floor[@id!='100']");
            Assert.Equal(plugin.GetAttribute("id"), p.SelectSingleNode("//menu[@caption='Web page' and @id!='401']/@plugin1").Value);
            Assert.Equal(floor.GetAttribute("id"), p.SelectSingleNode("//room[@id!='200']/@floorid").Value);
            Assert.Equal(floor.GetAttribute("id"), p.SelectSingleNode("//menu[@caption='Rooms' and @id!='400']/@floor").Value);
            Assert.Equal(p.SelectSingleNode("//device[@id!='10']/@id").Value, p.SelectSingleNode("//room[@id!='200']/roomdevice/@deviceid").Value);
            // Only ids are renumbered; other attributes such as tpl_sw are carried over as they
            // are.
            Assert.Equal("1001", p.SelectSingleNode("//device[@id!='10']/@tpl_sw").Value);
            // The plug-in keeps its class as parent; its file is renamed to the new id with
            // unchanged content.
            Assert.Equal("0-9", plugin.GetAttribute("parent"));
            XmlDocument sent = new XmlDocument(), got = new XmlDocument();
            sent.Load(Path.Combine(source, "quadconfig/plugins/0-9_500.xml"));
            got.Load(Path.Combine(target, "quadconfig/plugins/0-9_" + plugin.GetAttribute("id") + ".xml"));
            Assert.Equal(sent.DocumentElement.OuterXml, got.DocumentElement.OuterXml);
        }

        [Fact]
        public void ImportLinksEachMenuToItsOwnPluginWhenANewIdIsAnotherBundledPluginsOldId()
        {
            // the source's plug-ins are 524 and 525; the target (mid 517) gives the first one the id 525
            string source = Repo.ProjectCopy(s => s.Replace("\"500\"", "\"524\"").Replace("\"501\"", "\"525\"")), target = Repo.ProjectCopy();
            // A plug-in's file name is parent_id.xml, so it has to follow the changed ids.
            File.Move(Path.Combine(source, "quadconfig/plugins/0-9_500.xml"), Path.Combine(source, "quadconfig/plugins/0-9_524.xml"));
            File.Move(Path.Combine(source, "quadconfig/plugins/0-2_501.xml"), Path.Combine(source, "quadconfig/plugins/0-2_525.xml"));
            string session = SampleSession("bundle.xml", source);
            XmlDocument s = new XmlDocument();
            s.Load(session);
            ((XmlElement)s.SelectSingleNode("//bundle").AppendChild(s.CreateElement("add"))).SetAttribute("object", "402");
            s.Save(session);

            Assert.Equal(0, ConfigHost.Program.Main(new[] { session, source, target }));
            XmlDocument p = new XmlDocument();
            p.Load(Path.Combine(target, "quadconfig/project.xml"));
            foreach (string[] menu in new[] { new[] { "Web page", "0-9" }, new[] { "Cameras", "0-2" } })
            {
                // Ids above 517 are the imported menus, since the target's own are not higher.
                string plugin = p.SelectSingleNode("//menu[@caption='" + menu[0] + "' and @id>517]/@plugin1").Value;
                // Each menu must be mapped from its old id once. Rewriting step by step would turn
                // 524 into 525 and then treat that 525 as the other plug-in's old id.
                Assert.Equal(menu[1], ((XmlElement)p.SelectSingleNode("//plugin[@id='" + plugin + "']")).GetAttribute("parent"));
            }
        }

        [Fact]
        public void ManageRemovesAndRenamesCollectedObjectsAndPurgeAnsweredYesDropsWhatCameBefore()
        {
            XmlDocument managed = RunManageSession(manage =>
            {
                ListView list = manage.Controls.OfType<ListView>().Single();
                // The bottom row is used by position: 0 field choice, 1 value, 2 set, 3 remove.
                Control[] bottom = manage.Controls.OfType<FlowLayoutPanel>().Single().Controls.Cast<Control>().ToArray();
                Assert.Equal(new[] { "400", "100", "200", "10" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
                // Removing device 10 must drop it from the written bundle.
                list.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "10").Selected = true;
                ((Button)bottom[3]).PerformClick();
                list.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "200").Selected = true;
                ((ComboBox)bottom[0]).SelectedItem = "caption";
                bottom[1].Text = "Wohnzimmer";
                ((Button)bottom[2]).PerformClick();
            }, "No");
            Assert.Equal("Wohnzimmer", managed.SelectSingleNode("//room[@id='200']/@caption").Value);
            Assert.Null(managed.SelectSingleNode("//devices/device"));
            // With the purge answered No, what the bundle already held stays.
            Assert.NotNull(managed.SelectSingleNode("//menu[@id='401']"));

            XmlDocument purged = RunManageSession(manage => { }, "Yes");
            // With the purge answered Yes, only the object this session adds is left.
            Assert.Equal(new[] { "401" }, purged.SelectNodes("//menu|//floor|//room|//device").Cast<XmlElement>().Select(x => x.GetAttribute("id")));
        }

        /// <summary> A copy of the example's sample session in the project copy, its bundle assembly the one the tests load. </summary>
        static string SampleSession(string _name, string _source)
        {
            string session = Path.Combine(_source, _name);
            XmlDocument s = new XmlDocument();
            s.Load(Path.Combine(Repo.Root, "examples/ConfigHost/sample", _name));
            ((XmlElement)s.SelectSingleNode("//bundle")).SetAttribute("assembly", typeof(CExport).Assembly.Location);
            s.Save(session);
            return session;
        }

        /// <summary> Runs sample/bundle_manage.xml: edits in FormManage, closes it, answers the purge question; returns the bundle written. </summary>
        static XmlDocument RunManageSession(Action<Form> _edit, string _purgeAnswer)
        {
            string source = Repo.ProjectCopy(), target = Repo.ProjectCopy(), session = SampleSession("bundle_manage.xml", source);
            // A Windows Forms timer ticks on the UI thread's message loop, which keeps running
            // while Main shows a modal dialog; that is the only way to drive the dialogs here.
            Timer t = new Timer() { Interval = 200 };
            t.Tick += (o, a) =>
            {
                // The last modal form is the most recently opened one.
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
                if (f is FormManage)
                {
                    _edit(f);
                    ((Button)f.AcceptButton).PerformClick();
                }
                else if (f != null && f.Text == "Bundle leeren")
                {
                    // After the purge question is answered nothing more is expected, so the timer
                    // stops.
                    f.Controls.OfType<Button>().Single(b => b.Text == _purgeAnswer).PerformClick();
                    t.Stop();
                }
            };
            t.Start();
            Assert.Equal(0, ConfigHost.Program.Main(new[] { session, source, target }));
            // This stops the timer as well when the purge question never appeared.
            t.Stop();
            XmlDocument bundle = new XmlDocument();
            // A .qclib is a zip archive whose bundle.xml entry holds the collected objects.
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(Path.Combine(source, "wohnzimmer.qclib")))
                bundle.Load(zip.GetInputStream(zip.GetEntry("bundle.xml")));
            return bundle;
        }

        [Fact]
        public void RoomDevicePullsItsDeviceAndACopyOfEachFunctionHoldingItAndCanBeRemoved()
        {
            // Function 300 holds device 10 of room 200 through 301, and an unrelated device 11
            // through 302.
            CHsProject p = CHsProject.Open(Repo.ProjectCopy(s => s.Replace("</project>", "<functions><function id='300' caption='Lights'>"
                + "<functiondevice id='301' deviceid='10' caption='Light'/><functiondevice id='302' deviceid='11' caption='Other'/></function></functions></project>")));
            CExport e = new CExport();
            e.Init(p.Items);
            e.AddObject(p.GetItem(200));

            // The exported function keeps only the entry for the room's device.
            Assert.Equal(new[] { "301" }, e.bib["functions"][300].ChildNodes.Cast<XmlElement>().Select(x => x.GetAttribute("id")));
            // The project's own function still has both entries, so the export works on a copy.
            Assert.Equal(2, p.GetItem(300).Childs.Count());
            Assert.True(e.bib["devices"].ContainsKey(10));
            e.RemoveObject(201);
            Assert.Empty(e.bib["rooms"][200].ChildNodes);
        }

        [Fact]
        public void RoomDeviceWhoseDeviceIsGoneBringsTheRoomAlone()
        {
            // The room's device now points at 99, which does not exist.
            CHsProject p = CHsProject.Open(Repo.ProjectCopy(s => s.Replace("deviceid=\"10\"", "deviceid=\"99\"").Replace("</project>",
                "<functions><function id='300' caption='Lights'><functiondevice id='301' deviceid='10' caption='Light'/></function></functions></project>")));
            CExport e = new CExport();
            e.Init(p.Items);
            e.AddObject(p.GetItem(200));

            Assert.True(e.bib["rooms"].ContainsKey(200));
            // With no device to pull in, the devices table is not even created.
            Assert.False(e.bib.ContainsKey("devices"));
        }

        [Fact]
        public void CancelInTheImportDialogLeavesTheProjectAsItWas()
        {
            string source = Repo.ProjectCopy(), target = Repo.ProjectCopy(), bundle = Path.Combine(source, "b.qclib");
            CHsProject p = CHsProject.Open(source);
            CExport e = new CExport();
            e.Init(p.Items);
            e.AddObject(p.GetItem(401));
            e.WriteBundle("b", bundle);
            string before = File.ReadAllText(Path.Combine(target, "quadconfig/project.xml"));

            CHsProject.Open(target);
            Timer t = new Timer() { Interval = 200 };
            // Whichever modal dialog shows is cancelled.
            t.Tick += (o, a) => { Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal); if (f != null) ((Button)f.CancelButton).PerformClick(); };
            t.Start();
            // A cancelled import returns false.
            Assert.False(e.Import(Path.Combine(target, "quadconfig/project.xml"), bundle));
            t.Stop();
            Assert.Equal(before, File.ReadAllText(Path.Combine(target, "quadconfig/project.xml")));
            // No plug-in files were copied, so the target still has as many as the source copy it
            // started equal to.
            Assert.Equal(Directory.GetFiles(Path.Combine(source, "quadconfig/plugins")).Length, Directory.GetFiles(Path.Combine(target, "quadconfig/plugins")).Length);
        }
    }
}
