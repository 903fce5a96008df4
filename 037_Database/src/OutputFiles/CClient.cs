using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Quadconverter.Datatypes;

namespace Quadconverter.OutputFiles
{
	// the files the QuadClient downloads (hsupload\quad\client, hsupload\quad\plugins), from the client design sources
	// (ClientPath: client_language.xml, design_0\client_icons.xaml.zip, design_0\client_components.xaml.zip,
	// design_N\client_design.xml, design_N\client_icons.zip), the templates used (optional in a template folder:
	// language.xml, icons.xaml.zip, components.xaml.zip, design_N\icons.zip), the plug-in packages and the project
	static class CClient
	{
		/// <summary>
		/// Has a leading backslash because it is appended to CConfig.OutputPath, not combined with
		/// it.
		/// </summary>
		public static string hsupload = "\\hsupload\\quad";

		private static string client(string _file)
		{
			return hsupload + "\\client\\" + _file;
		}

		/// <summary>
		/// The client's own file comes first, then one path per template in list order. The paths
		/// may not exist; merge and the callers skip missing ones.
		/// </summary>
		private static List<string> sources(string _clientFile, List<CTemplate> _tpls, string _tplFile)
		{
			List<string> list = new List<string>();
			list.Add(Path.Combine(CConfig.ClientPath, _clientFile));
			foreach (CTemplate tpl in _tpls)
				list.Add(Path.Combine(Path.Combine(CConfig.TemplatesPath, tpl.id), _tplFile));
			return list;
		}

		public static void ClearHSUpload()
		{
			// Removes the whole output hsupload tree, including hsupload\system, so this must run
			// before any writer.
			string dir = CFileIO.local(CConfig.OutputPath + "\\hsupload");
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
		}

		// design_N\client_icons.zip per design, design_0\client_icons.xaml.zip
		public static void mergeClientIcons(List<CTemplate> _tpls)
		{
			// Per design, the client's icons and each template's icons for that design go into one
			// zip. If none of the sources exist, no zip is written.
			foreach (string d in CReader.designs)
				CSystem.merge(sources(Path.Combine(d, "client_icons.zip"), _tpls, Path.Combine(d, "icons.zip")), client(d + "\\client_icons.zip"));
			string xamlIcons = "client_" + CReader.XamlCommonIconsArchive;
			CSystem.merge(sources(Path.Combine(CReader.nameDesign0, xamlIcons), _tpls, CReader.XamlCommonIconsArchive), client(CReader.nameDesign0 + "\\" + xamlIcons));
		}

		// design_0\client_components.xaml.zip: the XAML control templates
		public static void mergeClientTemplates(List<CTemplate> _tpls)
		{
			string components = "client_" + CReader.XamlComponentsArchive;
			CSystem.merge(sources(Path.Combine(CReader.nameDesign0, components), _tpls, CReader.XamlComponentsArchive), client(CReader.nameDesign0 + "\\" + components));
		}

		// the plug-ins' XAML components: plugins\design_0\design\<id>_components.xaml.zip
		public static void CopyXamlComponents()
		{
			// UseComponents is true only when the package has the archive. Run this before
			// write_quad_plugin_xml, which writes the flag.
			foreach (CPlugin p in CPlugins.used())
				p.UseComponents = CSystem.copy(Path.Combine(p.path, CReader.XamlComponentsArchive), hsupload + "\\plugins\\" + CReader.nameDesign0 + "\\design\\" + p.id + "_" + CReader.XamlComponentsArchive);
		}

