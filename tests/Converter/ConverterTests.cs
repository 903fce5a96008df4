using System;
using System.IO;
using System.Xml;
using Quadconverter;
using Quadconverter.Datatypes;
using Quadconverter.OutputFiles;
using Xunit;

namespace QuadClient.Tests.Converter
{
	// the Quadconverter's jobs on samples/, run as Program.run runs them
	public class ConverterTests
	{
		/// <summary>
		/// Every run goes through the static CConfig, CProject and CReader state of the same
		/// process, so what an earlier test's run left there is reset before Program.run.
		/// </summary>
		static void Run(string _project, string _out, bool _submit)
		{
			CConfig.Mode = "check";
			// /submit is passed only to the runs that should write hsupload; without it the run
			// must leave no hsupload directory.
			CConfig.readArgs(new[] { "/project:" + _project, "/out:" + _out, "/client:" + Repo.Sample("client"),
				"/templates:" + Repo.Sample("templates"), "/plugins:" + Repo.Sample("plugins"), _submit ? "/submit" : "" });
			// The static form is made once and kept for all later runs in this process.
			if (Form1.form == null) Form1.form = new Form1();
			CProject.globalStatus = 0;
			CReader.designs = null;
			Program.run();
		}

		static XmlDocument Load(string _dir, string _file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(_dir, _file));
			return doc;
		}

		[Fact]
		public void ReadsTemplatesAndPluginPackages()
		{
			string dir = Repo.Temp();
			Form1.form = Form1.form ?? new Form1();
			// The logs go to this test's own temp directory, not to one shared by the tests.
			CLog.init(Path.Combine(dir, "e.log"), Path.Combine(dir, "i.log"));
			CReader.readTemplatesPath(Repo.Sample("templates"));
			CReader.readPluginsPath(Repo.Sample("plugins"));

			CTemplate tpl = CReader.GetTemplate("switch");
			Assert.Equal(CSlot.Slottype.st_ko_num, tpl.slots[0].type);
			Assert.Equal(2, tpl.actions[0].actions[0].op);   // toggle
			// The action holds the template's slot object itself, not an equal copy.
			Assert.Same(tpl.slots[0], tpl.actions[0].actions[0].slot);
			CPlugin plugin = CReader.plugins.Find(p => Path.GetFileName(p.path) == "ajax");
			Assert.Equal("0-9", plugin.id);                   // version.xml's id, not the folder's name
			Assert.Equal("prileto_quad_ajax.CQuadAjax", plugin.namespc);
			Assert.Equal(1, plugin.instanceCount);
		}

		[Fact]
		public void CheckRunOnTheSampleIsCleanAndWritesNoUpload()
		{
			string output = Repo.Temp();
			Run(Repo.Sample("quadconfig"), output, false);

			Assert.Equal("0", Load(output, "quadconfig/transfer/transfer.log").SelectSingleNode("/transfer/state").InnerText);
			Assert.Single(CReader.users);
			// The validator's tree: the sample's only device is the single key of room 0 on floor
			// 0.
			Assert.Same(CReader.devices[0], Assert.Single(CValidator.rootFloors[0].childRooms[0].devicesToUsergroup.Keys));
			Assert.False(Directory.Exists(Path.Combine(output, "hsupload")));
		}

		[Fact]
		public void RoomOnAMissingFloorIsReportedInTransferLog()
		{
			string output = Repo.Temp();
			// Room 200 is moved from floor 100 to floor 999, the missing floor this test is named
			// after.
			Run(Path.Combine(Repo.ProjectCopy(p => p.Replace("room id=\"200\" floorid=\"100\"", "room id=\"200\" floorid=\"999\"")), "quadconfig"), output, false);

			XmlDocument log = Load(output, "quadconfig/transfer/transfer.log");
			Assert.Equal("2", log.SelectSingleNode("/transfer/state").InnerText);
			XmlElement msg = (XmlElement)log.SelectSingleNode("/transfer/msgs/msg");
			Assert.Equal("kfroompar", msg.GetAttribute("key"));
			Assert.Equal("200", msg.GetAttribute("id"));
		}

		[Fact]
		public void FloorOwnParentAndBrowserMenuWithoutUrlAreReportedInTransferLog()
		{
			string output = Repo.Temp();
			// Two faults in one project: floor 100 becomes its own parent, and the web page
			// entry's urlmode goes from 0 to 1.
			Run(Path.Combine(Repo.ProjectCopy(p => p.Replace("floor id=\"100\" floorid=\"0\"", "floor id=\"100\" floorid=\"100\"")
				.Replace("caption=\"Web page\" img=\"web\" list=\"0\" usergrps=\"1\" plugin1=\"500\" pos1=\"0\" urlmode=\"0\"",
					"caption=\"Web page\" img=\"web\" list=\"0\" usergrps=\"1\" plugin1=\"500\" pos1=\"0\" urlmode=\"1\"")), "quadconfig"), output, false);

			XmlDocument log = Load(output, "quadconfig/transfer/transfer.log");
			Assert.Equal("2", log.SelectSingleNode("/transfer/state").InnerText);
			// Keys and ids are joined into one string, so the assert checks the order and that no
			// message is repeated.
			string msgs = "";
			foreach (XmlElement msg in log.SelectNodes("/transfer/msgs/msg"))
				msgs += msg.GetAttribute("key") + " " + msg.GetAttribute("id") + ";";
			Assert.Equal("kfflooown 100;kfbrowsempty 401;", msgs);   // logged once each; the run ends (no endless floor recursion)
		}

