using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using de.welvavia.config_lib;

namespace de.welvavia.bundle_plugin
{
	/// <summary> The objects collected for the bundle: remove one, or set an attribute (caption ...) of one. </summary>
	public class FormManage : Form
	{
		private CExport export;
		private ListView lvObjects = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
		private ComboBox cbAttribute = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
		private TextBox tbValue = new TextBox() { Width = 200 };

		public FormManage(CExport _export) {
			export = _export;
			Text = CTranslate.Instance.Translate("#bundle_manage");
			Width = 640;
			Height = 400;
			lvObjects.Columns.Add("", 100);
			lvObjects.Columns.Add("ID", 60);
			lvObjects.Columns.Add(CTranslate.Instance.Translate("#bundle_caption"), 300);
			lvObjects.SelectedIndexChanged += onSelect;
			// Shows the stored value of the chosen attribute, or nothing while no row is selected.
			cbAttribute.SelectedIndexChanged += (s, e) => tbValue.Text = selected() != null ? selected().GetAttribute(cbAttribute.Text) : "";

			Button _remove = new Button() { Text = CTranslate.Instance.Translate("#bundle_remove") };
			Button _set = new Button() { Text = CTranslate.Instance.Translate("#bundle_set") };
			Button _close = new Button() { Text = CTranslate.Instance.Translate("#bundle_close"), DialogResult = DialogResult.OK };
			// fill() rebuilds every row, so after a remove or set no row is selected and the
			// attribute list stays empty until a row is picked again.
			_remove.Click += (s, e) => { if (selected() != null) { export.RemoveObject(selectedId()); fill(); } };
			_set.Click += (s, e) => { if (selected() != null) { export.EditObject(selectedId(), cbAttribute.Text, tbValue.Text); fill(); } };
			FlowLayoutPanel _bottom = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 36 };
			_bottom.Controls.AddRange(new Control[] { cbAttribute, tbValue, _set, _remove, _close });
			Controls.Add(lvObjects);
			Controls.Add(_bottom);
			AcceptButton = _close;
			fill();
		}

		private void fill() {
			lvObjects.Items.Clear();
			cbAttribute.Items.Clear();
			// The outer key of bib goes to the first column and the inner key is the ID. Each
			// row's Tag holds the XmlElement itself.
			foreach (KeyValuePair<string, Dictionary<int, XmlElement>> _ent in export.bib) {
				foreach (KeyValuePair<int, XmlElement> _item in _ent.Value) {
					lvObjects.Items.Add(new ListViewItem(new string[] { _ent.Key, _item.Key.ToString(), _item.Value.GetAttribute("caption") }) { Tag = _item.Value });
				}
			}
		}

		private XmlElement selected() {
			return lvObjects.SelectedItems.Count > 0 ? (XmlElement)lvObjects.SelectedItems[0].Tag : null;
		}

		private int selectedId() {
			// The ID is read back from the text of the second column, so a row must be selected;
			// both buttons check selected() first.
			return Convert.ToInt32(lvObjects.SelectedItems[0].SubItems[1].Text);
		}

		private void onSelect(object sender, EventArgs e) {
			cbAttribute.Items.Clear();
			tbValue.Text = "";
			if (selected() != null) {
				foreach (XmlAttribute _att in selected().Attributes) {
					cbAttribute.Items.Add(_att.Name);
				}
			}
		}
	}
}
