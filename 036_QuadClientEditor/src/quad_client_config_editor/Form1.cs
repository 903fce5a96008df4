using System;
using System.Drawing;
using System.Windows.Forms;
using dalnetix;

namespace quad_client_config_editor
{
    // Main window: the categories on the left, their properties in the grid, the file menu on top.
    public class Form1 : Form
    {
        public static CConfig_xml config = new CConfig_xml();

        private readonly CMyPropertyGrid grid = new CMyPropertyGrid { Dock = DockStyle.Fill };
        private readonly ListBox categories = new ListBox { Dock = DockStyle.Left, Width = 170, IntegralHeight = false };
        private int savedHash;

        public Form1(string filename)
        {
            ClientSize = new Size(680, 400);
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem(CTranslate.translate("#form.file"));
            file.DropDownItems.Add(CTranslate.translate("#form.open"), null, onOpen);
            file.DropDownItems.Add(CTranslate.translate("#form.save"), null, onSave);
            file.DropDownItems.Add(CTranslate.translate("#form.save_as"), null, onSaveAs);
            file.DropDownItems.Add(CTranslate.translate("#form.exit"), null, delegate { Close(); });
            menu.Items.Add(file);
            MainMenuStrip = menu;
            Controls.Add(grid);
            Controls.Add(categories);
            Controls.Add(menu);

            // The list position is the index passed to DrawCat, so this order must match the
            // grid's categories.
            foreach (string cat in new[] { "size", "homeserver", "lang", "design", "graphic", "system", "misc" })
                categories.Items.Add(CTranslate.translate("#grid.caption." + cat));
            categories.SelectedIndexChanged += delegate { grid.DrawCat(categories.SelectedIndex); };
            grid.KeyDown += grid.OnKeyDown;
            grid.PropertyButtonClicked += (s, e) => grid.HandleClick(e);
            grid.Initialize();
            grid.Localize();
            // Closing is cancelled only when the user picks Cancel in the save prompt.
            FormClosing += (s, e) => e.Cancel = !askSave();

            // Opening comes last, because it draws the grid and so needs the grid initialized and
            // the list filled.
            open(filename);
        }

        private void open(string filename)
        {
            config = new CConfig_xml();
            config.readFile(filename);
            // Unsaved changes are found by comparing the config's hash with the one recorded at
            // the last open or save.
            savedHash = config.GetHashCode();
            Text = "QuadClientEditor - " + filename;
            // Setting SelectedIndex to its current value raises no SelectedIndexChanged, so an
            // already selected first category is redrawn here.
            if (categories.SelectedIndex == 0)
                grid.DrawCat(0);
            categories.SelectedIndex = 0;
        }

        private void onSave(object sender, EventArgs e)
        {
            categories.Focus(); // the grid's edit box hands over its text when it loses the focus
            config.saveFile();
            savedHash = config.GetHashCode();
        }

        // false: the user cancelled
        private bool askSave()
        {
            // Moving the focus commits a pending grid edit before the hash is compared.
            categories.Focus();
            if (config.GetHashCode() == savedHash)
                return true;
            DialogResult answer = MessageBox.Show(CTranslate.translate("#form.save_changes"), Text, MessageBoxButtons.YesNoCancel);
            if (answer == DialogResult.Yes)
                onSave(null, null);
            return answer != DialogResult.Cancel;
        }

        private void onOpen(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "XML|*.xml|*|*.*" })
            {
                // Cancelling the save prompt skips the file dialog and keeps the current file.
                if (askSave() && dlg.ShowDialog(this) == DialogResult.OK)
                    open(dlg.FileName);
            }
        }

        private void onSaveAs(object sender, EventArgs e)
        {
            categories.Focus();
            // The dialog starts at the current file name. The window title and saved hash change
            // only on OK.
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = "XML|*.xml|*|*.*", FileName = config.filename })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    config.saveFileAs(dlg.FileName);
                    savedHash = config.GetHashCode();
                    Text = "QuadClientEditor - " + dlg.FileName;
                }
            }
        }
    }
}
