/*
 * Loads the client's XML configuration into typed fields, exposes them as properties that the
 * property grid binds to by name, and writes them back. readFile scans the file element by element
 * and copies attributes into the backing fields. It then calls InitializeSizeSettings and
 * InitializeCultureSettings, which turn raw size numbers and language codes into the list objects
 * the grid edits. saveFileAs rebuilds the whole file from the current values, so readFile must run
 * first: saving dereferences size_fullscreen, size_center and the culture and keyboard items, and
 * only those initializers set them. CFullscreen pairs a numeric id with a translated caption and
 * compares by id alone.
 */
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.ComponentModel;
using dalnetix; // CTranslate

namespace quad_client_config_editor
{
    /// <summary>
    /// Each public property name is also used as a string in CMyPropertyGrid.DrawCat, so renaming a
    /// property breaks its grid row. The public underscore fields are written directly by readFile
    /// through int.TryParse out arguments.
    /// </summary>
    public class CConfig_xml
    {

        //Groesse Fullscreen
        private CFullscreen _size_fullscreen;
        public CFullscreen size_fullscreen
        {
            get { return _size_fullscreen; }
            set { _size_fullscreen = value; }
        }

        //Groesse horizontal mitten
        private CFullscreen _size_center;
        public CFullscreen size_center
        {
            get { return _size_center; }
            set { _size_center = value; }
        }

        //Groesse WIDTH
        public int _size_width;
        public int size_width
        {
            get { return _size_width; }
            set { _size_width = value; }
        }

        //Groesse height
        public int _size_height;
        public int size_height
        {
            get { return _size_height; }
            set { _size_height = value; }
        }

        //Groesse full
        public int _size_full = -1;
        public int size_full
        {
            get { return _size_full; }
            set { _size_full = value; }
        }

        //Groesse top
        public int _size_top = -1;
        public int size_top
        {
            get { return _size_top; }
            set { _size_top = value; }
        }

        //Groesse left
        public int _size_left = -1;
        public int size_left
        {
            get { return _size_left; }
            set { _size_left = value; }
        }

        //Logging error
        public string _logging_error = "";
        public string logging_error
        {
            get { return _logging_error; }
            set { _logging_error = value; }
        }

        //Logging info
        public string _logging_info = "";
        public string logging_info
        {
            get { return _logging_info; }
            set { _logging_info = value; }
        }

        //Homeserver ip
        public string _homeserver_ip = "";
        public string homeserver_ip
        {
            get { return _homeserver_ip; }
            set { _homeserver_ip = value; }
        }

        //Homeserver port
        public int _homeserver_port = -1;
        public int homeserver_port
        {
            get { return _homeserver_port; }
            set { _homeserver_port = value; }
        }

        //Login user
        public string _login_user = "";
        public string login_user
        {
            get { return _login_user; }
            set { _login_user = value; }
        }

        //Login pw
        public string _login_pw = "";
        public string login_pw
        {
            get { return _login_pw; }
            set { _login_pw = value; }
        }

        //Culture
        public CultureItem CultureItem
        { get; set; }

        //Keyboard lang 1
        public KeyboardItem Keyboard1Item
        { get; set; }

        //Keyboard lang 2
        public KeyboardItem Keyboard2Item
        { get; set; }

        //Design key
        public CFullscreen _design_key = new CFullscreen(1, "#grid.design_1");
        public CFullscreen design_key
        {
            get { return _design_key; }
            set { _design_key = value; }
        }

        //Design border
        public bool _design_border = false;
        /// <summary>
        /// The converter renders the value as an empty string, so the checkbox look set in DrawCat
        /// is the only visible state in the grid.
        /// </summary>
        [TypeConverter(typeof(CustomBooleanConverter))]
        public bool design_border
        {
            get { return _design_border; }
            set { _design_border = value; }
        }

        //Images scaling
        public int _images_scale;
        public int images_scale
        {
            get { return _images_scale; }
            set { _images_scale = value; }
        }

        //Images dir
        public string _images_dir = "";
        public string images_dir
        {
            get { return _images_dir; }
            set { _images_dir = value; }
        }

