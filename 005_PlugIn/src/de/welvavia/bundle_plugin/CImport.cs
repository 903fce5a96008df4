/*
 * Merges a bundle archive into a saved project XML file. Import asks the user to save, backs up
 * the project, extracts the archive with BibZip and loads both XML documents. It then gives every
 * bundle element a fresh id from the shared counter _maxid, which starts at the project's info
 * "mid". Each update method renumbers its elements and rewrites the references to them inside the
 * bundle, so all of them must run before the insert calls copy nodes into _project. Finally "mid"
 * is written back, the project is saved and the extracted folder is removed.
 */
using System;
using System.IO;

using System.Collections.Generic;

using System.Xml;
using System.Windows.Forms;
using System.Text;
using de.welvavia.config_net;
using de.welvavia.config_lib;
using ICSharpCode.SharpZipLib.Zip;

namespace de.welvavia.bundle_plugin
{
	/// <summary>
	/// Holds one import run's state: the two documents, the id counter and the marker attributes
	/// collected from the bundle.
	/// </summary>
	public class CImport {
		/// <summary>
		/// Highest id handed out so far; seeded from the project's "mid" attribute and stored back
		/// into it after the merge.
		/// </summary>
		private int _maxid;
		private XmlDocument _project = new XmlDocument();
		private XmlDocument _bundle = new XmlDocument();
		private OpenFileDialog ofdBundle = new OpenFileDialog();
		private OpenFileDialog ofdProject = new OpenFileDialog();
		/// <summary>
		/// Maps each attribute value containing "#Object-Type:#" to every bundle attribute carrying
		/// that value; the lists hold the bundle's own attribute nodes and are handed to
		/// ImportForm.
		/// </summary>
		private Dictionary<string, List<XmlAttribute>> codic = new Dictionary<string, List<XmlAttribute>>();
		/// <summary>
		/// Caption of the hidden room that receives the room devices; replaced by ImportForm's
		/// roomname once the bundle is loaded.
		/// </summary>
		private string imported_functions_name = CTranslate.Instance.Translate("#bundle_imported_functions");

		/// <summary>
		/// Konstruktor
		/// </summary>
		public CImport() {
			// Each filter is a description|pattern pair: bundles default to .qclib and projects to
			// .xml, and both allow all files.
			ofdBundle.DefaultExt = "*.qclib";
			ofdBundle.Filter = "*.qclib|*.qclib|Alle Dateien|*.*";
			ofdProject.DefaultExt = "*.xml";
			ofdProject.Filter = "*.xml|*.xml|Alle Dateien|*.*";
		}

