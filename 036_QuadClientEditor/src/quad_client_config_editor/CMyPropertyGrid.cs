/*
 * Shows the settings of the static Form1.config one category at a time in a property grid.
 * Initialize builds the fixed choice arrays. DrawCat clears the grid, appends rows bound to
 * Form1.config by property name, and snapshots the current list values. OnDisplayedValuesNeeded
 * hands each list row its choices by row id. OnPropertyChanged compares the new value with the
 * snapshot and redraws the category when it differs, so rows that depend on that value appear or
 * disappear. Row ids tie these methods together and must stay consistent across them.
 */
using VisualHint.SmartPropertyGrid;
using System.ComponentModel;
// the stand-in (stubs/SmartPropertyGrid) has no Localization namespace; the aliases settle the clash with WinForms/ComponentModel
using PropertyGrid = VisualHint.SmartPropertyGrid.PropertyGrid;
using PropertyChangedEventArgs = VisualHint.SmartPropertyGrid.PropertyChangedEventArgs;
using System.Windows.Forms;
using System;
using dalnetix; // CTranslate
using dalnetix.L10N;
using System.Collections.Generic;

namespace quad_client_config_editor
{
    /// <summary>
    /// An id used in DrawCat must match the cases in OnDisplayedValuesNeeded and OnPropertyChanged,
    /// or that row gets no choices or no redraw.
    /// </summary>
    public class CMyPropertyGrid : PropertyGrid
    {
        /// <summary>
        /// Last category drawn, -1 until DrawCat runs. RefreshCat redraws it.
        /// </summary>
        private int cat = -1;

        /// <summary>
        /// Most recent row kept by DrawCat. It is null for categories whose rows are all appended
        /// without keeping one, and the Tab handler advances it.
        /// </summary>
        private PropertyEnumerator catEnum;
        private PropertyEnumerator propEnum;

        /// <summary>
        /// Choice arrays built in Initialize and handed out by reference to every list request, so
        /// Localize's in-place sort changes the order shown.
        /// </summary>
        private CFullscreen[] screenItems;
        private CFullscreen[] centerItems;
        private CFullscreen[] designItems;

        private CultureItem[] cultureItems;
        private KeyboardItem[] keyboardItems;

        /// <summary>
        /// Values captured when the language category was drawn. OnPropertyChanged compares the
        /// config against them to detect a real change.
        /// </summary>
        private CultureItem oldCultureItem;
        private KeyboardItem oldKeyboard1Item;
        private KeyboardItem oldKeyboard2Item;

        /// <summary>
        /// Snapshots of the two size choices, taken in DrawCat(0).
        /// </summary>
        CFullscreen old_size_center;
        CFullscreen old_size_fullscreen;

        /// <summary>
        /// Must run before any list row is opened, because the choice arrays stay null until then.
        /// </summary>
        public void Initialize()
        {
            NavigationKeyMode = NavigationKeyModes.ArrowKeys;

            screenItems = CreateScreenItems();
            centerItems = CreateCenterItems();
            designItems = CreateDesignItems();

            cultureItems = CreateCultureItems();
            keyboardItems = CreateKeyboardItems();
        }