		[Fact]
		public void PermissionsAreTheGroupsOfFloorRoomDeviceAndPluginInstance()
		{
			// floor 1+2, room 1, device 1+2 -> KO 1 for group 1; the instance (group 2) links KO 1002 -> KO 2 for group 2
			string project = Path.Combine(Repo.ProjectCopy(p => p.Replace("caption=\"House\" usergrps=\"1\"", "caption=\"House\" usergrps=\"3\"")
				.Replace("deviceid=\"10\" usergrps=\"1\"", "deviceid=\"10\" usergrps=\"3\"")
				.Replace("parent=\"0-9\" caption=\"Web page\" quad_2_pos=\"1\" quad_3_pos=\"1\" usergrps=\"1\"", "parent=\"0-9\" caption=\"Web page\" quad_2_pos=\"1\" quad_3_pos=\"1\" usergrps=\"2\"")), "quadconfig");
			// AppendAllText keeps the sample's lines of co.lst and adds this one after them.
			File.AppendAllText(Path.Combine(project, "transfer/co.lst"), "2|1002\n");
			File.WriteAllText(Path.Combine(project, "plugins/links.xml"), "<links><link id=\"1002\"/></links>");
			File.WriteAllText(Path.Combine(project, "plugins/0-9_500.xml"), "<project><settings starturl=\"http://127.0.0.1/\" tag=\"1002\"/></project>");
			string output = Repo.Temp();
			Run(project, output, true);

			Assert.Equal(new[] { "1|1", "2|2" }, File.ReadAllLines(Path.Combine(output, "hsupload/system/user_ko.txt")));
			Assert.Equal(new[] { "1|1001", "2|1002" }, File.ReadAllLines(Path.Combine(output, "hsupload/system/trans_ko.txt")));
			// Two tags: the sample's 1001 and the linked 1002.
			Assert.Equal(2, Load(output, "hsupload/quad/client/client_project.xml").SelectNodes("/project/tags/tag").Count);
		}

		[Fact]
		public void SubmitWritesTheFilesTheClientDownloads()
		{
			string output = Repo.Temp();
			Run(Repo.Sample("quadconfig"), output, true);

			string quad = Path.Combine(output, "hsupload/quad");
			// Each file is checked on its own, with its name as the message of a failing assert.
			foreach (string f in new[] { "client/client_language.xml", "client/design_0/client_components.xaml.zip", "client/design_0/client_icons.xaml.zip",
				"client/design_1/client_icons.zip", "client/design_1/client_design.xml", "plugins/design_1/design/0-9_design.xml",
				"plugins/language/0-9_language.xml", "plugins/project/0-9_500.xml" })
				Assert.True(File.Exists(Path.Combine(quad, f)), f);

			XmlElement cls = (XmlElement)Load(quad, "client/quad_plugin.xml").SelectSingleNode("/root/classes/plugin_class");
			Assert.Equal("prileto_quad_ajax.dll", cls.GetAttribute("assembly"));
			Assert.Equal("prileto_quad_ajax.CQuadAjax", cls.GetAttribute("class"));
			Assert.Equal("0-9_design.xml", cls.GetAttribute("design"));
			// icons: the client (CHomeServer.startPlugins) queues them only for a class with an "icons" attribute
			XmlElement station = (XmlElement)Load(quad, "client/quad_plugin.xml").SelectSingleNode("/root/classes/plugin_class[@id='1-2']");
			Assert.Equal("Common", station.GetAttribute("iconSource"));
			Assert.Equal("1-2_icons.xaml.zip", station.GetAttribute("icons"));
			Assert.True(File.Exists(Path.Combine(quad, "plugins/design_0/icons/1-2_icons.xaml.zip")));
			XmlElement email = (XmlElement)Load(quad, "client/quad_plugin.xml").SelectSingleNode("/root/classes/plugin_class[@id='1-1']");
			Assert.Equal("Design", email.GetAttribute("iconSource"));
			Assert.Equal("1-1_icons.zip", email.GetAttribute("icons"));
			Assert.True(File.Exists(Path.Combine(quad, "plugins/design_1/icons/1-1_icons.zip")));
			XmlElement inst = (XmlElement)Load(quad, "client/quad_plugin.xml").SelectSingleNode("/root/instances/plugin_instance");
			Assert.Equal("0-9_500.xml", inst.GetAttribute("project"));
			Assert.Equal("1", inst.GetAttribute("group"));
			XmlElement tag = (XmlElement)Load(quad, "client/client_project.xml").SelectSingleNode("/project/tags/tag");
			Assert.Equal("1001", tag.GetAttribute("id"));
			Assert.Equal("1", tag.GetAttribute("ko"));
			Assert.Equal("1|admin|admin|1|1|1|0|0|Administrator", File.ReadAllLines(Path.Combine(output, "hsupload/system/user_stamm.txt"))[0]);
		}
	}
}
