using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using de.welvavia.config_framework;
using de.welvavia.config_lib;
using de.welvavia.config_net;
using de.welvavia.config_net.data;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace de.welvavia.bundle_plugin
{
	/// <summary>
	/// Collects exported objects in _bib, keyed by section name and then by id, and writes them as
	/// a zipped bundle. Import comes from CImport.
	/// </summary>
	public class CExport : CImport, IBundlePlugin
	{
		private const int GRP_ROOM = 999006;
		private const int GRP_ROOMDEVICE = 999007;
		private const int GRP_MENU = 999008;
		private const int GRP_FUNCTION_DEVICE = 999010;
		private const int GRP_MYTOUCH = 999012;
		private const int GRP_MYTOUCH_MENU = 999013;

		public Dictionary<string, Dictionary<int, XmlElement>> bib {
			get {
				return _bib;
			}
		}

		private Dictionary<string, Dictionary<int, XmlElement>> _bib = new Dictionary<string, Dictionary<int, XmlElement>>();
		private Dictionary<int, List<CMetaObject>> _items;
		private XmlDocument _doc = new XmlDocument();
		private Dictionary<string, string> _taglist = new Dictionary<string, string>() { {"floor","rooms"},{"mytouchbtns","mytouch"},{"menu","menues"} };
		
		private SaveFileDialog ofdBundle = new SaveFileDialog();

		public CExport()
		{
			ofdBundle.DefaultExt = "*.qclib";
			ofdBundle.Filter = "*.qclib|*.qclib|Alle Dateien|*.*";
		}

		/// <summary>
		/// items must be a Dictionary&lt;int, List&lt;CMetaObject&gt;&gt; keyed by item type, or
		/// the cast throws. resolveDown looks up rooms and function devices in it.
		/// </summary>
		public string Init(object items,string lang = "de")
		{
			_items = (Dictionary<int, List<CMetaObject>>)items;
			CTranslate.Instance.Lang = lang;
			return CTranslate.Instance.Translate("#bundle_load",null);
		}

		public bool isExportAllowed(int type)
		{
			return true;
		}

		public string Translate(string key, string lang = null)
		{
			return CTranslate.Instance.Translate(key,lang);
		}

		public int AddObject(object obj, bool up = false, bool down = true)
		{
			int id = 0;
			CMetaObject el = (CMetaObject)obj;
			if (el != null) {
				// An object with a parent is exported itself only when not walking up and not a
				// function device. A function device under a parent reaches the bundle through the
				// parent clone built in resolveUp.
				if (el.Parent == null || (up == false && el.ItemType != GRP_FUNCTION_DEVICE)) {	
					XmlElement xml = el.XmlExport(_doc);
					if (xml != null) {
						string tag = xml.Name;
						id = Convert.ToInt32(xml.GetAttribute("id"));
						if (xml.Name.Equals("device")) {
							foreach (XmlAttribute att in xml.Attributes) {
								if (att.Name.StartsWith("tpl_")) {
									string value = string.Empty;
									CMetaObject item = null;
									try {
										int tpl_id = 0;
										tpl_id = Convert.ToInt32(att.Value);
										item = CHsProject.Project.GetHs3Item(tpl_id);
									} catch {
									}
									if (item != null) {
										// Every reference becomes
										// "FullPath|ID|#Object-Type:#TypeName", and
										// CImport.loadBundle collects attributes by that marker.
										// If the value is not a number or no item is found, the
										// attribute is emptied instead.
										value = item.FullPath.ToString() + "|" + item.ID + "|#Object-Type:#" + item.GetType().Name;
									}
									att.Value = value;
								}
							}
						}

						if (xml.Name.Equals("mytouchbtns")) {
							XmlNodeList menues = xml.SelectNodes("//mytouchbtn");
							foreach (XmlNode menu in menues) {
								XmlAttribute att = (menu as XmlElement).Attributes["co"];
								if (att != null) {
									string value = string.Empty;
									CMetaObject item = null;
									try {
										int co_id = 0;
										co_id = Convert.ToInt32(att.Value);
										item = CHsProject.Project.GetHs3Item(co_id);
									} catch {
									}
									if (item != null) {
										value = item.FullPath.ToString() + "|" + item.ID + "|#Object-Type:#" + item.GetType().Name;
									}
									att.Value = value;
								}
							}
						}
						if (xml.Name.Equals("menu")) {
							foreach (XmlAttribute att in xml.Attributes) {
								if (att.Name.Equals("co") || att.Name.StartsWith("co_")) {
									if (att != null) {
										string value = string.Empty;
										CMetaObject item = null;
										try {
											int co_id = 0;
											co_id = Convert.ToInt32(att.Value);
											item = CHsProject.Project.GetHs3Item(co_id);
										} catch {
										}
										if (item != null) {
											value = item.FullPath.ToString() + "|" + item.ID + "|#Object-Type:#" + item.GetType().Name;
										}
										att.Value = value;
									}
								}
							}
						}
						if (xml.Name.Equals("plugin")) {
							foreach (XmlAttribute att in xml.Attributes) {
								// Internal Object
								if (att.Name.Equals("co") || att.Name.StartsWith("co_")) {
									string value = string.Empty;
									CMetaObject item = null;
									try {
										int co_id = 0;
										co_id = Convert.ToInt32(att.Value);
										item = CHsProject.Project.GetHs3Item(co_id);
									} catch {
									}
									if (item != null) {
										value = item.FullPath.ToString() + "|" + item.ID + "|#Object-Type:#" + item.GetType().Name;
									}
									att.Value = value;
								}
							}
							// ProjectPlugins
							try {
								// The plugin data file is named after parent and id, e.g. parent 3
								// and id 17 give quadconfig/plugins/3_17.xml under the project
								// path.
								string parentname = xml.GetAttribute("parent") ?? string.Empty;
								string id1 = xml.GetAttribute("id") ?? string.Empty;
								string full_plugindata_name = Path.Combine("quadconfig", "plugins", parentname + "_" + id1 + ".xml");
								string full_linkdata_name = Path.Combine("quadconfig", "plugins", "links.xml");
								string full_plugin_path = Path.Combine(CHsProject.Project.ProjectPath, full_plugindata_name);
								string full_link_path = Path.Combine(CHsProject.Project.ProjectPath, full_linkdata_name);
								List<string> linkids = new List<string>();
								XmlTextReader reader = null;
								if (System.IO.File.Exists(full_link_path)) {  // Teste, ob eine PlugIn-Link-Datei existiert
									reader = new XmlTextReader(full_link_path);
									if (reader != null) {
										// External resources are not resolved while reading.
										reader.XmlResolver = null;
										reader.WhitespaceHandling = WhitespaceHandling.None;
										reader.MoveToContent();
										XmlDocument priv_doc = new XmlDocument();
										priv_doc.Load(reader); // die Datei als XMLDocument umwandeln.
										reader.Close();
										// links.xml must have the root "links" and the plugin file
										// the root "project". Otherwise the exception ends this
										// step.
										if ((priv_doc.DocumentElement.Name != "links")) {
											throw new ArgumentException(CTranslate.Instance.Translate("#bundle_not_links_error", null));
										}
										XmlNodeList links = priv_doc.DocumentElement.SelectNodes("//link");
										foreach (XmlNode link_node in links) {
											linkids.Add((link_node as XmlElement).GetAttribute("id") ?? "");
										}
										reader.Close();
										reader = null;
									}
								}
								// wenn ein Plugin XML-File existiert
								if (System.IO.File.Exists(full_plugin_path)) {
									reader = new XmlTextReader(full_plugin_path);
									if (reader != null) {
										reader.XmlResolver = null;
										reader.WhitespaceHandling = WhitespaceHandling.None;
										reader.MoveToContent();
										XmlDocument priv_doc = new XmlDocument();
										priv_doc.Load(reader); // die Datei als XMLDocument umwandeln.
										reader.Close();
										if ((priv_doc.DocumentElement.Name != "project")) {
											throw new ArgumentException(CTranslate.Instance.Translate("#bundle_not_plugin_error", null));
										}
										XmlNode doc_root = xml.OwnerDocument.ImportNode(priv_doc.DocumentElement, true);
										foreach (XmlNode node in doc_root.SelectNodes("//*")) {
											foreach (XmlAttribute att in node.Attributes) {
												// Only attribute values equal to an id listed in
												// links.xml are turned into the reference form; all
												// others stay as they are.
												if (linkids.Contains(att.Value)) {
													string value = string.Empty;
													CMetaObject item = null;
													try {
														int co_id = 0;
														co_id = Convert.ToInt32(att.Value);
														item = CHsProject.Project.GetHs3Item(co_id);
													} catch {
													}
													if (item != null) {
														value = item.FullPath.ToString() + "|" + item.ID + "|#Object-Type:#" + item.GetType().Name;
													}
													att.Value = value;
												}
											}
										}
										// The plugin's own project data travels as the first child
										// of the plugin element. CImport.insertChilds writes it
										// back to a file and removes it.
										xml.AppendChild(doc_root);
										reader.Close();
									}
								}
							} catch (Exception ex) {
								// A failure here is only shown; the plugin element is still
								// stored, possibly without its project data.
								MessageBox.Show(ex.Message, CTranslate.Instance.Translate("#bundle_load_plugin_error",null));
							}
						}
						// Section names in bundle.xml: "floor" goes to "rooms", "mytouchbtns" to
						// "mytouch" and "menu" to "menues". Anything else gets an "s", e.g.
						// "device" becomes "devices". CImport.Import inserts into these same
						// section names.
						if (_taglist.ContainsKey(tag)) {
							tag = _taglist[tag];
						} else {
							tag += "s";
						}
						// create bibliothek instances
						if (_bib.ContainsKey(tag)) {
							// A second export with the same id replaces the stored element.
							// Children of the earlier element whose id is not found in the new one
							// are moved over first, so clones of the same parent add up instead of
							// overwriting each other.
							if (_bib[tag].ContainsKey(id)) {
								// if this is the same instance => not tested can xmlexport cause dublettes
								if (_bib[tag][id].HasChildNodes) {
									foreach (XmlNode item in _bib[tag][id].ChildNodes) {
										XmlNode newNode = _doc.ImportNode(item,true);
										// test, if this child exists allready
										string cid = (item as XmlElement).GetAttribute("id");
										if (xml.SelectSingleNode("//*[@id = '" + cid + "']") == null) {
											xml.AppendChild(newNode);
										}
									}
								}
								_bib[tag][id] = xml;
							} else {
								_bib[tag].Add(id, xml);
							}
						} else {
							_bib[tag] = new Dictionary<int, XmlElement>();
							_bib[tag].Add(id,xml);
						}
					}
				}
			}
			// IB Funktionsinstanzen mit allen Childs müssen mit übergebenen werden
			// Funktions-Instanzen müssen "hoch" kopiert werden.
			if (el != null && (up != false || el.ItemType == GRP_FUNCTION_DEVICE)) {
				// Walking up happens on explicit up calls and always for function devices.
				resolveUp(el);
			}
			// ist die Instanz von einer roomdevice oder geht der down-Parameter auf true
			// die Funktionsdevice gehören dann mit in diese "Bibliothek"
			if (el != null) {
				if (down == true) {
					// The object itself is resolved first, then each direct child.
					resolveDown(el);
					// die zuerst in die Childliste aufnehmen, dann nach unten durchlaufen!
					foreach (CMetaObject child in el.Childs) {
						resolveDown(child);
					}
				}
			}
			// zeige Meldung über Hinzufügung der Instanz
			if (el != null) {
				CLog.Msg.Log(((CMetaObject)obj).ToString() + " " + CTranslate.Instance.Translate("#bundle_added", null));
			}
			// 0 when nothing was exported: a null object, an object filtered by the parent rule,
			// or XmlExport returning null.
			return id;
		}
	
		// Zu dieser Instanz muss auch z.B. die Etage, die Funktion etc. ersetzt werden
		private void resolveDown(CMetaObject el) {
			// For a floor, every room whose PID equals this floor's ID is added too.
			if (el.ItemType == GRP_ROOM && ((CQuadRoom)el).IsFloor && _items.ContainsKey(GRP_ROOM)) {
				foreach (CQuadRoom childs in _items[GRP_ROOM]) {
					if (childs.PID == el.ID) {
						// hier wird on down true gesendet - darin wird aber kein down angehölt, da wir ja schon beim ersten 
						// Instanz beim Aufruf true gesetzt hatten
						AddObject(childs,false,true);
					}
				}
			}
			if (el.ItemType == GRP_FUNCTION_DEVICE) {
				CQuadDevice ref_device = (CQuadDevice)((CQuadFunctionDevice)el).Device.Destination;
				AddObject(ref_device, false, true);	// hier wird auf Childs verzichtet, da die Childs der FDs über die Rooms einfliegen
				// Returns early, so a function device gets none of the room device, MyTouch or
				// menu handling below.
				return;
			}
			if (el.ItemType == GRP_ROOMDEVICE) {
				// zuerst mal die Device selbst nehmen
				CQuadDevice ref_device = (CQuadDevice)((CQuadRoomDevice)el).Device.Destination;
				AddObject(ref_device, false, true);
				// jetzt wird erstmal analysiert, welche FD an diesem Device hängen
				// hole alle FunctionDevices
				int FD_ID = GRP_FUNCTION_DEVICE;
				if (ref_device != null && _items.ContainsKey(FD_ID)) {
					foreach (CMetaObject child in _items[FD_ID]) {
						CQuadFunctionDevice cfd = (CQuadFunctionDevice)child;
						if (cfd.Device.GetID() == ref_device.ID) {
							// Added walking up and not down, so resolveUp wraps each function
							// device of this device in a clone of its parent.
							AddObject(cfd, true,false);		// hier wird auf Childs verzichtet, da die Childs der FDs über die Rooms einfliegen
						}
					}
				}
			}
			// wenn das eine MyTouch-Instanz ist - muss jetzt über alle Childs gegangen werden und Räume, Etagen,
			// Plugins und Function hinter gelegt werden
			if (el.ItemType == GRP_MYTOUCH) {
				CQuadMyTouch mt = el as CQuadMyTouch;
				foreach (CMetaObject item in mt.Childs) {
					CQuadMyTouchItem mti = (CQuadMyTouchItem)item;
					if (mti != null) {
						if (mti.ItemType == GRP_MYTOUCH_MENU) {
							if (mti.Room != null && mti.Room.Destination != null) {
								AddObject(mti.Room.Destination, false, true);
							}
							if (mti.Floor != null && mti.Floor.Destination != null) {
								AddObject(mti.Floor.Destination, false, true);
							}
							if (mti.Plugin1 != null && mti.Plugin1.Destination != null) {
								AddObject(mti.Plugin1.Destination, false, true);
							}
							if (mti.Plugin2 != null && mti.Plugin2.Destination != null) {
								AddObject(mti.Plugin2.Destination, false, true);
							}
							if (mti.Function != null && mti.Function.Destination != null) {
								AddObject(mti.Function.Destination, false, true);
							}
						}
					}
				}
			}
			// sollte das ein einzelnes Menu sein - muss da auch auf Abhängigkeiten hingetestet werden
			if (el.ItemType == GRP_MENU) {
				CQuadMenu qm = el as CQuadMenu;
				if (qm != null) {
					if (qm.ItemType == GRP_MENU) {
						if (qm.Room != null && qm.Room.Destination != null) {
							AddObject(qm.Room.Destination, false, true);
						}
						if (qm.Floor != null && qm.Floor.Destination != null) {
							AddObject(qm.Floor.Destination, false, true);
						}
						if (qm.Plugin1 != null && qm.Plugin1.Destination != null) {
							AddObject(qm.Plugin1.Destination, false, true);
						}
						if (qm.Plugin2 != null && qm.Plugin2.Destination != null) {
							AddObject(qm.Plugin2.Destination, false, true);
						}
						if (qm.Function != null && qm.Function.Destination != null) {
							AddObject(qm.Function.Destination, false, true);
						}
					}
				}
			}
		}

		// hier wird eine Kopie vom Parent genommen und eine Instanz einmal selbst enthält
		private void resolveUp(CMetaObject el) {
			// Wenn das Instanz eine FD ist, muss eine Kopie dieser Instanz vom Parent angefertigt werden
			if (el.Parent != null) {
				string caption = el.Parent.Caption;
				// The clone keeps the parent's ID, so every function device of that parent lands
				// on the same _bib entry and the merge in AddObject gathers them there.
				CMetaObject clone = el.Parent.MyClone(el.Parent.ID, null);	// es werden alle Childs auch geklont
				// Only this one child stays, so the clone carries this function device and none of
				// its siblings.
				clone.ClearChilds();
				clone.AddChild(el);
				// The caption read before cloning is set again on the clone.
				clone.Caption = caption;
				AddObject(clone,true,false);
				clone = null;
			} else {
				// wenn das Instanz eine Etage ist => nicht FD
				if (el.ItemType == GRP_ROOM && el.PID != 0 && _items.ContainsKey(GRP_ROOM)) {
					// A room without a parent object but with a PID brings the room with that ID
					// along, cloned with all its children.
					foreach (CQuadRoom parent in _items[GRP_ROOM]) {
						if (parent.ID == el.PID) {
							string caption = parent.Caption;
							CMetaObject clone = parent.MyClone(parent.ID, null);  // es werden alle Childs auch geklont
							clone.Caption = caption;
							AddObject(clone, true, false);
							clone = null;
							break;
						}
					}
				}
			}
		}

		public void Purge()
		{
			// The collection is cleared only after Yes.
			DialogResult dr = MessageBox.Show(CTranslate.Instance.Translate("#bundle_ask_purge",null),CTranslate.Instance.Translate("#bundle_ask_purge_head",null), MessageBoxButtons.YesNo,
				                               MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			if (dr == DialogResult.Yes) {
				_bib.Clear();
				CLog.Msg.Log(CTranslate.Instance.Translate("#bundle_purged",null));
			}
		}

		public void RemoveObject(int id)
		{
			foreach (KeyValuePair<string, Dictionary<int,XmlElement>> ent in bib) {
				if (ent.Value.ContainsKey(id)) {
					// zeige Meldung über Entfernen der Instanz
					CLog.Msg.Log(ent.Value[id].GetAttribute("caption") + " " + CTranslate.Instance.Translate("#bundle_removed",null));
					// The id is removed only from the first section that holds it.
					ent.Value.Remove(id);
					break;
				}
			}
			// falls die zu löschende ID eine RoomDevice ist, müssen alle Räume nach unten durchlaufen werden => wo ist die RoomDevice??
			if (bib.ContainsKey("rooms")) {
				foreach (KeyValuePair<int,XmlElement> ent in bib["rooms"]) {
					XmlNode roomdevnode = ent.Value.SelectSingleNode("//roomdevice[@id = " + id + "]");
					if (roomdevnode != null) {
						ent.Value.RemoveChild(roomdevnode);
					}
				}
			}
		}

		public void EditObject(int id, string attr, string value)
		{
			foreach (KeyValuePair<string, Dictionary<int,XmlElement>> ent in bib) {
				if (ent.Value.ContainsKey(id)) {
					XmlElement node = ent.Value[id];
					// zeige Meldung über Editieren der Instanz
					CLog.Msg.Log(node.GetAttribute("caption") + " " + CTranslate.Instance.Translate("#bundle_edited",null));
					// test, if the attribut to modifiy exists
					if (!node.HasAttribute(attr)) {
						break;
					}
					if (value == null) {
						value = "";
					}
					node.SetAttribute(attr, value);
					break;
				}
			}
		}

		public void Manage()
		{
			FormManage fm = new FormManage(this);
			fm.ShowDialog();
		}

		// X wird keine angegeben => vermutlich auch Pfad null => es wird eine Speicherdialog geöffnet
		public void WriteBundle(string name, string pfad)
		{
			// With no path the save dialog asks. If it is cancelled, nothing is written.
			if (pfad == null) {
				DialogResult dg = ofdBundle.ShowDialog();
				if (dg == DialogResult.OK) {	
					pfad = ofdBundle.FileName;
				}
			}
			if (pfad != null) {
				BibZip bundleZip = new BibZip(pfad,CHsProject.Project.ProjectPath);
				// Recreates the temporary folder empty, so files from an earlier run do not end up
				// in the archive.
				bundleZip.CreateBib();
				// create bundlexml with settings
				string bibPath = System.IO.Path.Combine(bundleZip.BibPath, @"bundle.xml");
				XmlWriterSettings set = new XmlWriterSettings();
				set.Indent = true;
				using (XmlWriter w = XmlWriter.Create(bibPath,set)) {
					try {
						// Layout is <bundle><info bundle_name/> followed by one element per
						// section holding its items. CImport.loadBundle requires the root
						// "bundle".
						w.WriteStartElement("bundle");
						w.WriteStartElement("info");
						w.WriteAttributeString("bundle_name",name);
						w.WriteEndElement();
						foreach (KeyValuePair<string,Dictionary<int,XmlElement>> entry in _bib) {
							string tag = entry.Key;
							Dictionary<int,XmlElement> items = entry.Value;
							w.WriteStartElement(tag);
							foreach (KeyValuePair<int,XmlElement> item in items) {
								item.Value.WriteTo(w);
							}
							w.WriteEndElement();
						}
						w.WriteEndElement();
						w.Flush();
						CLog.Msg.Log(CTranslate.Instance.Translate("#bundle_exported",null));
					} catch (Exception ex) {	
						MessageBox.Show(ex.Message, CTranslate.Instance.Translate("#bundle_save_bundle_error",null));
					} finally {
						w.Close();
					}
				}
				// erstell die Libfile
				bundleZip.CreateBibZip();
				bundleZip.RemoveBib();
			}
		}
	}
		
	class BibZip
	{
		/// <summary>
		/// The temporary folder "BibZip" under the project path is used by both export and import,
		/// and each run deletes it again.
		/// </summary>
		static string zipPath = "BibZip" + Path.DirectorySeparatorChar;
		string fullZipPath = string.Empty;
		string filename = string.Empty;

		public BibZip(string filename, string basepath)
		{
			this.filename = filename;
			fullZipPath = Path.Combine(basepath,zipPath);
		}

		public string BibPath {
			get {
				return fullZipPath;
			}
		}

		public void AddToBib(string file)
		{
			if (File.Exists(file)) {
				File.Copy(file, Path.Combine(fullZipPath, Path.GetFileName(file)), true);
			}
		}

		public void CreateBib()
		{
			try {
				if (Directory.Exists(fullZipPath)) {
					RemoveBib();
				}
				Directory.CreateDirectory(fullZipPath);
			} catch (IOException ex) {
				MessageBox.Show(ex.Message);
			}
		}

		public void RemoveBib()
		{
			try {
				Directory.Delete(fullZipPath, true);
			} catch (IOException ex) {
				MessageBox.Show(ex.Message);
			}
		}		

		/// <summary>
		/// Creates the bib zip.
		/// </summary>
		public void CreateBibZip()
		{
			// No password is passed, so no entry is encrypted.
			CreateBibFile(filename,null,BibPath);
		}
	
		void CreateBibFile(string outPathname, string password, string folderName)
		{
			FileStream fsOut = File.Create(outPathname);
			ZipOutputStream zipStream = new ZipOutputStream(fsOut);

			zipStream.SetLevel(3); //0-9, 9 being the highest level of compression

			zipStream.Password = password;  // optional. Null is the same as not setting. Required if using AES.
			
			// This setting will strip the leading part of the folder path in the entries, to
			// make the entries relative to the starting folder.
			// To include the full path for each entry up to the drive root, assign folderOffset = 0.
			int folderOffset = folderName.Length + (folderName.EndsWith(Path.DirectorySeparatorChar.ToString()) ? 0 : 1);

			CompressFolder(folderName, zipStream, folderOffset);

			zipStream.IsStreamOwner = true;	// Makes the Close also Close the underlying stream
			zipStream.Close();
		}

		void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
		{
			string[] files = Directory.GetFiles(path);

			foreach (string filename in files) {
	
				FileInfo fi = new FileInfo(filename);
	
				string entryName = filename.Substring(folderOffset); // Makes the name in zip based on the folder
				entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
				ZipEntry newEntry = new ZipEntry(entryName);	
				newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity
	
				// Specifying the AESKeySize triggers AES encryption. Allowable values are 0 (off), 128 or 256.
				if (zipStream.Password != null) {
					newEntry.AESKeySize = 256;
				}
	
				newEntry.Size = fi.Length;
	
				zipStream.PutNextEntry(newEntry);
	
				// Zip the file in buffered chunks
				// the "using" will close the stream even if an exception occurs
				byte[] buffer = new byte[4096];
				using (FileStream streamReader = File.OpenRead(filename)) {
					ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(streamReader, zipStream, buffer);
				}
				zipStream.CloseEntry();
			}
			string[] folders = Directory.GetDirectories(path);
			foreach (string folder in folders) {
				// Subfolders use the same offset, so their entries keep paths relative to the top
				// folder.
				CompressFolder(folder, zipStream, folderOffset);
			}
		}

		/// <summary>
		/// Extracts the bib zip.
		/// </summary>
		public void ExtractBibZip()
		{
			ExtractZip(filename,null,BibPath);
		}

		void ExtractZip(string archiveFilenameIn, string password, string outFolder)
		{
			ZipFile zf = null;
			try {
				FileStream fs = File.OpenRead(archiveFilenameIn);
				zf = new ZipFile(fs);
				if (!String.IsNullOrEmpty(password)) {
					zf.Password = password;     // AES encrypted entries are handled automatically
				}
				string outRoot = Path.GetFullPath(outFolder);
				// The trailing separator stops a sibling such as "BibZip2" from passing the prefix
				// test below.
				if (!outRoot.EndsWith(Path.DirectorySeparatorChar.ToString())) {
					outRoot += Path.DirectorySeparatorChar;
				}
				foreach (ZipEntry zipEntry in zf) {
					if (!zipEntry.IsFile) {
						continue;           // Ignore directories
					}
					String entryFileName = zipEntry.Name;

					String fullZipToPath = Path.GetFullPath(Path.Combine(outFolder, entryFileName));
					if (!fullZipToPath.StartsWith(outRoot, StringComparison.OrdinalIgnoreCase)) {
						continue;           // Ignore entries outside the output folder
					}

					byte[] buffer = new byte[4096];     // 4K is optimum
					Stream zipStream = zf.GetInputStream(zipEntry);

					string directoryName = Path.GetDirectoryName(fullZipToPath);
					if (directoryName.Length > 0) {
						Directory.CreateDirectory(directoryName);
					}

					// Unzip file in buffered chunks. This is just as fast as unpacking to a buffer the full size
					// of the file, but does not waste memory.
					// The "using" will close the stream even if an exception occurs.
					using (FileStream streamWriter = File.Create(fullZipToPath)) {
						ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer);
					}
				}
			} finally {
				if (zf != null) {
					zf.IsStreamOwner = true; // Makes close also shut the underlying stream
					zf.Close(); // Ensure we release resources
				}
			}
		}
	}
}