        //Cam scaling
        public int _cameras_scale;
        public int cameras_scale
        {
            get { return _cameras_scale; }
            set { _cameras_scale = value; }
        }

        //System aktiviert
        public bool _system_enabled;
        [TypeConverter(typeof(CustomBooleanConverter))]
        public bool system_enabled
        {
            get { return _system_enabled; }
            set { _system_enabled = value; }
        }

        //System can close
        public bool _system_can_close;
        [TypeConverter(typeof(CustomBooleanConverter))]
        public bool system_can_close
        {
            get { return _system_can_close; }
            set { _system_can_close = value; }
        }

        //Skin menu
        public int _skin_menu = -1;
        public int skin_menu
        {
            get { return _skin_menu; }
            set { _skin_menu = value; }
        }

        //Skin rooms
        public int _skin_rooms = -1;
        public int skin_rooms
        {
            get { return _skin_rooms; }
            set { _skin_rooms = value; }
        }

        //Skin devices
        public int _skin_devices = -1;
        public int skin_devices
        {
            get { return _skin_devices; }
            set { _skin_devices = value; }
        }

        //Duration Splash
        public int _splash_duration;
        public int splash_duration
        {
            get { return _splash_duration; }
            set { _splash_duration = value; }
        }

        //Duration Clean
        public int _clean_duration;
        public int clean_duration
        {
            get { return _clean_duration; }
            set { _clean_duration = value; }
        }

        /// <summary>
        /// Stored by readFile and saveFileAs so that saveFile writes back to the last used path.
        /// </summary>
        public string filename = "";
        /// <summary>
        /// Raw codes from the language and country elements. They are kept only until
        /// InitializeCultureSettings combines them into CultureItem, and stay null when those
        /// elements are missing.
        /// </summary>
        private string language;
        private string country;
        private string _language_key = string.Empty;
        /// <summary>
        /// Raw lang_1 and lang_2 attribute values, turned into Keyboard1Item and Keyboard2Item by
        /// InitializeCultureSettings.
        /// </summary>
        private string _keyboard_lang_1 = string.Empty;
        private string _keyboard_lang_2 = string.Empty;

        public CConfig_xml()
        {

        }