        /// <summary>
        /// Clears the grid and rebuilds the rows for one category index: 0 size, 1 homeserver, 2
        /// language, 3 design, 4 graphic, 5 system, 6 misc. Any other value leaves the grid empty.
        /// Captions and comments are translated again on each draw.
        /// </summary>
        public void DrawCat(int cat)
        {
            this.cat = cat;
            Clear();
            CommentsVisibility = true;

            propEnum = null;
            catEnum = null;
            switch (cat)
            {
                case 0: // Size
                    catEnum = AppendRootCategory(1, CTranslate.translate("#grid.caption.size"));
                    propEnum = AppendProperty(catEnum, 4, CTranslate.translate("#grid.size_fullscreen.caption"), Form1.config, "size_fullscreen", CTranslate.translate("#grid.size_fullscreen.comment"));
                    propEnum.Property.Feel = GetRegisteredFeel("list");
                    old_size_fullscreen = Form1.config.size_fullscreen;
                    old_size_center = Form1.config.size_center;
                    // The dependent rows appear only when not fullscreen, so with fullscreen id 1
                    // or 2 the category shows just the fullscreen row. Top and left also need
                    // centering off, so choosing centered hides them on the redraw that
                    // OnPropertyChanged triggers.
                    if ((Form1.config.size_fullscreen == null) || (Form1.config.size_fullscreen.id == 0))
                    {
                        AppendProperty(catEnum, 2, CTranslate.translate("#grid.size_width.caption"), Form1.config, "size_width", CTranslate.translate("#grid.size_width.comment"));
                        AppendProperty(catEnum, 3, CTranslate.translate("#grid.size_height.caption"), Form1.config, "size_height", CTranslate.translate("#grid.size_height.comment"));
                        propEnum = AppendProperty(catEnum, 7, CTranslate.translate("#grid.size_center.caption"), Form1.config, "size_center", CTranslate.translate("#grid.size_center.comment"));
                        propEnum.Property.Feel = GetRegisteredFeel("list");
                        if ((Form1.config.size_center == null) ||(Form1.config.size_center.id == 0))
                        {
                            AppendProperty(catEnum, 5, CTranslate.translate("#grid.size_top.caption"), Form1.config, "size_top", CTranslate.translate("#grid.size_top.comment"));
                            AppendProperty(catEnum, 6, CTranslate.translate("#grid.size_left.caption"), Form1.config, "size_left", CTranslate.translate("#grid.size_left.comment"));
                        }
                        propEnum = AppendProperty(catEnum, 8, CTranslate.translate("#grid.design_border.caption"), Form1.config, "design_border", CTranslate.translate("#grid.design_border.comment"));
                        propEnum.Property.Feel = GetRegisteredFeel("checkbox");
                        propEnum.Property.Look = new PropertyCheckboxLook();
                    }
                    break;
                case 1: // Homeserver
                    catEnum = AppendRootCategory(1, CTranslate.translate("#grid.caption.homeserver"));
                    AppendProperty(catEnum, 12, CTranslate.translate("#grid.homeserver_ip.caption"), Form1.config, "homeserver_ip", CTranslate.translate("#grid.homeserver_ip.comment"));
                    AppendProperty(catEnum, 13, CTranslate.translate("#grid.homeserver_port.caption"), Form1.config, "homeserver_port", CTranslate.translate("#grid.homeserver_port.comment"));
                    AppendProperty(catEnum, 14, CTranslate.translate("#grid.login_user.caption"), Form1.config, "login_user", CTranslate.translate("#grid.login_user.comment"));
                    AppendProperty(catEnum, 15, CTranslate.translate("#grid.login_pw.caption"), Form1.config, "login_pw", CTranslate.translate("#grid.login_pw.comment"));
                    break;
                case 2: // Lang
                    catEnum = AppendRootCategory(1, CTranslate.translate("#grid.caption.lang"));

                    // Each snapshot is taken before its row is added, so OnPropertyChanged has the
                    // prior value to compare against.
                    oldCultureItem = Form1.config.CultureItem;
                    propEnum = AppendProperty(catEnum, 22, CTranslate.translate("#grid.culture.caption"), Form1.config, "CultureItem", CTranslate.translate("#grid.culture.comment"));
                    propEnum.Property.Feel = GetRegisteredFeel("list");

                    oldKeyboard1Item = Form1.config.Keyboard1Item;
                    propEnum = AppendProperty(catEnum, 23, CTranslate.translate("#grid.keyboard_lang_1.caption"), Form1.config, "Keyboard1Item", CTranslate.translate("#grid.keyboard_lang_1.comment"));
                    propEnum.Property.Feel = GetRegisteredFeel("list");

                    oldKeyboard2Item = Form1.config.Keyboard2Item;
                    propEnum = AppendProperty(catEnum, 24, CTranslate.translate("#grid.keyboard_lang_2.caption"), Form1.config, "Keyboard2Item", CTranslate.translate("#grid.keyboard_lang_2.comment"));
                    propEnum.Property.Feel = GetRegisteredFeel("list");
                    break;
                case 3: // Design
                    catEnum = AppendRootCategory(1, CTranslate.translate("#grid.caption.design"));
                    propEnum = AppendProperty(catEnum, 32, CTranslate.translate("#grid.design_key.caption"), Form1.config, "design_key", CTranslate.translate("#grid.design_key.comment"));
                    propEnum.Property.Feel = GetRegisteredFeel("list");
                    break;
                case 4: // Graphic
                    catEnum = AppendRootCategory(1, CTranslate.translate("#grid.caption.graphic"));
                    AppendProperty(catEnum, 42, CTranslate.translate("#grid.images_scale.caption"), Form1.config, "images_scale", CTranslate.translate("#grid.images_scale.comment"));
                    propEnum = AppendProperty(catEnum, 43, CTranslate.translate("#grid.images_dir.caption"), Form1.config, "images_dir", CTranslate.translate("#grid.images_dir.comment"));
                    // The editbutton feel gives this row a button, whose clicks go to HandleClick.
                    propEnum.Property.Feel = GetRegisteredFeel("editbutton");
                    AppendProperty(catEnum, 44, CTranslate.translate("#grid.cameras_scale.caption"), Form1.config, "cameras_scale", CTranslate.translate("#grid.cameras_scale.comment"));
                    break;
                case 5: // System
                    catEnum = AppendRootCategory(1, CTranslate.translate("#grid.caption.system"));
                    propEnum = AppendProperty(catEnum, 52, CTranslate.translate("#grid.system_enabled.caption"), Form1.config, "system_enabled", CTranslate.translate("#grid.system_enabled.comment"));
                    propEnum.Property.Feel = GetRegisteredFeel("checkbox");
                    propEnum.Property.Look = new PropertyCheckboxLook();
                    propEnum = AppendProperty(catEnum, 53, CTranslate.translate("#grid.system_can_close.caption"), Form1.config, "system_can_close", CTranslate.translate("#grid.system_can_close.comment"));
                    propEnum.Property.Feel = GetRegisteredFeel("checkbox");
                    propEnum.Property.Look = new PropertyCheckboxLook();
                    AppendProperty(catEnum, 54, CTranslate.translate("#grid.splash_duration.caption"), Form1.config, "splash_duration", CTranslate.translate("#grid.splash_duration.comment"));
                    AppendProperty(catEnum, 55, CTranslate.translate("#grid.clean_duration.caption"), Form1.config, "clean_duration", CTranslate.translate("#grid.clean_duration.comment"));
                    break;
                case 6: // Misc
                    catEnum = AppendRootCategory(1, CTranslate.translate("#grid.caption.misc"));
                    AppendProperty(catEnum, 62, CTranslate.translate("#grid.logging_error.caption"), Form1.config, "logging_error", CTranslate.translate("#grid.logging_error.comment"));
                    AppendProperty(catEnum, 63, CTranslate.translate("#grid.logging_info.caption"), Form1.config, "logging_info", CTranslate.translate("#grid.logging_info.comment"));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tab advances the stored enumerator. With propEnum null, as in the homeserver category,
        /// Tab does nothing here.
        /// </summary>
        public void OnKeyDown(object sender, KeyEventArgs args)
        {
            if ((args.KeyCode == Keys.Tab) && (propEnum != null))
            {
                propEnum.MoveNext();
            }
        }

        /// <summary>
        /// Every button click, whatever the row id, opens a folder picker seeded with images_dir
        /// and stores the chosen path only on OK. The category is then redrawn so the row shows the
        /// new value, and true is returned in both cases.
        /// </summary>
        public bool HandleClick(PropertyButtonClickedEventArgs args)
        {
            PropertyEnumerator pEnum = args.PropertyEnum;
            PropertyValue pValue = pEnum.Property.Value;
            pValue.GetValue();
            switch (pEnum.Property.Id)
            {
                default:
                    FolderBrowserDialog fb = new FolderBrowserDialog();
                    fb.SelectedPath = Form1.config.images_dir;
                    if (fb.ShowDialog() == DialogResult.OK)
                    {
                        Form1.config.images_dir = fb.SelectedPath;
                    }
                    break;
            }
            this.RefreshCat();
            return true;
        }

        public void RefreshCat()
        {
            DrawCat(cat);
        }

        /// <summary>
        /// Sorts both choice arrays in place using the items' IComparable implementation.
        /// Initialize must have run first.
        /// </summary>
        internal void Localize()
        {
            Array.Sort<CultureItem>(cultureItems);
            Array.Sort<CultureItem>(keyboardItems);
        }

        /// <summary>
        /// Supplies the choices for each list row by its id. Rows with other ids get no choices
        /// here and go straight to the base handler.
        /// </summary>
        protected override void OnDisplayedValuesNeeded(DisplayedValuesNeededEventArgs args)
        {
            switch (args.PropertyEnum.Property.Id)
            {
                case 4: // fullscreen
                    args.DisplayedValues = screenItems;
                    break;

                case 7: // center
                    args.DisplayedValues = centerItems;
                    break;

                case 32: // design key
                    args.DisplayedValues = designItems;
                    break;

                case 22: // culture
                    args.DisplayedValues = cultureItems;
                    break;
                case 23: // keyboard 1
                case 24: // keyboard 2
                    args.DisplayedValues = keyboardItems;
                    break;
            }
            base.OnDisplayedValuesNeeded(args);
        }

        /// <summary>
        /// Redraws a category only when a list choice really changed, judged against the snapshots
        /// DrawCat took. The redraw retakes the snapshots, so the next change is compared with the
        /// new value, and picking the same entry again leaves the grid as it is.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            switch (args.PropertyEnum.Property.Id)
            {
                case 4: // fullscreen
                case 7: // center
                    // Either size choice changes which rows exist; switching fullscreen from id 0
                    // to 1 must remove width, height and the rows after them.
                    if ((object.Equals(old_size_fullscreen, Form1.config.size_fullscreen) == false) ||
                        (object.Equals(old_size_center, Form1.config.size_center) == false))
                    {
                        DrawCat(0);
                    }
                    break;

                case 22: // culture
                    // Calls Equals on the snapshot, so DrawCat(2) must have run before a language
                    // row can change.
                    if (oldCultureItem.Equals(Form1.config.CultureItem) == false)
                    {
                        DrawCat(2);
                    }
                    break;

                case 23: // keyboard 1
                    if (oldKeyboard1Item.Equals(Form1.config.Keyboard1Item) == false)
                    {
                        DrawCat(2);
                    }
                    break;

                case 24: // keyboard 2
                    if (oldKeyboard2Item.Equals(Form1.config.Keyboard2Item) == false)
                    {
                        DrawCat(2);
                    }
                    break;
            }
            base.OnPropertyChanged(args);
        }

        //  Required method for Designer support - do not modify
        //  the contents of this method with the code editor.
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // CMyPropertyGrid
            // 
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Ids 0, 1 and 2 match the objects InitializeSizeSettings creates, so the config's current
        /// value compares equal to one entry.
        /// </summary>
        private CFullscreen[] CreateScreenItems()
         {
            return new CFullscreen[]
			{
				new CFullscreen(0,"#grid.size_no_fullscreen" ),
				new CFullscreen(1,"#grid.fullscreen1"),
				new CFullscreen(2,"#grid.fullscreen2")
			};
        }

        private CFullscreen[] CreateCenterItems()
        {
            return new CFullscreen[]
			{
				new CFullscreen(0,"#grid.size_no_center"),
				new CFullscreen(1,"#grid.size_yes_center")
			};
        }

        /// <summary>
        /// Ids 1 to 4 use captions built the same way as readFile's "#grid.design_" plus id.
        /// </summary>
        private CFullscreen[] CreateDesignItems()
        {
            return new CFullscreen[]
			{
				new CFullscreen(1,"#grid.design_1"),
				new CFullscreen(2,"#grid.design_2"),
				new CFullscreen(3,"#grid.design_3"),
                new CFullscreen(4,"#grid.design_4")
			};
        }

        /// <summary>
        /// One entry per available culture, with its position in CultureProxy.AvailableCultures as
        /// the item id.
        /// </summary>
        private CultureItem[] CreateCultureItems()
        {
            int countCultures = CultureProxy.AvailableCultures.Count;

            CultureItem[] items = new CultureItem[countCultures];
            for (int i = 0; i < countCultures; ++i)
            {
                items[i] = new CultureItem(i, CultureProxy.AvailableCultures[i]);
            }

            return items;
        }

        /// <summary>
        /// One entry per language. A culture is skipped when an item with the same Language already
        /// exists, so of two cultures sharing a language only the first in AvailableCultures is
        /// listed. The item id comes from that culture's ID, not its position.
        /// </summary>
        private KeyboardItem[] CreateKeyboardItems()
        {
            int countCultures = CultureProxy.AvailableCultures.Count;
            List<KeyboardItem> items = new List<KeyboardItem>(countCultures);
            for (int i = 0; i < countCultures; ++i)
            {
                CultureProxy cp = CultureProxy.AvailableCultures[i];
                if (items.Exists(KeyboardItem.ByLanguage(cp.Language)) == false)
                {
                    items.Add(new KeyboardItem(cp.ID, cp));
                }
            }

            return items.ToArray();
        }
    }
}