		/// <summary>
		/// Importieren eines Bundles
		/// </summary>
		/// <param name="project">Pfad zur Projektdatei</param>
		/// <param name="bundle">Pfad zur Bundledatei</param>
		public bool Import(string project,string bundle) {
			//QC-Datei muss bereits gespeichert sein
			if (FDock.needsSave()) {
				// OK saves the project and clears its unsaved flag before importing; Cancel aborts
				// with false.
				DialogResult _r = MessageBox.Show(CTranslate.Instance.Translate("#bundle_ask_save"),
					CTranslate.Instance.Translate("#msg.question"), MessageBoxButtons.OKCancel,
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				if (_r == DialogResult.OK) {
					CHsProject.Project.Save();
					FDock.wasSaved();
				}
				else if (_r == DialogResult.Cancel) {
					return false;
				}
			}

			// The backup is taken before any file is read or written.
			CHsProject.Project.CreateBackup(CTranslate.Instance.Translate("#bundle_backup_text"));

			string b = null;

			ofdBundle.FileName = string.Empty;
			// A dialog opens only when the argument is null; if the user cancels it, the path
			// stays null and the existence checks below fail.
			if (bundle == null && ofdBundle.ShowDialog() == DialogResult.OK) {
				bundle = ofdBundle.FileName;
			}
			if (project == null && ofdProject.ShowDialog() == DialogResult.OK) {
				project = ofdProject.FileName;
			}

			// The extraction folder is created even when the bundle file is missing, so RemoveBib
			// runs on both exit paths; b stays null unless bundle.xml was extracted.
			BibZip _bmanager = new BibZip(bundle, CHsProject.Project.ProjectPath);
			_bmanager.CreateBib();
			if (File.Exists(bundle)) {
				_bmanager.ExtractBibZip();
				b = Path.Combine( _bmanager.BibPath, "bundle.xml");
			}

			// Short-circuit order: the bundle, and with it the ImportForm dialog, is loaded only
			// after the project loaded successfully.
			if (File.Exists(b) && File.Exists(project) && loadProject(project) && loadBundle(b)) {
				XmlNode _xn = _project.DocumentElement;
				XmlElement _info = (XmlElement)_xn.SelectSingleNode("//info");
				// A missing or malformed "mid" gives 0, so new ids then start at 1.
				_maxid = parseInt(_info.GetAttribute("mid"));

				// updateRooms checks each room's floorid against the bundle's ids before
				// updateFloors renumbers the floors and rewrites those floorid attributes to the
				// new floor ids.
				XmlNodeList _users = updateUsers();
				XmlNodeList _rooms = updateRooms();
				XmlNodeList _floors = updateFloors();
				XmlNodeList _devices = updateDevices();
				XmlNodeList _menues = updateMenues();
				XmlNodeList _fkts = updateFunctions();
				XmlNodeList _plugins = updatePlugins();
				XmlNodeList _browsers = updateBrowsers();
				XmlNodeList _mytouchbtns = updateMyTouch();
				XmlNodeList _usergrps = updateUsergrps();
				XmlNodeList _roomdevices = updateRoomDevices();



				insertChilds("users", _users);
				insertChilds("rooms", _rooms);
				// Floors go into the same "rooms" container as rooms.
				insertChilds("rooms", _floors);
				insertChilds("devices", _devices);
				insertChilds("menues", _menues);
				insertChilds("functions", _fkts);
				insertChilds("plugins", _plugins);
				insertChilds("browsers", _browsers);
				insertChilds("mytouch", _mytouchbtns);
				// User groups are not appended: each one only overwrites a project group with the
				// same id.
				replaceChilds("usergrps", _usergrps);
				insertRoomDevices(_roomdevices, imported_functions_name);

				// Storing the counter keeps later id assignments above every id used by this
				// import.
				_info.SetAttribute("mid", getId().ToString());

				saveProject(project);
				_bmanager.RemoveBib();
				return true;
			}
			_bmanager.RemoveBib();
			return false;
		}

		/// <summary>
		/// Returns the first element with this tag anywhere in the document, or null when there is
		/// none.
		/// </summary>
		private XmlNode firstNode(XmlDocument doc, string name) {
			XmlNode _r = null;
			try {
				_r = doc.GetElementsByTagName(name).Item(0);
			}
			catch {
				return null;
			}
			return _r;
		}

		/// <summary>
		/// Appends imported copies under the project's first element named nodename, creating it
		/// under the root if needed. The count returned includes merged nodes.
		/// </summary>
		private int insertChilds(string nodename, XmlNodeList nodes) {
			XmlNode _r = firstNode(_project, nodename);
			if (_r == null && nodes != null) {
				XmlNode _x = _project.DocumentElement;
				_r = _x.AppendChild(_project.CreateElement(nodename));
			}

			if (_r != null && nodes != null) {
				XmlNode _xn;

				foreach (XmlNode _n in nodes) {
					// ImportNode makes a deep copy owned by _project; the bundle node stays
					// untouched.
					_xn = _project.ImportNode(_n, true);
					// A function whose key matches an existing child of the container is merged:
					// e.g. a bundle function key="k1" with two children adds those two children to
					// the project's k1 function, and no new function is appended.
					if (_xn.Name == "function") {
						string key = ((XmlElement)_xn).GetAttribute("key");
						XmlElement _match = (XmlElement)_r.SelectSingleNode("*[@key = '" + key + "']");
						if (_match != null) {
							foreach (XmlNode _xn2 in _xn.ChildNodes) {
								XmlNode _xn3 = _project.ImportNode(_xn2, true);
								_match.AppendChild(_xn3);
							}
							continue;
						}
					}
					else if (_xn.Name == "plugin" && _xn.FirstChild != null) {
						string _file = Path.Combine("quadconfig", "plugins", ((XmlElement)_xn).GetAttribute("parent") + "_" + ((XmlElement)_xn).GetAttribute("id") + ".xml");
						string _path = Path.Combine(CHsProject.Project.ProjectPath, _file);
						string _dir = Path.Combine(CHsProject.Project.ProjectPath, "quadconfig", "plugins");
						// The resolved path must lie inside the plugins folder; otherwise nothing
						// is written and the path is logged.
						if (isInsideFolder(_dir, _path)) {
							XmlWriterSettings _settings = new XmlWriterSettings();
							_settings.Indent = true;
							// XmlWriter.Create creates or overwrites the file; write errors are
							// logged and the import continues.
							using (XmlWriter _w = XmlWriter.Create(_path, _settings)) {
								try {
									(_xn.FirstChild as XmlElement).WriteTo(_w);
									_w.Flush();
								}
								catch (Exception _e) {
									CLog.Error.Log(_e.Message);
								}
							}
						}
						else {
							CLog.Error.Log("Invalid plugin file path: " + _file);
						}
						// The child is removed even when it was not written, so the project keeps
						// only the plugin element and its attributes.
						_xn.RemoveChild(_xn.FirstChild);
					}

					_r.AppendChild(_xn);
				}
				return nodes.Count;
			}
			return 0;
		}

		/// <summary>
		/// Each imported usergrp replaces the project usergrp with the same id; groups without a
		/// match are dropped. The count returned includes dropped ones.
		/// </summary>
		private int replaceChilds(string nodename, XmlNodeList nodes) {
			XmlNode _r = firstNode(_project, nodename);
			if (_r == null && nodes != null) {
				XmlNode _x = _project.DocumentElement;
				_r = _x.AppendChild(_project.CreateElement(nodename));
			}
			if (_r != null && nodes != null) {
				foreach (XmlNode _n in nodes) {
					XmlNode _xn = _project.ImportNode(_n, true);
					XmlNode a = _r.SelectSingleNode("usergrp[@id = '" + _xn.Attributes.GetNamedItem("id").Value + "']");
					if (a != null)
						_r.ReplaceChild(_xn, a);
				}
				return nodes.Count;
			}
			return 0;
		}

		/// <summary>
		/// Wraps all room devices in one new room, which is appended to the "rooms" container.
		/// </summary>
		private int insertRoomDevices(XmlNodeList nodes, String caption = "#bundle_imported_functions") {
			string x = "rooms";
			XmlNode _xr = firstNode(_project, x);
			if (_xr == null && nodes != null) {
				XmlNode _x = _project.DocumentElement;
				_xr = _x.AppendChild(_project.CreateElement(x));
			}

			XmlElement _r = _project.CreateElement("room");
			// The id is drawn before the null check, so the counter advances even when the bundle
			// has no roomdevices.
			_r.SetAttribute("id", newId().ToString());
			_r.SetAttribute("floorid", "0");
			_r.SetAttribute("caption", CTranslate.Instance.Translate(caption));
			_r.SetAttribute("usergrps", "0");
			// Fixed attributes: floor 0, usergrps 0, not visible; caption and ftext both come from
			// the translated caption.
			_r.SetAttribute("visible", "False");
			_r.SetAttribute("qc", "True");
			_r.SetAttribute("gipc", "True");
			_r.SetAttribute("gac", "True");
			_r.SetAttribute("ftext", CTranslate.Instance.Translate(caption));
			_r.SetAttribute("bg", "");

			// The room is attached only when the bundle had a roomdevices element; otherwise the
			// built element is discarded.
			if (_r != null && _xr != null && nodes != null) {
				foreach (XmlNode _n in nodes) {
					XmlNode _xn = _project.ImportNode(_n, true);
					_r.AppendChild(_xn);
				}
				_xr.AppendChild(_r);
				return nodes.Count;
			}

			return 0;
		}

		/// <summary>
		/// Only the users' id attributes change; no references to users are rewritten.
		/// </summary>
		private XmlNodeList updateUsers() {
			XmlNodeList users = _bundle.GetElementsByTagName("user");
			foreach (XmlNode _xn in users) {
				((XmlElement)_xn).SetAttribute("id", newId().ToString());
			}
			return users;
		}

		/// <summary>
		/// Returned unchanged so replaceChilds can match the groups by their original ids.
		/// </summary>
		private XmlNodeList updateUsergrps() {
			return _bundle.GetElementsByTagName("usergrp");
		}

		/// <summary>
		/// Gives each room a new id and redirects every bundle element whose room attribute held
		/// the old id. The _done set stops a reference from being redirected twice. E.g. with mid=4
		/// and old room ids 7 then 5, room 7 becomes 5 and its refs are set to "5"; room 5 then
		/// becomes 6 and skips those already rewritten refs.
		/// </summary>
		private XmlNodeList updateRooms() {
			XmlNode _xn = _bundle.DocumentElement;
			XmlNodeList rooms = _bundle.GetElementsByTagName("room");
			HashSet<XmlNode> _done = new HashSet<XmlNode>();
			foreach (XmlNode room in rooms) {
				String nid = newId().ToString();
				String oid = ((XmlElement)room).GetAttribute("id");
				((XmlElement)room).SetAttribute("id", nid);

				XmlNodeList nodelist = _xn.SelectNodes("//*[@room = '" + oid + "']");
				foreach (XmlNode node in nodelist) {
					if (_done.Add(node))
						((XmlElement)node).SetAttribute("room", nid);
				}

				String floorid = ((XmlElement)room).GetAttribute("floorid");
				// A floorid that matches no element id in the bundle is reset to 0.
				if (floorid != "0") {
					XmlNode _xloc = _xn.SelectSingleNode("//*[@id = '" + floorid + "']");

					if (_xloc == null) {
						((XmlElement)room).SetAttribute("floorid", "0");
					}
				}

				// Every child of a room also gets a fresh id.
				foreach (XmlNode node in room.ChildNodes) {
					((XmlElement)node).SetAttribute("id", newId().ToString());
				}
			}
			return rooms;
		}

		/// <summary>
		/// Enumerating the node walks its children, and each gets a new id; null is returned when
		/// the element is absent, which makes insertRoomDevices add nothing.
		/// </summary>
		private XmlNodeList updateRoomDevices() {
			XmlNode _xn = _bundle.DocumentElement;
			XmlNode _roomdevices = _xn.SelectSingleNode("//roomdevices");
			if (_roomdevices != null) {
				foreach (XmlNode _rd in _roomdevices) {
					((XmlElement)_rd).SetAttribute("id", newId().ToString());
				}
				return _roomdevices.ChildNodes;
			}
			return null;
		}

		/// <summary>
		/// Same scheme as updateRooms, applied to both the "floorid" and "floor" attributes, each
		/// with its own done set.
		/// </summary>
		private XmlNodeList updateFloors() {
			XmlNode _xn = _bundle.DocumentElement;
			XmlNodeList floors = _bundle.GetElementsByTagName("floor");
			HashSet<XmlNode> _doneFloorid = new HashSet<XmlNode>();
			HashSet<XmlNode> _doneFloor = new HashSet<XmlNode>();
			foreach (XmlNode floor in floors) {
				string _nId = newId().ToString();
				string _oId = ((XmlElement)floor).GetAttribute("id");
				((XmlElement)floor).SetAttribute("id", _nId);

				XmlNodeList _nl = _xn.SelectNodes("//*[@floorid = '" + _oId + "']");
				foreach (XmlNode _n in _nl) {
					if (_doneFloorid.Add(_n))
						((XmlElement)_n).SetAttribute("floorid", _nId);
				}
				_nl = _xn.SelectNodes("//*[@floor = '" + _oId + "']");
				foreach (XmlNode _n in _nl) {
					if (_doneFloor.Add(_n))
						((XmlElement)_n).SetAttribute("floor", _nId);
				}

				// A floor's own floorid is reset to 0 when no element in the bundle has that id.
				String _loc = ((XmlElement)floor).GetAttribute("floorid");
				if (_loc != "0") {
					XmlNode _xloc = _xn.SelectSingleNode("//*[@id = '" + _loc + "']");

					if (_xloc == null) {
						((XmlElement)floor).SetAttribute("floorid", "0");
					}
				}
			}
			return floors;
		}

		/// <summary>
		/// Rewrites "deviceid" references, each element at most once.
		/// </summary>
		private XmlNodeList updateDevices() {
			XmlNode _xn = _bundle.DocumentElement;
			XmlNodeList devices = _bundle.GetElementsByTagName("device");
			HashSet<XmlNode> _done = new HashSet<XmlNode>();
			foreach (XmlNode device in devices) {
				string _nId = newId().ToString();
				String _oId = ((XmlElement)device).GetAttribute("id");
				((XmlElement)device).SetAttribute("id", _nId);
				XmlNodeList _nl = _xn.SelectNodes("//*[@deviceid = '" + _oId + "']");
				foreach (XmlNode _n in _nl) {
					if (_done.Add(_n))
						((XmlElement)_n).SetAttribute("deviceid", _nId);
				}
			}
			return devices;
		}

		private XmlNodeList updateMenues() {
			XmlNodeList menues = _bundle.GetElementsByTagName("menu");
			foreach (XmlNode _xn in menues) {
				((XmlElement)_xn).SetAttribute("id", newId().ToString());
			}
			return menues;
		}

		/// <summary>
		/// Rewrites "function" references like updateRooms and gives every child of a function a
		/// new id.
		/// </summary>
		private XmlNodeList updateFunctions() {
			XmlNode _xn = _bundle.DocumentElement;
			XmlNodeList functions = _bundle.GetElementsByTagName("function");
			HashSet<XmlNode> _done = new HashSet<XmlNode>();
			foreach (XmlNode function in functions) {
				String nid = newId().ToString();
				String oid = ((XmlElement)function).GetAttribute("id");
				((XmlElement)function).SetAttribute("id", nid);

				XmlNodeList nodelist = _xn.SelectNodes("//*[@function = '" + oid + "']");
				foreach (XmlNode node in nodelist) {
					if (_done.Add(node))
						((XmlElement)node).SetAttribute("function", nid);
				}

				foreach (XmlNode _f in function.ChildNodes) {
					((XmlElement)_f).SetAttribute("id", newId().ToString());
				}
			}
			return functions;
		}

		/// <summary>
		/// References in "plugin1" and "plugin2" are redirected before the plugin's own id changes;
		/// that new id later names the plugin's file in insertChilds.
		/// </summary>
		private XmlNodeList updatePlugins() {
			XmlNode _xn = _bundle.DocumentElement;
			XmlNodeList plugins = _bundle.GetElementsByTagName("plugin");
			HashSet<XmlNode> _donePlugin1 = new HashSet<XmlNode>();
			HashSet<XmlNode> _donePlugin2 = new HashSet<XmlNode>();
			foreach (XmlNode plugin in plugins) {
				String nid = newId().ToString();
				String oid = ((XmlElement)plugin).GetAttribute("id");

				XmlNodeList _xl = _xn.SelectNodes("//*[@plugin1 = '" + oid + "']");
				foreach (XmlNode _x in _xl) {
					if (_donePlugin1.Add(_x))
						((XmlElement)_x).SetAttribute("plugin1", nid);
				}

				_xl = _xn.SelectNodes("//*[@plugin2 = '" + oid + "']");
				foreach (XmlNode _x in _xl) {
					if (_donePlugin2.Add(_x))
						((XmlElement)_x).SetAttribute("plugin2", nid);
				}

				((XmlElement)plugin).SetAttribute("id", nid);
			}
			return plugins;
		}

		private XmlNodeList updateBrowsers() {
			XmlNodeList browsers = _bundle.GetElementsByTagName("browser");
			foreach (XmlNode browser in browsers) {
				((XmlElement)browser).SetAttribute("id", newId().ToString());
			}
			return browsers;
		}

		/// <summary>
		/// Renumbers each mytouchbtns element and every child inside it.
		/// </summary>
		private XmlNodeList updateMyTouch() {
			XmlNodeList mytouchbtns = _bundle.GetElementsByTagName("mytouchbtns");
			foreach (XmlNode mt in mytouchbtns) {
				((XmlElement)mt).SetAttribute("id", newId().ToString());
				foreach (XmlNode mtb in mt.ChildNodes) {
					((XmlElement)mtb).SetAttribute("id", newId().ToString());
				}
			}
			return mytouchbtns;
		}

		/// <summary>
		/// External resources are not resolved and whitespace-only text is dropped. A root other
		/// than "project" fails like a parse error: a message box is shown and false is returned.
		/// </summary>
		private bool loadProject(string pfad) {
			try {
				XmlTextReader _r = new XmlTextReader(pfad);
				if (_r != null) {
					_r.XmlResolver = null;
					_r.WhitespaceHandling = WhitespaceHandling.None;
					_r.MoveToContent();
					_project.Load(_r);
					_r.Close();

					if (_project.DocumentElement.Name != "project") {
						throw new ArgumentException(CTranslate.Instance.Translate("#bundle_not_project_error"));
					}
				}
			}
			catch (Exception _e) {
				MessageBox.Show(_e.Message, CTranslate.Instance.Translate("#bundle_load_project_error"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Success is logged; a failed save is shown in a message box and returns false.
		/// </summary>
		private bool saveProject(string pfad) {
			try {
				_project.Save(pfad);
				CLog.Msg.Log(CTranslate.Instance.Translate("#bundle_imported"));
			}
			catch (Exception _e) {
				MessageBox.Show(_e.Message, CTranslate.Instance.Translate("#bundle_save_project_error"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Loads the bundle in the same way and requires a "bundle" root. It then fills codic and
		/// shows ImportForm; if the user cancels, the whole import stops.
		/// </summary>
		private bool loadBundle(string pfad) {
			try {
				XmlTextReader _r = new XmlTextReader(pfad);
				if (_r != null) {
					_r.XmlResolver = null;
					_r.WhitespaceHandling = WhitespaceHandling.None;
					_r.MoveToContent();
					_bundle.Load(_r);
					_r.Close();

					if (_bundle.DocumentElement.Name != "bundle") {
						throw new ArgumentException(CTranslate.Instance.Translate("#bundle_not_bundle_error"));
					}

					// Scans every element; e.g. three attributes with the same marker value end up
					// as one key with a list of three.
					XmlNodeList _nl = _bundle.DocumentElement.SelectNodes("//*");
					
					codic.Clear();
					foreach (XmlNode _n in _nl) {
						foreach (XmlAttribute attr in ((XmlElement)_n).Attributes) {
							if (attr.Value.Contains("#Object-Type:#")) {
								if (codic.ContainsKey(attr.Value)) {
									codic[attr.Value].Add(attr);
								}
								else {
									codic.Add(attr.Value, new List<XmlAttribute>(new XmlAttribute[] { attr }));
								}
							}
						}
					}

					ImportForm _if = new ImportForm(codic);
					if (_if.ShowDialog() == DialogResult.Cancel) {
						return false;
					}

					imported_functions_name = _if.roomname;
				}
			}
			catch (Exception _e) {
				MessageBox.Show(_e.Message, CTranslate.Instance.Translate("#bundle_load_bundle_error"));
				return false;
			}
			return true;
		}

		private string docToString(XmlDocument doc) {
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.OmitXmlDeclaration = true;

			StringBuilder str = new StringBuilder();
			using (XmlWriter w = XmlWriter.Create(str, settings)) {
				doc.WriteTo(w);
				w.Flush();
			}

			return str.ToString();
		}

		#region Helper
		/// <summary>
		/// Konvertieren eines Strings in einen int-Wert
		/// </summary>
		/// <param name="_text">String, der Konvertiert werden soll.</param>
		/// <returns>int-Wert des Strings</returns>
		protected int parseInt(string _text) {
			// Any failure, such as empty, non-numeric or out-of-range text, gives 0 instead of an
			// exception.
			try {
				return int.Parse(_text);
			}
			catch (System.Exception) {
				return 0;
			}
		}

		private int newId() {
			// Pre-increment: with _maxid 10 the calls return 11, 12, and so on.
			return ++_maxid;
		}

		private bool isInsideFolder(string folder, string path) {
			// Both paths are made absolute and the base gets a trailing separator, so
			// ".../plugins2/x.xml" does not match ".../plugins"; the comparison ignores case.
			string _base = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string _full = Path.GetFullPath(path);
			return _full.StartsWith(_base, StringComparison.OrdinalIgnoreCase);
		}

		private int getId() {
			// The highest id handed out so far, written back to "mid".
			return _maxid;
		}
		#endregion
	}
}