        /// <summary>
        /// Fills the fields from an XML file whose root holds flat elements with attributes. A
        /// missing file or an empty root leaves every field at its current value. Any exception
        /// during reading is caught and ignored, keeping whatever was read up to that point. Either
        /// way the two initializers run afterwards, so the derived size and culture objects exist
        /// when this returns.
        /// </summary>
        public void readFile(string filename)
        {
            try
            {
                this.filename = filename;

                if (System.IO.File.Exists(filename) == true)
                {
                    using (XmlReader xrdr = XmlReader.Create(filename))
                    {
                        // MoveToContent lands on the root element. A self-closing root has no
                        // children, so the loop is skipped.
                        xrdr.MoveToContent();
                        if (xrdr.IsEmptyElement == false)
                        {
                            // Read walks every node in document order and ignores nesting depth.
                            // Any element with a matching name is applied, and a later duplicate
                            // overwrites an earlier one.
                            while (xrdr.Read() == true)
                            {
                                XmlNodeType nodeType = xrdr.NodeType;
                                if (nodeType == XmlNodeType.Element)
                                {
                                    switch (xrdr.Name)
                                    {
                                        case "language":
                                            language = xrdr.GetAttribute("code");
                                            _language_key = xrdr.GetAttribute("key");
                                            break;
                                        case "country":
                                            country = xrdr.GetAttribute("code");
                                            break;
                                        case "size":
                                            // TryParse writes 0 into the field on failure, so a
                                            // missing width or height reads as 0. The three
                                            // optional values below are reset to -1 instead, so
                                            // InitializeSizeSettings can tell an absent value from
                                            // an explicit 0.
                                            int.TryParse(xrdr.GetAttribute("width"), out _size_width);
                                            int.TryParse(xrdr.GetAttribute("height"), out _size_height);
                                            if (int.TryParse(xrdr.GetAttribute("full"), out _size_full) == false)
                                            {
                                                _size_full = -1;
                                            }
                                            if (int.TryParse(xrdr.GetAttribute("top"), out _size_top) == false)
                                            {
                                                _size_top = -1;
                                            }
                                            if (int.TryParse(xrdr.GetAttribute("left"), out _size_left) == false)
                                            {
                                                _size_left = -1;
                                            }
                                            break;
                                        case "logging":
                                            // GetAttribute returns null for an absent attribute,
                                            // so these strings can become null, which GetHashCode
                                            // guards against.
                                            _logging_error = xrdr.GetAttribute("error");
                                            _logging_info = xrdr.GetAttribute("info");
                                            break;
                                        case "homeserver":
                                            _homeserver_ip = xrdr.GetAttribute("ip");
                                            int.TryParse(xrdr.GetAttribute("port"), out _homeserver_port);
                                            break;
                                        case "login":
                                            _login_pw = xrdr.GetAttribute("password");
                                            _login_user = xrdr.GetAttribute("user");
                                            break;
                                        case "keyboard":
                                            _keyboard_lang_1 = xrdr.GetAttribute("lang_1");
                                            _keyboard_lang_2 = xrdr.GetAttribute("lang_2");
                                            break;
                                        case "design":
                                            int _design_key_id = 1;
                                            // TryParse overwrites the initial 1, so a missing or
                                            // non-numeric key gives id 0 and the caption
                                            // "#grid.design_0".
                                            int.TryParse(xrdr.GetAttribute("key"), out _design_key_id);
                                            _design_key = new CFullscreen(_design_key_id, "#grid.design_" + _design_key_id);
                                            // Only the exact string "1" counts as true; any other
                                            // text or a missing attribute gives false. The system
                                            // flags below follow the same rule.
                                            _design_border = (xrdr.GetAttribute("border") == "1");
                                            break;
                                        case "images":
                                            int.TryParse(xrdr.GetAttribute("scale"), out _images_scale);
                                            _images_dir = xrdr.GetAttribute("dir");
                                            break;
                                        case "splash":
                                            int.TryParse(xrdr.GetAttribute("duration"), out _splash_duration);
                                            break;
                                        case "clean":
                                            int.TryParse(xrdr.GetAttribute("duration"), out _clean_duration);
                                            break;
                                        case "cameras":
                                            int.TryParse(xrdr.GetAttribute("scale"), out _cameras_scale);
                                            break;
                                        case "system":
                                            _system_can_close = (xrdr.GetAttribute("can_close") == "1");
                                            _system_enabled = (xrdr.GetAttribute("enabled") == "1");
                                            break;
                                        case "skin":
                                            int.TryParse(xrdr.GetAttribute("menu"), out _skin_menu);
                                            int.TryParse(xrdr.GetAttribute("rooms"), out _skin_rooms);
                                            int.TryParse(xrdr.GetAttribute("devices"), out _skin_devices);
                                            break;
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch
            {
            }
            // These run after the try block, so they execute even when the file was missing or
            // reading failed.
            InitializeSizeSettings();
            InitializeCultureSettings();
        }

        /// <summary>
        /// Turns the raw size numbers into the list objects the grid edits. The three fullscreen
        /// tests cover disjoint ranges, so exactly one assigns size_fullscreen for any int. full=-1
        /// or 0 gives id 0, full=2 gives id 2, and full=1 or 5 keeps that number as the id with the
        /// first fullscreen caption.
        /// </summary>
        private void InitializeSizeSettings()
        {
            // Both coordinates missing means centered, and the reset to 0 gives the grid real
            // numbers if centering is later turned off. With only one coordinate present, for
            // example top=10 and left missing, left stays -1 and the not-centered entry is chosen.
            if ((size_top == -1) && (size_left == -1))
            {
                    size_center = new CFullscreen(1, "#grid.size_yes_center");
                    size_left = 0;
                    size_top = 0;
                
            }
            else
            {
                    size_center = new CFullscreen(0, "#grid.size_no_center");
            }

           
            if (size_full <= 0)
            {
                    size_fullscreen = new CFullscreen(0, "#grid.size_no_fullscreen");
            }
            if ((size_full == 1) || (size_full > 2))
            {
                   size_fullscreen = new CFullscreen(size_full, "#grid.fullscreen1");
            }
            if (size_full == 2)
            {
                    size_fullscreen = new CFullscreen(2, "#grid.fullscreen2");
            }

           
        }

        /// <summary>
        /// Builds the culture item from the language code, country code and language key read from
        /// the file, and one keyboard item per lang attribute. These inputs may be null when the
        /// file lacked those elements.
        /// </summary>
        private void  InitializeCultureSettings()
        {
            this.CultureItem = CultureItem.Create(language, country, _language_key);
            this.Keyboard1Item = KeyboardItem.Create(_keyboard_lang_1);
            this.Keyboard2Item = KeyboardItem.Create(_keyboard_lang_2);
        }

        // save to the original file
        public void saveFile()
        {
            // Uses the path stored by the last readFile or saveFileAs call.
            saveFileAs(filename);
        }

        // Saves to the specified file.
        public void saveFileAs(string filename)
        {
            // Rewrites the file from scratch with XmlTextWriter, creating or overwriting it, and
            // emits the elements in a fixed order. Any exception propagates to the caller,
            // including one from a null culture or size object when readFile never ran. The path
            // is stored before the writer opens, so filename changes even if writing fails.
            try
            {
                this.filename = filename;

                using (XmlTextWriter xwrt = new XmlTextWriter(filename, Encoding.UTF8))
                {
                    xwrt.Formatting = Formatting.Indented;

                    xwrt.WriteStartDocument();

                    xwrt.WriteStartElement("config");

                    // brand is always written with id 0, and readFile has no case for it.
                    xwrt.WriteStartElement("brand");
                    xwrt.WriteAttributeString("id", "0");
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("language");
                    xwrt.WriteAttributeString("code", this.CultureItem.Language);
                    xwrt.WriteAttributeString("key", this.CultureItem.Lang);
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("country");
                    xwrt.WriteAttributeString("code", this.CultureItem.Country);
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("keyboard");
                    xwrt.WriteAttributeString("lang_1", this.Keyboard1Item.Lang);
                    xwrt.WriteAttributeString("lang_2", this.Keyboard2Item.Lang);
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("size");
                    // full is omitted when not fullscreen. Reading the file back then yields -1,
                    // which InitializeSizeSettings maps to id 0 again.
                    if (size_fullscreen.id > 0)
                    {
                        xwrt.WriteAttributeString("full", size_fullscreen.id.ToString());
                    }

                    if (size_width > 0)
                    {
                        xwrt.WriteAttributeString("width", size_width.ToString());
                    }
                    if (size_height > 0)
                    {
                        xwrt.WriteAttributeString("height", size_height.ToString());
                    }

                    // Coordinates are written only for a layout that is neither fullscreen nor
                    // centered. For a centered layout the omission leaves top and left at -1 on
                    // the next readFile, which selects centering again.
                    if ((size_fullscreen.id == 0) && (size_center.id == 0))
                    {
                        xwrt.WriteAttributeString("top", size_top.ToString());
                        xwrt.WriteAttributeString("left", size_left.ToString());
                    }
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("logging");
                    xwrt.WriteAttributeString("error", logging_error);
                    xwrt.WriteAttributeString("info", logging_info);
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("homeserver");
                    xwrt.WriteAttributeString("ip", homeserver_ip);
                    xwrt.WriteAttributeString("port", homeserver_port.ToString());
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("login");
                    xwrt.WriteAttributeString("user", login_user);
                    xwrt.WriteAttributeString("password", login_pw);
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("design");
                    xwrt.WriteAttributeString("key", design_key.id.ToString());
                    // Border is forced to 0 in fullscreen: design_border=true with fullscreen id 2
                    // writes border="0".
                    xwrt.WriteAttributeString("border", (design_border == true) && (size_fullscreen.id == 0) ? "1" : "0");
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("images");
                    xwrt.WriteAttributeString("scale", images_scale.ToString());
                    xwrt.WriteAttributeString("dir", images_dir);
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("splash");
                    xwrt.WriteAttributeString("duration", _splash_duration.ToString());
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("clean");
                    xwrt.WriteAttributeString("duration", _clean_duration.ToString());
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("cameras");
                    xwrt.WriteAttributeString("scale", cameras_scale.ToString());
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("system");
                    // Booleans are written as "1" or "0", the same strings readFile compares
                    // against.
                    xwrt.WriteAttributeString("enabled", system_enabled == true ? "1" : "0");
                    xwrt.WriteAttributeString("can_close", system_can_close == true ? "1" : "0");
                    xwrt.WriteEndElement();

                    xwrt.WriteStartElement("skin");
                    xwrt.WriteAttributeString("menu", skin_menu.ToString());
                    xwrt.WriteAttributeString("rooms", skin_rooms.ToString());
                    xwrt.WriteAttributeString("devices", skin_devices.ToString());
                    xwrt.WriteEndElement();

                    xwrt.WriteEndElement();

                    xwrt.WriteEndDocument();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Combines every persisted value with XOR, using 0 for null strings or culture items and
        /// -1 for null size objects. XOR cancels equal values in pairs: size_top=5 with size_left=5
        /// contributes 0, and swapping the values of two int fields leaves the result unchanged.
        /// The bool terms add 1 for true and 0 for false.
        /// </summary>
        public override int GetHashCode()
        {

            return
                (CultureItem != null ? CultureItem.GetHashCode() : 0) ^
                _size_full ^
                _size_left ^
                _size_top ^
                _size_width ^
                _size_height ^
                (_logging_error != null ? _logging_error.GetHashCode() : 0) ^
                (_logging_info != null ? _logging_info.GetHashCode() : 0) ^
                (_homeserver_ip != null ? _homeserver_ip.GetHashCode() : 0) ^
                _homeserver_port ^
                (_login_pw != null ? _login_pw.GetHashCode() : 0) ^
                (_login_user != null ? _login_user.GetHashCode() : 0) ^
                (Keyboard1Item != null ? Keyboard1Item.GetHashCode() : 0) ^
                (Keyboard2Item != null ? Keyboard2Item.GetHashCode() : 0) ^
                (_size_fullscreen != null ? _size_fullscreen.GetHashCode() : -1) ^
                (_size_center != null ? _size_center.GetHashCode() : -1) ^
                _design_key.GetHashCode() ^
                _design_border.GetHashCode() ^
                _images_scale ^
                (_images_dir != null ? _images_dir.GetHashCode() : 0) ^
                _splash_duration ^
                _clean_duration ^
                _cameras_scale ^
                _system_can_close.GetHashCode() ^
                _system_enabled.GetHashCode() ^
                _skin_menu ^
                _skin_rooms ^
                _skin_devices;
        }
    }

    // Class to hold our Design number / caption pairs
    class CDesign
    {
        /// <summary>
        /// The only value that Equals and GetHashCode look at; the caption never takes part in
        /// equality.
        /// </summary>
        public int id;			        // Design Key
        private string caption = "";	// Display string
        public CDesign(int _id, string _caption)
        {
            id = _id;
            caption = _caption;
        }
        /// <summary>
        /// Translates the caption key through CTranslate on each call, so the text follows the
        /// current translation.
        /// </summary>
        public override string ToString()
        {
            return CTranslate.translate(caption);
        }

        /// <summary>
        /// Equality uses the id alone. The direct cast expects obj to be a CDesign and throws for
        /// any other type.
        /// </summary>
        public override bool Equals(object obj)
        {
            return id == ((CDesign)obj).id;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }

    // Class to hold our Fullscreen number / caption pairs
    public class CFullscreen
    {
        /// <summary>
        /// Used for the fullscreen, centering and design choices alike. The id is what gets saved
        /// and what Equals compares.
        /// </summary>
        public int id;			        // Fullscreen mode value
        private string caption = "";	// Display string
        public CFullscreen(int _id, string _caption)
        {
            id = _id;
            caption = _caption;
        }
        public override string ToString()
        {
            // Translated on each call, so the grid shows text in the current language.
            return CTranslate.translate(caption);
        }

        /// <summary>
        /// Instances with the same id are equal whatever their caption. CMyPropertyGrid depends on
        /// this through object.Equals when it checks whether the fullscreen or centering choice
        /// changed.
        /// </summary>
        public override bool Equals(object obj)
        {
            return id == ((CFullscreen)obj).id;
        }

        /// <summary>
        /// Hashes the id only, consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }
}