		// client_language.xml: the client's texts and the used templates' texts, <root><text key default><lang id value/></text></root>
		public static void write_client_language_xml(List<CTemplate> _tpls)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement("root"));
			foreach (string src in sources("client_language.xml", _tpls, "language.xml"))
			{
				// Missing sources are skipped. With none at all, an empty <root/> is still
				// written.
				if (!File.Exists(src)) continue;
				XmlDocument lang = new XmlDocument();
				lang.Load(src);
				// Text elements are appended as they come. The same key from the client and from a
				// template appears twice; nothing is merged.
				foreach (XmlNode text in lang.GetElementsByTagName("text"))
					doc.DocumentElement.AppendChild(doc.ImportNode(text, true));
			}
			string file = client("client_language.xml");
			CFileIO.checkDirs(CFileIO.local(CConfig.OutputPath + file));
			doc.Save(CFileIO.local(CConfig.OutputPath + file));
			CSystem.filelist.Add(file);
		}

		public static void write_client_design_xml()
		{
			foreach (string d in CReader.designs)
			{
				// design_0 is left out here and handled by write_client_design0_xml only when it
				// is selected.
				if (d != CReader.nameDesign0)
					CSystem.copy(Path.Combine(Path.Combine(CConfig.ClientPath, d), "client_design.xml"), client(d + "\\client_design.xml"));
			}
		}

		// design_0 (device independent): the source project2html reads beside the client design sources
		public static void write_client_design0_xml()
		{
			if (CReader.IsDesignSelected(CReader.nameDesign0))
				CSystem.copy(Path.Combine(Path.Combine(CConfig.ClientPath, CReader.nameDesign0), "client_design.xml"), client(CReader.nameDesign0 + "\\client_design.xml"));
		}

		internal static XmlWriter create(string _file)
		{
			// The file is listed in filelist before it is written. The caller must dispose the
			// writer, or the file stays incomplete.
			string fullFile = CFileIO.local(CConfig.OutputPath + _file);
			CFileIO.checkDirs(fullFile);
			CSystem.filelist.Add(_file);
			XmlWriterSettings set = new XmlWriterSettings();
			set.Indent = true;
			// UTF-8 without a byte order mark.
			set.Encoding = new UTF8Encoding(false);
			return XmlWriter.Create(fullFile, set);
		}

		// writes name/value pairs as attributes
		private static void attrs(XmlWriter _xml, params object[] _pairs)
		{
			// _pairs must alternate name and value. An odd count throws at i + 1. A bool becomes
			// "1"/"0" and null becomes "".
			for (int i = 0; i < _pairs.Length; i += 2)
			{
				object v = _pairs[i + 1];
				_xml.WriteAttributeString((string)_pairs[i], v is bool ? ((bool)v ? "1" : "0") : (v ?? "").ToString());
			}
		}

		// a plug-in command of a menu or MyTouch button (prileto_net.CCommand type 2)
		private static void plugin(XmlWriter _xml, long _id, long _pos)
		{
			// An id of 0 or less means no plug-in is set, so no cmd element is written.
			if (_id <= 0) return;
			_xml.WriteStartElement("cmd");
			attrs(_xml, "type", 2, "plugin_id", _id, "pos", _pos);
			_xml.WriteEndElement();
		}

		private static void urls(XmlWriter _xml, int _mode, string _u0, string _u1, string _u2, string _u3, string _u4, string _u5, bool _sb)
		{
			attrs(_xml, "urlmode", _mode, "url0", _u0, "url1", _u1, "url2", _u2, "url3", _u3, "url4", _u4, "url5", _u5, "sb", _sb);
		}

		private static void floor(XmlWriter _xml, CFloor _f)
		{
			_xml.WriteStartElement("floor");
			attrs(_xml, "id", _f.id, "text", _f.text, "group", _f.usergroup, "visibleinqc", _f.isVisibleInQC, "visibleiniphone", _f.isVisibleInIPhone, "visibleinandroid", _f.isVisibleInAndroid);
			foreach (CFloor child in _f.childFloors) floor(_xml, child);
			foreach (CRoom r in _f.childRooms)
			{
				_xml.WriteStartElement("room");
				attrs(_xml, "id", r.id, "text", r.text, "ftext", r.ftext, "group", r.usergroup, "bg", r.bgimg, "visible", r.isVisible,
					"visibleinqc", r.isVisibleInQC, "visibleiniphone", r.isVisibleInIPhone, "visibleinandroid", r.isVisibleInAndroid);
				foreach (CDevice d in r.devicesToUsergroup.Keys)
				{
					_xml.WriteStartElement("device");
					attrs(_xml, "id", d.id, "text", r.devicesToCaption[d], "group", r.devicesToUsergroup[d], "covisible", r.devicesToVisibility[d],
						"visibleiniphone", r.devicesToIphoneVisibility[d], "visibleinqc", r.devicesToQCVisibility[d], "visibleinandroid", r.devicesToAndroidVisibility[d]);
					_xml.WriteEndElement();
				}
				_xml.WriteEndElement();
			}
			_xml.WriteEndElement();
		}

		// client_project.xml: settings, the tag list (internal id -> external KO, read by prileto_net.CTags), the devices
		// with their template's slots, parameters and actions, the floor/room tree, functions, menus, MyTouch buttons, browsers.
		// Ids of KOs, scenes and sequences are the project's internal ids; group = user-group mask
		public static void write_project_xml(List<CFloor> _rootFloors)
		{
			using (XmlWriter xml = create(client("client_project.xml")))
			{
				xml.WriteStartElement("project");
				xml.WriteStartElement("settings");
				attrs(xml, "co1", CReader.qcheader_co1, "co2", CReader.qcheader_co2, "roomlist_bg", CReader.roomlistBGimg, "menu_bg", CReader.menuBGimg,
					"browser_timeout", CReader.browserTimeout, "iphone", CReader.useIphoneClient);
				xml.WriteEndElement();

				xml.WriteStartElement("tags");
				foreach (KeyValuePair<long, long> ie in CConvert.internalToExternalKOs)
				{
					// Only KOs with a user-group entry get a tag. Run CPlugins.readPluginsKO first
					// so that KOs linked only from plug-in data are included.
					if (!CConvert.KOsToUsergroups.ContainsKey(ie.Value)) continue;
					xml.WriteStartElement("tag");
					attrs(xml, "id", ie.Key, "ko", ie.Value);
					xml.WriteEndElement();
				}
				xml.WriteEndElement();

				xml.WriteStartElement("devices");
				foreach (CDevice d in CReader.devices)
				{
					xml.WriteStartElement("device");
					// timer is 0 for a device without a timer, whatever timer_id holds.
					attrs(xml, "id", d.id, "text", d.caption, "tpl", d.tpl.id, "subtpl", d.subtplID, "timer", d.has_timer ? d.timer_id : 0, "co_timer", d.ko_activate);
					foreach (KeyValuePair<CSlot, long> s in d.tplToslotIDs)
					{
						xml.WriteStartElement("slot");
						attrs(xml, "id", s.Key.id, "type", s.Key.type, "value", s.Value);
						xml.WriteEndElement();
					}
					foreach (KeyValuePair<CParameter, string> p in d.tpl2Params)
					{
						xml.WriteStartElement("param");
						attrs(xml, "id", p.Key.id, "value", p.Value);
						xml.WriteEndElement();
					}
					foreach (CAction a in d.tpl.actions)
					{
						xml.WriteStartElement("action");
						attrs(xml, "text", a.text);
						foreach (CActionCmd c in a.actions)
						{
							xml.WriteStartElement("cmd");
							// The value is resolved per device, so devices sharing a template can
							// write different values.
							attrs(xml, "op", c.op, "slot", c.slot_id, "src", c.source == null ? "" : c.source.id, "value", c.GetValue(d));
							xml.WriteEndElement();
						}
						xml.WriteEndElement();
					}
					xml.WriteEndElement();
				}
				xml.WriteEndElement();

				xml.WriteStartElement("floors");
				foreach (CFloor f in _rootFloors) floor(xml, f);
				xml.WriteEndElement();

				xml.WriteStartElement("functions");
				foreach (CFunction f in CReader.functiones)
				{
					xml.WriteStartElement("function");
					attrs(xml, "id", f.id, "text", f.caption, "path", f.path, "useroomtext", f.useroomtext, "bg", f.bgimg);
					foreach (CFunctionDevice fd in f.functiondevices)
					{
						// Function devices without a device are left out.
						if (fd.device != null) fd.WriteToXML(xml);
					}
					xml.WriteEndElement();
				}
				xml.WriteEndElement();

				xml.WriteStartElement("menus");
				foreach (CMenu m in CReader.menues)
				{
					xml.WriteStartElement("menu");
					attrs(xml, "id", m.id, "text", m.caption, "img", m.img, "line1", m.line1, "line2", m.line2, "list", m.list, "room", m.roomID,
						"floor", m.floorID, "function", m.functionID, "group", m.usergrps, "hierarchic", m.hierarchic, "op", m.op, "co", m.ko, "val", m.val,
						"visibleinqc", m.visibleInQC, "visibleiniphone", m.visibleInIPhone, "visibleinandroid", m.visibleInAndroid,
						"app_url_iphone", m.appURL_iPhone, "app_download_iphone", m.downloadURL_iPhone, "app_url_ipad", m.appURL_iPad,
						"app_download_ipad", m.downloadURL_iPad, "app_url_android", m.appURL_Android, "app_download_android", m.downloadURL_Android,
						"state", m.state_type, "co_state", m.ko_state, "color_on", m.color_on, "color_off", m.color_off, "value_led_red", m.value_red,
						"value_led_green", m.value_green, "value_led_blue", m.value_blue, "value_led_yellow", m.value_yellow,
						"value_led_white", m.value_white, "value_led_orange", m.value_orange, "counter_type", m.counter_type);
					urls(xml, m.urlmode, m.url0, m.url1, m.url2, m.url3, m.url4, m.url5, m.sb);
					plugin(xml, m.plugin1ID, m.plugin1Pos);
					plugin(xml, m.plugin2ID, m.plugin2Pos);
					plugin(xml, m.plugin3ID, m.plugin3Pos);
					xml.WriteEndElement();
				}
				xml.WriteEndElement();

				xml.WriteStartElement("mytouch");
				foreach (CMyTouchButtons set in CReader.myTouchButtons)
				{
					xml.WriteStartElement("buttons");
					attrs(xml, "id", set.id, "group", set.usergrps, "mode", set.mode, "bg", set.bg);
					foreach (CMyTouchButton b in set.buttons)
					{
						xml.WriteStartElement("button");
						attrs(xml, "id", b.id, "text", b.caption, "img", b.img, "list", b.list, "group", b.usergrps, "room", b.roomID, "floor", b.floorID,
							"function", b.functionID, "op", b.op, "co", b.ko, "val", b.val, "close", b.close);
						urls(xml, b.urlmode, b.url0, b.url1, b.url2, b.url3, b.url4, b.url5, b.sb);
						plugin(xml, b.plugin1ID, b.plugin1Pos);
						plugin(xml, b.plugin2ID, b.plugin2Pos);
						plugin(xml, b.plugin3ID, b.plugin3Pos);
						xml.WriteEndElement();
					}
					xml.WriteEndElement();
				}
				xml.WriteEndElement();

				xml.WriteStartElement("browsers");
				foreach (CBrowser b in CReader.browsers)
				{
					xml.WriteStartElement("browser");
					attrs(xml, "id", b.id, "text", b.caption, "group", b.usergrps);
					urls(xml, b.urlmode, b.url0, b.url1, b.url2, b.url3, b.url4, b.url5, b.sb);
					xml.WriteEndElement();
				}
				xml.WriteEndElement();
				xml.WriteEndElement();
			}
		}

		// quad_plugin.xml as prileto_net.CQuads reads it: the classes in use and the instances shown in the QuadClient
		public static void write_quad_plugin_xml()
		{
			using (XmlWriter xml = create(client("quad_plugin.xml")))
			{
				xml.WriteStartElement("root");
				xml.WriteStartElement("classes");
				foreach (CPlugin p in CPlugins.used())
				{
					xml.WriteStartElement("plugin_class");
					attrs(xml, "id", p.id, "master_id", p.masterID, "assembly", CPlugins.assembly(p), "class", p.namespc,
						"useComponents", p.UseComponents ? "true" : "false", "iconSource", p.IconSource);
					// At most one design attribute: the first design whose design.xml exists. The
					// file name carries no design, because copyPluginsContent uses the same name
					// under every design folder.
					foreach (string d in CReader.designs)
					{
						if (File.Exists(Path.Combine(Path.Combine(p.path, d), "design.xml")))
						{
							attrs(xml, "design", p.id + "_design.xml");
							break;
						}
					}
					// hasIcons_zip and IconSource are set by CPlugins.copyPluginsContent, which
					// must run before this.
					if (p.hasIcons_zip) attrs(xml, "icons", p.id + "_icons.zip");
					else if (p.IconSource == CPlugin.GraphicsSource.Common) attrs(xml, "icons", p.id + "_" + CReader.XamlCommonIconsArchive); // the client queues icons only with this attribute
					if (File.Exists(Path.Combine(p.path, "language.xml"))) attrs(xml, "language", p.id + "_language.xml");
					xml.WriteEndElement();
				}
				xml.WriteEndElement();

				xml.WriteStartElement("instances");
				foreach (CPluginInstance inst in CReader.pluginInstances)
				{
					if (!inst.visibleInQC) continue;
					CPlugin p = inst.parentPlugin;
					xml.WriteStartElement("plugin_instance");
					// master_id is empty when the plug-in is its own master. quad_1 is always 1.
					attrs(xml, "id", inst.id, "class", p.id, "master_id", p.masterID == p.id ? "" : p.masterID, "title", inst.caption,
						"group", inst.usergrps, "coCallPlugIn", inst.coCallPlugIn, "quad_1", 1, "quad_2", inst.quad_2_pos, "quad_3", inst.quad_3_pos);
					// project is written only when the instance's source data exists. userdef is
					// written for every remanent plug-in regardless.
					if (File.Exists(CPlugins.instanceSource(inst))) attrs(xml, "project", CPlugins.instanceFile(inst));
					if (p.remanent) attrs(xml, "userdef", CPlugins.instanceFile(inst));
					xml.WriteEndElement();
				}
				xml.WriteEndElement();
				xml.WriteEndElement();
			}
		}
	}
}
