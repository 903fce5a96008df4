using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using de.welvavia.config_framework;
using de.welvavia.config_lib;
using de.welvavia.config_net.data;

namespace de.welvavia.bundle_plugin
{
	/// <summary>
	/// Import of a bundle: the home-server objects the bundle refers to ("FullPath|ID|#Object-Type:#Type") are mapped
	/// to objects of the open project (proposed: the one with the same path and type), and the caption of the room that
	/// takes the imported room devices is entered. OK writes the chosen IDs into the bundle's attributes.
	/// </summary>
	public class ImportForm : Form
	{
		public string roomname;

		private Dictionary<string, List<XmlAttribute>> codic;
		private Dictionary<string, ComboBox> choices = new Dictionary<string, ComboBox>();
		private List<CMetaObject> objects = new List<CMetaObject>();
		private TextBox tbRoom = new TextBox();

		public ImportForm(Dictionary<string, List<XmlAttribute>> _codic) {
			codic = _codic;
			roomname = CTranslate.Instance.Translate("#bundle_imported_functions");
			Text = CTranslate.Instance.Translate("#bundle_import");
			Width = 640;
			Height = 400;
			foreach (CHsBase _o in CQConfig.FW.Objects.Values) {
				if (_o is CMetaObject) {
					objects.Add((CMetaObject)_o);
				}
			}

			TableLayoutPanel _table = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
			_table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
			_table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
			foreach (string _ref in codic.Keys) {
				string[] _parts = _ref.Split('|');
				// The reference "A|B|17|#Object-Type:#CFoo" gives type "CFoo", path "A|B" and ID
				// "17". The path keeps its own '|' and is empty when the reference has fewer than
				// three parts.
				string _type = _parts[_parts.Length - 1].Replace("#Object-Type:#", "");
				string _path = string.Join("|", _parts, 0, Math.Max(_parts.Length - 2, 0));
				ComboBox _cb = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
				// Entry 0 "-" means unmapped, so combo index i stands for objects[i - 1]. The
				// items must stay in the order of objects.
				_cb.Items.Add("-");
				_cb.SelectedIndex = 0;
				foreach (CMetaObject _o in objects) {
					int _i = _cb.Items.Add(_o.FullPath + " [" + _o.ID + "]");
					// Only the first object with an equal path and class name is proposed.
					if (_cb.SelectedIndex == 0 && _o.FullPath == _path && _o.GetType().Name == _type) {
						_cb.SelectedIndex = _i;
					}
				}
				choices[_ref] = _cb;
				_table.Controls.Add(new Label() { Text = _path + " [" + _parts[Math.Max(_parts.Length - 2, 0)] + "] " + _type, Dock = DockStyle.Fill });
				_table.Controls.Add(_cb);
			}
			_table.Controls.Add(new Label() { Text = CTranslate.Instance.Translate("#bundle_room_caption"), Dock = DockStyle.Fill });
			tbRoom.Text = roomname;
			tbRoom.Dock = DockStyle.Fill;
			_table.Controls.Add(tbRoom);

			// OK has no DialogResult of its own; onOK sets it after writing. Cancel closes without
			// touching the attributes or roomname.
			Button _ok = new Button() { Text = "OK" };
			Button _cancel = new Button() { Text = CTranslate.Instance.Translate("#bundle_cancel"), DialogResult = DialogResult.Cancel };
			_ok.Click += onOK;
			FlowLayoutPanel _buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
			_buttons.Controls.Add(_cancel);
			_buttons.Controls.Add(_ok);
			Controls.Add(_table);
			Controls.Add(_buttons);
			AcceptButton = _ok;
			CancelButton = _cancel;
		}

		private void onOK(object sender, EventArgs e) {
			foreach (KeyValuePair<string, ComboBox> _choice in choices) {
				int _i = _choice.Value.SelectedIndex;
				// "-" writes an empty string. Every attribute collected under the same reference
				// gets the same ID.
				string _value = _i > 0 ? objects[_i - 1].ID.ToString() : string.Empty;
				foreach (XmlAttribute _att in codic[_choice.Key]) {
					_att.Value = _value;
				}
			}
			roomname = tbRoom.Text;
			DialogResult = DialogResult.OK;
		}
	}
}
