// Stand-in for VisualHint's Smart PropertyGrid.Net, a commercial WinForms control that no registry serves.
// Only the members QuadClientEditor's CMyPropertyGrid calls, written from those calls: categories and properties as rows,
// the registered feels (list, checkbox, edit button), a comment box, and every edit written back to its target object.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
    public class PropertyGrid : UserControl
    {
        private const int RowHeight = 24, LabelWidth = 200, ButtonWidth = 28;
        private readonly List<Property> rows = new List<Property>();
        private readonly Dictionary<Property, Panel> rowPanels = new Dictionary<Property, Panel>();
        private readonly Dictionary<string, PropertyFeel> feels = new Dictionary<string, PropertyFeel>();
        private readonly Panel body = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly Label comments = new Label { Dock = DockStyle.Bottom, Height = 56, BorderStyle = BorderStyle.FixedSingle, Visible = false };

        public event EventHandler<PropertyButtonClickedEventArgs> PropertyButtonClicked;

        public PropertyGrid()
        {
            foreach (string name in new[] { "list", "checkbox", "editbutton" })
                feels[name] = new PropertyFeel(name);
            Controls.Add(body);
            Controls.Add(comments);
            body.Resize += delegate
            {
                foreach (Panel row in rowPanels.Values)
                    row.Width = RowWidth;
            };
        }

        public NavigationKeyModes NavigationKeyMode { get; set; }

        public bool CommentsVisibility
        {
            get { return comments.Visible; }
            set { comments.Visible = value; }
        }

        private int RowWidth { get { return Math.Max(body.ClientSize.Width, LabelWidth + 100); } }

        public PropertyFeel GetRegisteredFeel(string name)
        {
            PropertyFeel feel;
            feels.TryGetValue(name, out feel);
            return feel;
        }

        public void Clear()
        {
            Control[] old = new Control[body.Controls.Count];
            body.Controls.CopyTo(old, 0);
            body.Controls.Clear();
            rows.Clear();
            rowPanels.Clear();
            comments.Text = "";
            // the edit control whose change led here may still be inside its event handler: dispose it afterwards
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)delegate { foreach (Control c in old) c.Dispose(); });
        }

        public PropertyEnumerator AppendRootCategory(int id, string name)
        {
            Panel row = AddRow(new Property(this, id, name, null, null));
            row.Controls.Add(new Label { Text = name, Dock = DockStyle.Fill, Font = new Font(Font, FontStyle.Bold), BackColor = SystemColors.ControlDark, TextAlign = ContentAlignment.MiddleLeft });
            return new PropertyEnumerator(this, rows.Count - 1);
        }

        // The stand-in keeps one level: a property is shown under the category appended last.
        public PropertyEnumerator AppendProperty(PropertyEnumerator parent, int id, string name, object target, string propertyName, string comment)
        {
            Property p = new Property(this, id, name, new PropertyValue(target, propertyName), comment);
            Panel row = AddRow(p);
            row.Controls.Add(new Label { Text = name, Left = 12, Width = LabelWidth - 12, Height = RowHeight, TextAlign = ContentAlignment.MiddleLeft });
            BuildEditor(p);
            return new PropertyEnumerator(this, rows.Count - 1);
        }

        internal Property RowAt(int index)
        {
            return (index >= 0 && index < rows.Count) ? rows[index] : null;
        }

        private Panel AddRow(Property p)
        {
            Panel row = new Panel { Left = 0, Top = rows.Count * RowHeight + body.AutoScrollPosition.Y, Width = RowWidth, Height = RowHeight };
            rows.Add(p);
            rowPanels[p] = row;
            body.Controls.Add(row);
            return row;
        }

        // (Re)builds the edit control of a property for its feel.
        internal void BuildEditor(Property p)
        {
            Panel row = rowPanels[p];
            while (row.Controls.Count > 1)
                row.Controls[1].Dispose();
            PropertyEnumerator pEnum = new PropertyEnumerator(this, rows.IndexOf(p));
            object value = p.Value.GetValue();
            string feel = (p.Feel == null) ? null : p.Feel.name;
            int right = 0;
            Control editor;
            if (feel == "list")
            {
                ComboBox list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                DisplayedValuesNeededEventArgs args = new DisplayedValuesNeededEventArgs(pEnum);
                OnDisplayedValuesNeeded(args);
                if (args.DisplayedValues != null)
                {
                    list.Items.AddRange(args.DisplayedValues);
                    list.SelectedIndex = Array.FindIndex(args.DisplayedValues, v => Equals(v, value));
                }
                list.SelectionChangeCommitted += delegate { Commit(p, pEnum, list.SelectedItem); };
                editor = list;
            }
            else if (feel == "checkbox")
            {
                CheckBox check = new CheckBox { Checked = (bool)value };
                check.CheckedChanged += delegate { Commit(p, pEnum, check.Checked); };
                editor = check;
            }
            else
            {
                TextBox text = new TextBox { Text = p.Value.descriptor.Converter.ConvertToString(value) };
                text.Validating += delegate { CommitText(p, pEnum, text); };
                text.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) CommitText(p, pEnum, text); };
                editor = text;
                if (feel == "editbutton")
                {
                    right = ButtonWidth;
                    Button button = new Button { Text = "...", Anchor = AnchorStyles.Top | AnchorStyles.Right };
                    button.SetBounds(row.Width - ButtonWidth, 0, ButtonWidth, RowHeight);
                    button.Click += delegate { OnPropertyButtonClicked(new PropertyButtonClickedEventArgs(pEnum)); };
                    row.Controls.Add(button);
                }
            }
            editor.SetBounds(LabelWidth, 1, row.Width - LabelWidth - right, RowHeight - 2);
            editor.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            editor.Enter += delegate { comments.Text = p.name + Environment.NewLine + p.comment; };
            editor.KeyDown += (s, e) => OnKeyDown(e);
            row.Controls.Add(editor);
        }

        // Takes the text of an edit box when it is left or on Enter; a text that is no value of the property's type
        // leaves the old value in place, and the box shows the value taken.
        private void CommitText(Property p, PropertyEnumerator pEnum, TextBox text)
        {
            TypeConverter converter = p.Value.descriptor.Converter;
            object value;
            try
            {
                value = converter.ConvertFromString(text.Text);
            }
            catch (Exception)
            {
                value = p.Value.GetValue();
            }
            if (!Equals(value, p.Value.GetValue()))
                Commit(p, pEnum, value);
            text.Text = converter.ConvertToString(p.Value.GetValue());
        }

        private void Commit(Property p, PropertyEnumerator pEnum, object value)
        {
            if (!rows.Contains(p))
                return; // the grid was redrawn meanwhile
            p.Value.SetValue(value);
            OnPropertyChanged(new PropertyChangedEventArgs(pEnum));
        }

        protected virtual void OnDisplayedValuesNeeded(DisplayedValuesNeededEventArgs e) { }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) { }

        protected virtual void OnPropertyButtonClicked(PropertyButtonClickedEventArgs e)
        {
            if (PropertyButtonClicked != null)
                PropertyButtonClicked(this, e);
        }
    }
}
