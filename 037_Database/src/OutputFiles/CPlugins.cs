using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Quadconverter.Datatypes;

namespace Quadconverter.OutputFiles
{
	// the quad plug-ins' part of the upload. A plug-in package folder holds, besides version.xml and interface.xml:
	// <assembly>.dll, <design_N>\design.xml, <design_N>\icons.zip, icons.xaml.zip, components.xaml.zip, language.xml (each optional)
	static class CPlugins
	{
		public static Dictionary<long, ulong> archievesToUsergrps;
		public static Dictionary<long, ulong> msgsToUsergrps;
		public static Dictionary<long, ulong> camArchsToUsergrps;

		// the instance's project data as the configuration plug-in writes it: <ProjectPath>\plugins\<parent>_<id>.xml
		internal static string instanceFile(CPluginInstance _inst)
		{
			// For example, parent 7 and id 12 give "7_12.xml".
			return _inst.parent + "_" + _inst.id + ".xml";
		}

		internal static string instanceSource(CPluginInstance _inst)
		{
			return Path.Combine(Path.Combine(CConfig.ProjectPath, "plugins"), instanceFile(_inst));
		}

		// "ns.Class" -> "ns.dll"
		internal static string assembly(CPlugin _p)
		{
			// "a.b.C" gives "a.b.dll". With no dot, or a dot only at index 0, the whole name is
			// used: "Foo" gives "Foo.dll".
			int dot = _p.namespc.LastIndexOf('.');
			return (dot > 0 ? _p.namespc.Substring(0, dot) : _p.namespc) + ".dll";
		}

		// the plug-ins with an instance shown in the QuadClient
		internal static List<CPlugin> used()
		{
			// Each plugin appears once, in the order of its first visible instance. Contains
			// compares references, since CPlugin does not override Equals.
			List<CPlugin> list = new List<CPlugin>();
			foreach (CPluginInstance inst in CReader.pluginInstances)
			{
				if (inst.visibleInQC && !list.Contains(inst.parentPlugin))
					list.Add(inst.parentPlugin);
			}
			return list;
		}

		private static void add(Dictionary<long, ulong> _dict, long _id, ulong _usergrps)
		{
			// Masks are OR-ed, so an id linked by several instances gets the union of their
			// groups.
			_dict[_id] = (_dict.ContainsKey(_id) ? _dict[_id] : 0) | _usergrps;
		}

		// the home-server objects an instance's data links to (ids listed in <ProjectPath>\plugins\links.xml) may be used by
		// the instance's user groups: KOs (by external id, into CConvert.KOsToUsergroups), archives, message and camera archives
		public static void readPluginsKO()
		{
			// These three dictionaries are recreated on each call. CConvert.KOsToUsergroups is
			// only added to, never cleared.
			archievesToUsergrps = new Dictionary<long, ulong>();
			msgsToUsergrps = new Dictionary<long, ulong>();
			camArchsToUsergrps = new Dictionary<long, ulong>();

			List<string> links = new List<string>();
			string linksFile = Path.Combine(Path.Combine(CConfig.ProjectPath, "plugins"), "links.xml");
			if (File.Exists(linksFile))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(linksFile);
				foreach (XmlElement link in doc.GetElementsByTagName("link"))
					links.Add(link.GetAttribute("id"));
			}

			foreach (CPluginInstance inst in CReader.pluginInstances)
			{
				if (!File.Exists(instanceSource(inst))) continue;
				XmlDocument doc = new XmlDocument();
				doc.Load(instanceSource(inst));
				foreach (XmlElement el in doc.GetElementsByTagName("*"))
				{
					foreach (XmlAttribute att in el.Attributes)
					{
						long id;
						// The value must be listed in links.xml and parse as a long. The check is
						// a string match, so "07" does not match "7". Without links.xml nothing is
						// added.
						if (!links.Contains(att.Value) || !long.TryParse(att.Value, out id)) continue;

						// KOs are checked first and keyed by external id; the others are keyed by
						// internal id. An id found in several maps counts only for the first
						// match.
						if (CConvert.internalToExternalKOs.ContainsKey(id))
							add(CConvert.KOsToUsergroups, CConvert.internalToExternalKOs[id], inst.usergrps);
						else if (CConvert.internalToExternalArchives.ContainsKey(id))
							add(archievesToUsergrps, id, inst.usergrps);
						else if (CConvert.internalToExternalMsgs.ContainsKey(id))
							add(msgsToUsergrps, id, inst.usergrps);
						else if (CConvert.internalToExternalCamArchs.ContainsKey(id))
							add(camArchsToUsergrps, id, inst.usergrps);
					}
				}
			}
		}

		// the packages' assembly, designs, icons and language of every plug-in in use, and the instances' project data
		public static void copyPluginsContent()
		{
			string plugins = CClient.hsupload + "\\plugins\\";
			foreach (CPlugin p in used())
			{
				CSystem.copy(Path.Combine(p.path, assembly(p)), plugins + "assembly\\" + assembly(p));
				foreach (string d in CReader.designs)
				{
					CSystem.copy(Path.Combine(Path.Combine(p.path, d), "design.xml"), plugins + d + "\\design\\" + p.id + "_design.xml");
					// Set when any design has icons.zip. It is never reset to false here.
					if (CSystem.copy(Path.Combine(Path.Combine(p.path, d), "icons.zip"), plugins + d + "\\icons\\" + p.id + "_icons.zip"))
						p.hasIcons_zip = true;
				}
				bool common = CSystem.copy(Path.Combine(p.path, CReader.XamlCommonIconsArchive), plugins + CReader.nameDesign0 + "\\icons\\" + p.id + "_" + CReader.XamlCommonIconsArchive);
				// Design icons plus common icons give Mixed, design icons alone Design, common
				// icons alone Common, neither None.
				p.SetIconSource(p.hasIcons_zip ? (common ? "Mixed" : "Design") : (common ? "Common" : "None"));
				CSystem.copy(Path.Combine(p.path, "language.xml"), plugins + "language\\" + p.id + "_language.xml");
			}
			foreach (CPluginInstance inst in CReader.pluginInstances)
			{
				// Only visible instances' data is copied, matching the project attribute in
				// quad_plugin.xml.
				if (inst.visibleInQC)
					CSystem.copy(instanceSource(inst), plugins + "project\\" + instanceFile(inst));
			}
		}
	}
}
