/*
 * Loads template and plugin definitions from per-folder XML files into static lists, then parses a
 * project XML file into lists of users, devices, floors, rooms, menus and other items that are
 * also held as static fields. readTemplatesPath and readPluginsPath have to run before
 * readProject: device elements look up templates and fill templatesUsed, and plugin elements look
 * up plugins. After parsing, readProject runs validation and the CConvert steps. In submit mode it
 * then writes the output files and may start an external project2html tool. Because all state
 * lives in public static fields, each read call replaces or extends what earlier calls left
 * behind.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using System.IO;
using Quadconverter.Datatypes;
using System.Windows.Forms;
using Quadconverter.OutputFiles;
using System.Globalization;


namespace Quadconverter
{
    public static class CReader
    {
        /// <summary>
        /// The seven design names are used as the attribute names on the qcdesigns element and as
        /// client folder names. IsDesignSelected and PrepareDesigns map each name to its useDesignN
        /// flag.
        /// </summary>
        public const String nameDesign0 = "design_0";
        public const String nameDesign1 = "design_1";
        public const String nameDesign2 = "design_2";
        public const String nameDesign3 = "design_3";
        public const String nameDesign4 = "design_4";
        public const String nameDesign5 = "design_5";
        public const String nameDesign6 = "design_6";

        internal const String XamlCommonIconsArchive = "icons.xaml.zip";
        internal const String XamlComponentsArchive = "components.xaml.zip";
        

        /// <summary>
        /// Running counter for cp logic slot IDs. Each device whose template carries cp logic
        /// passes it to GenerateSlotIDs, and the returned value replaces it, so the next cp device
        /// starts from there. readProject never resets it, so the counter carries across every
        /// device read in a run.
        /// </summary>
        public static long logicID_cp = 1000001000;

        /// <summary>
        /// Stays null until readTemplatesPath builds it. GetTemplate and the device case in
        /// readProject search this list, so they need that call first.
        /// </summary>
        public static List<Quadconverter.Datatypes.CTemplate> templates = null;
        /// <summary>
        /// Stays null until readPluginsPath builds it. readProject looks up each plugin element's
        /// parent attribute in this list.
        /// </summary>
        public static List<Quadconverter.Datatypes.CPlugin> plugins = null;

        /// <summary>
        /// readProject recreates these lists empty on each call and then fills them in document
        /// order. In submit mode, rooms is afterwards replaced by the floor-ordered newRoomList.
        /// </summary>
        public static List<Quadconverter.Datatypes.CRoom> rooms;
        public static List<Quadconverter.Datatypes.CDevice> devices;
        public static List<Quadconverter.Datatypes.CFloor> floors;
        public static List<Quadconverter.Datatypes.CUser> users;
        public static List<Quadconverter.Datatypes.CMenu> menues;
        public static List<Quadconverter.Datatypes.CFunction> functiones;
        public static List<Quadconverter.Datatypes.CPluginInstance> pluginInstances;
        public static List<Quadconverter.Datatypes.CMyTouchButtons> myTouchButtons;
        public static List<Quadconverter.Datatypes.CBrowser> browsers;

        /// <summary>
        /// Holds the distinct templates that at least one successfully resolved device refers to,
        /// in order of first use. It is created in readTemplatesPath, so without that call
        /// readProject throws on its Contains check and the outer catch logs the whole project read
        /// as failed.
        /// </summary>
        public static List<Quadconverter.Datatypes.CTemplate> templatesUsed = null;
        /// <summary>
        /// Target list for sortRooms. It is only built in submit mode, just before the floors are
        /// walked.
        /// </summary>
        public static List<Quadconverter.Datatypes.CRoom> newRoomList = null;

        /// <summary>
        /// These stay 0 unless a qcheader element appears. Even then, an absent or unparsable co1
        /// or co2 also ends up as 0, because TryParse writes 0 on failure.
        /// </summary>
        public static long qcheader_co1 = 0;
        public static long qcheader_co2 = 0;

        /// <summary>
        /// The 30 survives only when the project has no qcbrowser element. A qcbrowser element with
        /// a missing or non-numeric timeout sets this to 0, since TryParse writes 0 on failure.
        /// </summary>
        public static long browserTimeout = 30;

        /// <summary>
        /// Set from the bgimages element. GetAttribute returns null for an absent attribute, so
        /// these can become null after starting as empty strings.
        /// </summary>
        public static String roomlistBGimg = "";
        public static String menuBGimg = "";

        /// <summary>
        /// Set by the qgipc element. Its use attribute has no null guard, so a qgipc element
        /// without it throws and ends the project read in the outer catch.
        /// </summary>
        public static bool useIphoneClient = false;
        /// <summary>
        /// Each flag comes from the matching design_N attribute of qcdesigns. An absent or
        /// non-boolean value leaves the flag false.
        /// </summary>
        public static bool useDesign0 = false;
        public static bool useDesign1 = false;
        public static bool useDesign2 = false;
        public static bool useDesign3 = false;
        public static bool useDesign4 = false;
        public static bool useDesign5 = false;
        public static bool useDesign6 = false;
        /// <summary>
        /// Created on the first PrepareDesigns call and, in this class, only appended to and never
        /// cleared.
        /// </summary>
        public static List<string> designs;

        public static void readClientsPath(String _dataPath)
        {
        }

        /// <summary>
        /// UI Templates
        /// </summary>
        /// <returns></returns>
        public static CTemplate GetTemplate(String tplID)
        {
            // Linear search by exact, case-sensitive id. The first match wins, and null comes back
            // when no template has that id, so callers must check the result. The templates list
            // must already be built by readTemplatesPath, because iterating its initial null
            // throws.
            foreach (CTemplate tpl in templates)
            {
                if (tpl.id == tplID)
                {
                    return tpl;
                }
            }

            return null;
        }

        public static void readTemplatesPath(String _dataPath)
        {
            // Both lists are replaced on every call, even when _dataPath does not exist, which
            // leaves them empty. templatesUsed is reset here and not in readProject.
            templates = new List<Quadconverter.Datatypes.CTemplate>();
            templatesUsed = new List<Quadconverter.Datatypes.CTemplate>();

            if (Directory.Exists(_dataPath))
            {
                // Each subfolder becomes one template. A folder missing version.xml or
                // interface.xml still yields a template, carrying only the fields that could be
                // read.
                String[] tplList = Directory.GetDirectories(_dataPath);
                for (int i = 0; i < tplList.Length; i++)
                {
                    if ((tplList[i].CompareTo(".") != 0) && (tplList[i].CompareTo("..") != 0))
                    {
                        String tplPath = Path.Combine(_dataPath, tplList[i]);
                        DirectoryInfo tplInfo = new DirectoryInfo(tplPath);

                        Quadconverter.Datatypes.CTemplate newTemplate = new Quadconverter.Datatypes.CTemplate();

                        // The template id is the folder name. For a path ending in
                        // templates/dimmer, splitting on the directory separator leaves "dimmer"
                        // as the last element.
                        String[] tplName = tplList[i].Split(Path.DirectorySeparatorChar);
                        newTemplate.id = tplName[tplName.Length - 1];

                        String filename = Path.Combine(tplPath, "interface.xml");
                        String filenameVersion = Path.Combine(tplPath, "version.xml");

                        // The header is read first into the fresh template, and the same object is
                        // then passed to readTemplateData. Both methods return the object they
                        // were given, so newTemplate remains one instance carrying the id, the
                        // header fields and the interface data.
                        newTemplate = readTemplateData(filename, readTemplateHeader(filenameVersion, newTemplate));

                        templates.Add(newTemplate);
                    }
                }

                // Only an empty folder is logged. A missing _dataPath passes silently and leaves
                // both lists empty.
                if (tplList.Length == 0)
                {
                    CLog.logError("Keine Templates gefunden in Pfad: " + _dataPath, CLog.Errortype.warning, "kwtemnopat", CLog.Itemtype.none, 0);
                }
            }
        }

        public static void readPluginsPath(String _dataPath)
        {
            // Same folder scan as for templates, but each CPlugin also records its folder path. A
            // missing folder is logged as a warning instead of passing silently.
            plugins = new List<Quadconverter.Datatypes.CPlugin>();

            if (Directory.Exists(_dataPath))
            {
                String[] tplList = Directory.GetDirectories(_dataPath);
                for (int i = 0; i < tplList.Length; i++)
                {
                    if ((tplList[i].CompareTo(".") != 0) && (tplList[i].CompareTo("..") != 0))
                    {
                        String tplPath = Path.Combine(_dataPath, tplList[i]);
                        DirectoryInfo tplInfo = new DirectoryInfo(tplPath);
                        
                        Quadconverter.Datatypes.CPlugin newPlugin = new Quadconverter.Datatypes.CPlugin();

                        String[] tplName = tplList[i].Split(Path.DirectorySeparatorChar);
                        // The folder name is only the starting id. A version.xml with an id
                        // element overwrites it in readPluginHeader.
                        newPlugin.id = tplName[tplName.Length - 1];
                        newPlugin.path = tplPath;

                        String filename = Path.Combine(tplPath, "interface.xml");
                        String filenameVersion = Path.Combine(tplPath, "version.xml");

                        // Reads the header and then the interface data, chained on the same object
                        // just as with templates.
                        newPlugin = readPluginData(filename, readPluginHeader(filenameVersion, newPlugin));

                        plugins.Add(newPlugin);
                    }
                }
                // As with templates, an empty plugins folder gets only a warning, and plugins
                // stays an empty list.
                if (tplList.Length == 0)
                {
                    CLog.logError("Keine plugins gefunden in Pfad: " + _dataPath, CLog.Errortype.warning, "kwplunopat", CLog.Itemtype.none, 0);
                }
            }
            else CLog.logError("Pluginspfad wurde nicht gefunden (" + _dataPath + ")", CLog.Errortype.warning, "kwplupatnf", CLog.Itemtype.none,0);
        }

        public static Quadconverter.Datatypes.CTemplate readTemplateHeader(String _filename, Quadconverter.Datatypes.CTemplate _newTemplate)
        {
            // Matches id, name and version elements by name anywhere in the file, without checking
            // their nesting. An absent file leaves the template unchanged. An XML error is logged
            // as a warning, and whatever was assigned before it is kept.
            CLog.logInfo("START readTemplateHeader (" + _filename + ")");

            if (File.Exists(_filename))
            {
                try
                {
                    XmlReader reader = XmlReader.Create(_filename);
                    reader.MoveToContent();

                    // An empty root element such as <x/> has no children, so the read loop is
                    // skipped entirely.
                    if (!(reader.IsEmptyElement))
                    {
                        // Every node is visited, but only element start tags are acted on.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "id":
                                        // The template's id stays the folder name; this element's
                                        // text goes to the separate internalID.
                                        _newTemplate.internalID = reader.ReadElementContentAsString();
                                        break;
                                    case "name":
                                        _newTemplate.name = reader.ReadElementContentAsString();
                                        break;
                                    case "version":
                                        _newTemplate.version = reader.ReadElementContentAsString();
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLog.logError("Fehler beim Auslesen der Templates [" + _filename + "]: " + ex.ToString(), CLog.Errortype.warning, "kwtemread", CLog.Itemtype.none, 0);
                }
            }

            return _newTemplate;
        }


        public static Quadconverter.Datatypes.CTemplate readTemplateData(String _filename, Quadconverter.Datatypes.CTemplate _newTemplate)
        {
            // Parses interface.xml in one forward pass, reacting to element names only, so slots,
            // parameters, actions and cmds are collected wherever they appear. Because the pass
            // only moves forward, a cmd can reference only slots that appear before it in the
            // file.
            CLog.logInfo("START readTemplateData (" + _filename + ")");

            if (File.Exists(_filename))
            {
                try
                {
                    XmlReader reader = XmlReader.Create(_filename);
                    reader.MoveToContent();

                    if (!(reader.IsEmptyElement))
                    {
                        // The most recent action element. Each later cmd is attached to it until
                        // another action element starts.
                        CAction currentAction = null;

                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                CSlot newSlot;
                                CParameter newParameter;
                                CAction newAction;
                                CActionCmd newActionCmd;

                                switch (reader.Name)
                                {
                                    case "template":
                                        // has_timer has no null guard. A template element without
                                        // it throws, and the catch below ends parsing of this file
                                        // with what was read up to that point.
                                        _newTemplate.has_timer = (reader.GetAttribute("has_timer").ToLower() == "true");
                                        break;
                                    case "description":
                                        _newTemplate.caption = reader.GetAttribute("name");
                                        break;
                                    case "slot":
                                        newSlot = new Quadconverter.Datatypes.CSlot();
                                        newSlot.id = reader.GetAttribute("id");
                                        newSlot.text = reader.GetAttribute("text");
                                        newSlot.SetSlottype(reader.GetAttribute("type"));

                                        // TryParse writes false on failure, so required is
                                        // assigned only on success. An absent or non-boolean
                                        // required attribute keeps whatever value CSlot starts
                                        // with.
                                        bool required = true;
                                        if (bool.TryParse(reader.GetAttribute("required"), out required))
                                        {
                                            newSlot.required = required;
                                        }

                                        _newTemplate.slots.Add(newSlot);
                                        break;
                                    case "parameter":
                                        newParameter = new Quadconverter.Datatypes.CParameter();
                                        newParameter.id = reader.GetAttribute("id");
                                        newParameter.text = reader.GetAttribute("text");
                                        newParameter.SetParameterType(reader.GetAttribute("type"));

                                        // min and max are tried in the invariant culture first,
                                        // then in the current culture. "1.5" parses as 1.5
                                        // invariantly. "1,5" fails invariantly and, under a
                                        // culture with a comma decimal separator, becomes 1.5 on
                                        // the second try. If both tries fail, TryParse leaves 0.
                                        String mintxt = reader.GetAttribute("min");
                                        if (!String.IsNullOrEmpty(mintxt))
                                        {
                                            if (!Double.TryParse(mintxt, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out newParameter.minValue))
                                            {
                                                Double.TryParse(mintxt, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out newParameter.minValue);
                                            }
                                        }
                                        else
                                        {
                                            // An absent or empty min means no lower bound, so the
                                            // bottom of the Double range is used.
                                            newParameter.minValue = Double.MinValue;
                                        }

                                        String maxtxt = reader.GetAttribute("max");
                                        if (!String.IsNullOrEmpty(maxtxt))
                                        {
                                            if (!Double.TryParse(maxtxt, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out newParameter.maxValue))
                                            {
                                                Double.TryParse(maxtxt, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out newParameter.maxValue);
                                            }
                                        }
                                        else
                                        {
                                            // Likewise, an absent or empty max becomes
                                            // Double.MaxValue.
                                            newParameter.maxValue = Double.MaxValue;
                                        }

                                        _newTemplate.parameters.Add(newParameter);
                                        break;
                                    case "subtemplate":
                                        // Subtemplates are only counted here; their content is not
                                        // parsed.
                                        _newTemplate.subTemplates++;
                                        break;

                                    case "action":
                                        newAction = new CAction();
                                        newAction.text = reader.GetAttribute("text");

                                        // Set before the action is added so that the following cmd
                                        // elements land in it.
                                        currentAction = newAction;

                                        _newTemplate.actions.Add(newAction);
                                        break;

                                    case "cmd":
                                        newActionCmd = new CActionCmd();
                                        newActionCmd.SetCommand(reader.GetAttribute("op"));
                                        newActionCmd.slot_id = reader.GetAttribute("slot_id");
                                        String srcSlotId = reader.GetAttribute("src");

                                        // The loop does not break, so if two slots share an id,
                                        // the last one wins for both slot and source. Only slots
                                        // read so far, including internal ones, are candidates.
                                        foreach (CSlot cSlot in _newTemplate.slots)
                                        {
                                            if (newActionCmd.slot_id.Equals(cSlot.id))
                                            {
                                                newActionCmd.slot = cSlot;
                                            }

                                            // An absent or empty src leaves source unset.
                                            if (srcSlotId != null && srcSlotId != "" && srcSlotId.Equals(cSlot.id))
                                            {
                                                newActionCmd.source = cSlot;
                                            }
                                        }

                                        // A missing target slot is logged as fatal, but the
                                        // command is still added to the current action with a null
                                        // slot.
                                        if (newActionCmd.slot == null)
                                        {
                                            CLog.logError("Fehler in Template '" + _newTemplate.caption + "': konnte den Slot '" + newActionCmd.slot_id + "' nicht finden",CLog.Errortype.fatal,"kftemact",CLog.Itemtype.slot, newActionCmd.slot_id);
                                        }

                                        String sValue = reader.GetAttribute("value");
                                        if (!String.IsNullOrEmpty(sValue))
                                        {
                                            // A value starting with $ names a parameter: "$speed"
                                            // sets valueByParam to "speed". The numeric parse
                                            // below then fails on the $ and TryParse stores 0 in
                                            // value. A plain "2.5" leaves valueByParam untouched
                                            // and parses with CConfig.GlobalNFI.
                                            if (sValue[0] == '$')
                                            {
                                                newActionCmd.valueByParam = sValue.Substring(1);
                                            }

                                            Double.TryParse(sValue, NumberStyles.Float, CConfig.GlobalNFI, out newActionCmd.value);
                                        }
                                        else
                                        {
                                            newActionCmd.value = 0;
                                        }

                                        // A cmd that comes before any action element is built and
                                        // checked but kept nowhere.
                                        if (currentAction != null)
                                        {
                                            currentAction.actions.Add(newActionCmd);
                                        }
                                        break;
                                    case "internal":
                                        // An internal element becomes a generated slot that is
                                        // never required and keeps a reference back to its
                                        // template. It joins the same slot list, so later cmd
                                        // elements can target it.
                                        CSlot slot = new CSlot();
                                        slot.id = reader.GetAttribute("id");
                                        slot.connector = reader.GetAttribute("connect");
                                        slot.dType = reader.GetAttribute("dtype");
                                        slot.generated = true;
                                        slot.template = _newTemplate;
                                        slot.required = false;
                                        _newTemplate.slots.Add(slot);
                                        break;
                                    case "hslogic":
                                        // Only the id "cp" is handled; any other hslogic id is
                                        // skipped.
                                        String typeHS = reader.GetAttribute("id");
                                        switch (typeHS)
                                        {
                                            case "cp":
                                                HSLogicCPInterfaceData cpData = new HSLogicCPInterfaceData();
                                                // ReadSubtree hands the cp data reader only this
                                                // element and its children. Disposing it leaves the
                                                // outer reader on the element's end tag, so the main
                                                // loop resumes after the block and never sees the
                                                // children as top-level cases.
                                                using (XmlReader x = reader.ReadSubtree())
                                                {
                                                    cpData.ReadXml(x);
                                                    _newTemplate.hslogic = cpData;
                                                }
                                                break;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLog.logError("Fehler beim Auslesen der Templates [" + _filename + "]: " + ex.ToString(), CLog.Errortype.warning, "kwtempread", CLog.Itemtype.none, 0);
                }
            }

            return _newTemplate;
        }

        public static Quadconverter.Datatypes.CPlugin readPluginHeader(String _filename, Quadconverter.Datatypes.CPlugin _newPlugin)
        {
            // Mirrors readTemplateHeader for plugins, except that the id element replaces the
            // plugin id itself rather than a separate internal id.
            CLog.logInfo("START readPluginHeader (" + _filename + ")");

            if (File.Exists(_filename))
            {
                try
                {
                    XmlReader reader = XmlReader.Create(_filename);
                    reader.MoveToContent();

                    if (!(reader.IsEmptyElement))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "id":
                                        _newPlugin.id = reader.ReadElementContentAsString();
                                        break;
                                    case "name":
                                        _newPlugin.name = reader.ReadElementContentAsString();
                                        break;
                                    case "version":
                                        _newPlugin.version = reader.ReadElementContentAsString();
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLog.logError("Fehler beim Auslesen der Plugins [" + _filename + "]: " + ex.ToString(), CLog.Errortype.warning, "kwtemread", CLog.Itemtype.none, 0);
                }
            }

            return _newPlugin;
        }


        public static Quadconverter.Datatypes.CPlugin readPluginData(String _filename, Quadconverter.Datatypes.CPlugin _newPlugin)
        {
            // Only the class and master elements are read; every other element is ignored.
            CLog.logInfo("START readPluginData (" + _filename + ")");

            if (File.Exists(_filename))
            {
                try
                {
                    XmlReader reader = XmlReader.Create(_filename);
                    reader.MoveToContent();

                    if (!(reader.IsEmptyElement))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "class":
                                        _newPlugin.namespc = reader.GetAttribute("nsclient");
                                        // Only the exact text "1" marks the plugin remanent.
                                        // "true", "0" or an absent attribute give false.
                                        _newPlugin.remanent = (reader.GetAttribute("remanent")=="1");
                                        // An absent or non-numeric max_instance_count stores 0 in
                                        // instanceCount.
                                        int.TryParse(reader.GetAttribute("max_instance_count"), out _newPlugin.instanceCount);
                                        break;
                                    case "master":
                                        _newPlugin.masterID = reader.GetAttribute("id");
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLog.logError("Fehler beim Einlesen der Plugins [" + _filename + "]: " + ex.ToString(), CLog.Errortype.warning, "kwpluread", CLog.Itemtype.none, 0);
                }
            }

            return _newPlugin;
        }

        public static void readProject(String _filename)
        {
            // Parent elements are tracked through currentRoom, currentFunction and
            // currentMyTouchButtons, so each child element attaches to the nearest preceding
            // parent of its kind. Any exception during parsing, validation or writing jumps to the
            // outer catch, which logs it as fatal and shows the error, so every step after the
            // failure is skipped.
            CLog.logInfo("START readProject (" + _filename + ")");

            devices = new List<Quadconverter.Datatypes.CDevice>();
            floors = new List<Quadconverter.Datatypes.CFloor>();
            rooms = new List<Quadconverter.Datatypes.CRoom>();
            users = new List<Quadconverter.Datatypes.CUser>();
            menues = new List<Quadconverter.Datatypes.CMenu>();
            functiones = new List<Quadconverter.Datatypes.CFunction>();
            pluginInstances = new List<Quadconverter.Datatypes.CPluginInstance>();
            myTouchButtons = new List<Quadconverter.Datatypes.CMyTouchButtons>();
            browsers = new List<Quadconverter.Datatypes.CBrowser>();


            // When the file is missing, the lists stay empty and nothing else runs, not even
            // validation.
            if (File.Exists(_filename))
            {
                CRoom currentRoom = null;
                CFunction currentFunction = null;
                CMyTouchButtons currentMyTouchButtons = null;

                try
                {
                    XmlReader reader = XmlReader.Create(_filename);
                    reader.MoveToContent();

                    if (!(reader.IsEmptyElement))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "user":
                                        CUser newUser = new CUser();

                                        // Numeric attributes here use TryParse throughout, so an
                                        // absent or malformed value becomes 0 instead of throwing.
                                        long.TryParse(reader.GetAttribute("id"), out newUser.id);
                                        newUser.caption = reader.GetAttribute("caption");
                                        newUser.name = reader.GetAttribute("name");
                                        newUser.pw = reader.GetAttribute("pw");
                                        // These four flags have no null guard. A user element
                                        // missing any of them throws and aborts the whole project
                                        // read through the outer catch.
                                        newUser.rno = (reader.GetAttribute("rno").ToLower() == "true");
                                        newUser.rsu = (reader.GetAttribute("rsu").ToLower() == "true");
                                        newUser.rsy = (reader.GetAttribute("rsy").ToLower() == "true");
                                        newUser.su = (reader.GetAttribute("su").ToLower() == "true");

                                        ulong.TryParse(reader.GetAttribute("usergrp"), out newUser.usergrp);
                                        users.Add(newUser);

                                        CLog.logInfo("READ user: " + newUser.ToString());

                                        break;
                                    case "device":
                                        CDevice newDevice = new CDevice();

                                        newDevice.caption = reader.GetAttribute("caption");
                                        // usetimer must be present in the same way, or the device
                                        // element aborts the project read.
                                        newDevice.has_timer = (reader.GetAttribute("usetimer").ToLower() == "true");
                                        long.TryParse(reader.GetAttribute("co_enable_timer"), out newDevice.ko_activate);
                                        long.TryParse(reader.GetAttribute("timerid"), out newDevice.timer_id);

                                        String id = reader.GetAttribute("id");
                                        long.TryParse(id, out newDevice.id);

                                        ulong.TryParse(reader.GetAttribute("subtpl"), out newDevice.subtplID);
                                        // The tpl attribute is matched against the template ids,
                                        // which are the folder names from readTemplatesPath.
                                        newDevice.tpl = CTemplate.getTemplateByID(reader.GetAttribute("tpl"), templates);
                                        // A device with an unknown template is logged as fatal and
                                        // dropped, because the break skips adding it to devices.
                                        if (newDevice.tpl == null)
                                        {
                                            CLog.logError("Template '" + reader.GetAttribute("tpl") + "' wurde nicht gefunden für das Gerät: " + newDevice, CLog.Errortype.fatal, "kftempdevnf", CLog.Itemtype.device, newDevice.id);
                                            CLog.logInfo("READ device: " + newDevice.ToString());
                                            break;
                                        }

                                        // Contains keeps templatesUsed free of duplicates when
                                        // several devices share a template.
                                        if (!templatesUsed.Contains(newDevice.tpl))
                                        {
                                            templatesUsed.Add(newDevice.tpl);
                                        }

                                        // For each template slot, the device carries an attribute
                                        // named tpl_ plus the slot id; for slot "sw" that is
                                        // tpl_sw. The value "-" leaves the slot unmapped. An
                                        // absent attribute is null, which is not "-", so it maps
                                        // the slot to 0.
                                        foreach (CSlot slot in newDevice.tpl.slots)
                                        {
                                            Int64 slotid = 0;

                                            String slotstring = reader.GetAttribute("tpl_" + slot.id);
                                            if (slotstring != "-")
                                            {
                                                long.TryParse(slotstring, out slotid);
                                                newDevice.tplToslotIDs[slot] = slotid;
                                            }

                                        }

                                        // Parameter values are kept as raw text and are null when
                                        // the par_ attribute is absent.
                                        foreach (CParameter parameter in newDevice.tpl.parameters)
                                        {
                                            String textstring = reader.GetAttribute("par_" + parameter.id);
                                            newDevice.tpl2Params[parameter] = textstring;
                                        }

                                        if (newDevice.tpl.hslogic != null)
                                        {
                                            switch (newDevice.tpl.hslogic.id)
                                            {
                                                case "cp":
                                                    HSLogicCPDeviceData cpDevice = new HSLogicCPDeviceData(newDevice.tpl);
                                                    // The returned value replaces logicID_cp, so the
                                                    // next device with cp logic continues from it
                                                    // instead of reusing IDs.
                                                    logicID_cp = cpDevice.GenerateSlotIDs(logicID_cp);
                                                    newDevice.hs_logic = cpDevice;
                                                    break;
                                            }
                                        }
                                        devices.Add(newDevice);

                                        CLog.logInfo("READ device: " + newDevice.ToString());

                                        break;
                                    case "roomdevice":
                                        // roomdevice entries outside a room element are ignored,
                                        // because currentRoom is cleared at each room end tag.
                                        if (currentRoom == null) break;

                                        long roomdeviceid = 0;        // Achtung: Hier muss Long sein, da in der XML der Eintrag Zahl & Rauten beinhaltet. UInt32 würde dann einen Error beim Lesen von Projekten gaben
                                        ulong roomdeviceusergrps = 0;
                                        long coVisible = 0;

                                        long.TryParse(reader.GetAttribute("deviceid"), out roomdeviceid);
                                        ulong.TryParse(reader.GetAttribute("usergrps"), out roomdeviceusergrps);
                                        // The dictionaries are keyed by device id, so a second
                                        // roomdevice with the same deviceid in the same room
                                        // overwrites the first.
                                        currentRoom.deviceIDsToUsergroup[roomdeviceid] = roomdeviceusergrps;
                                        currentRoom.deviceIDsToCaption[roomdeviceid] = reader.GetAttribute("caption");
                                        long.TryParse(reader.GetAttribute("coVisible"), out coVisible);
                                        currentRoom.deviceIDsToVisibility[roomdeviceid] = coVisible;

                                        String qcVis = reader.GetAttribute("qc");
                                        // An absent qc or gipc means visible. gac falls back to
                                        // the gipc result, so a device hidden on gipc and lacking
                                        // a gac attribute is hidden on gac too.
                                        currentRoom.deviceIDsToQCVisibility[roomdeviceid] = ((qcVis != null) ? (qcVis.ToLower() == "true") : true);

                                        String gipcVis = reader.GetAttribute("gipc");
                                        currentRoom.deviceIDsToIphoneVisibility[roomdeviceid] = ((gipcVis != null) ? (gipcVis.ToLower() == "true") : true);

                                        String gacVis = reader.GetAttribute("gac");
                                        currentRoom.deviceIDsToAndroidVisibility[roomdeviceid] = ((gacVis != null) ? (gacVis.ToLower() == "true") : currentRoom.deviceIDsToIphoneVisibility[roomdeviceid]);

                                        CLog.logInfo("READ roomdevice: [" + roomdeviceid + "]");
                                        break;

                                    case "floor":
                                        CFloor newFloor = new CFloor();

                                        newFloor.text = reader.GetAttribute("caption");
                                        long.TryParse(reader.GetAttribute("id"), out newFloor.id);
                                        ulong.TryParse(reader.GetAttribute("usergrps"), out newFloor.usergroup);
                                        long.TryParse(reader.GetAttribute("floorid"), out newFloor.pidNo);
                                        // visible gates the client flags. When it is false, absent
                                        // or not a boolean, all three are forced false. When it is
                                        // true, each absent client flag still comes out false,
                                        // because TryParse writes false on failure.
                                        bool.TryParse(reader.GetAttribute("visible"), out newFloor.isVisible);
                                        if (newFloor.isVisible)
                                        {
                                            bool.TryParse(reader.GetAttribute("qc"), out newFloor.isVisibleInQC);
                                            bool.TryParse(reader.GetAttribute("gipc"), out newFloor.isVisibleInIPhone);
                                            bool.TryParse(reader.GetAttribute("gac"), out newFloor.isVisibleInAndroid);
                                        }
                                        else
                                        {
                                            newFloor.isVisibleInQC = false;
                                            newFloor.isVisibleInIPhone = false;
                                            newFloor.isVisibleInAndroid = false;
                                        }
                                        floors.Add(newFloor);

                                        CLog.logInfo("READ floor: " + newFloor.ToString());
                                        break;
                                    case "room":
                                        CRoom newRoom = new Quadconverter.Datatypes.CRoom();

                                        currentRoom = newRoom;

                                        newRoom.text = reader.GetAttribute("caption");
                                        newRoom.ftext = reader.GetAttribute("ftext");
                                        long.TryParse(reader.GetAttribute("id"), out newRoom.id);
                                        ulong.TryParse(reader.GetAttribute("usergrps"), out newRoom.usergroup);
                                        long.TryParse(reader.GetAttribute("floorid"), out newRoom.floorID);
                                        // Unlike floors, an absent or unparsable visible on a room
                                        // means visible. The three client flags below still come
                                        // out false when absent.
                                        if (!bool.TryParse(reader.GetAttribute("visible"), out newRoom.isVisible))
                                        { 
                                            newRoom.isVisible = true;
                                        }
                                        bool.TryParse(reader.GetAttribute("qc"), out newRoom.isVisibleInQC);
                                        bool.TryParse(reader.GetAttribute("gipc"), out newRoom.isVisibleInIPhone);
                                        bool.TryParse(reader.GetAttribute("gac"), out newRoom.isVisibleInAndroid);
                                        newRoom.bgimg = reader.GetAttribute("bg");
                                        
                                        rooms.Add(newRoom);

                                        CLog.logInfo("READ room: " + newRoom.ToString());
                                        break;

                                    case "menu":
                                        CMenu newMenu = new Quadconverter.Datatypes.CMenu();
                                        newMenu.caption = reader.GetAttribute("caption");
                                        newMenu.id = reader.GetAttribute("id");
                                        newMenu.img = reader.GetAttribute("img");
                                        newMenu.line1 = reader.GetAttribute("line1");
                                        newMenu.line2 = reader.GetAttribute("line2");
                                        Int32.TryParse(reader.GetAttribute("list"), out newMenu.list);
                                        ulong.TryParse(reader.GetAttribute("usergrps"), out newMenu.usergrps);

                                        long.TryParse(reader.GetAttribute("function"), out newMenu.functionID);
                                        long.TryParse(reader.GetAttribute("room"), out newMenu.roomID);
                                        long.TryParse(reader.GetAttribute("floor"), out newMenu.floorID);

                                        String hcQC = reader.GetAttribute("hierarchic");
                                        // An absent hierarchic attribute counts as true.
                                        newMenu.hierarchic = ((hcQC != null) ? (hcQC.ToLower() == "true") : true);

                                        long.TryParse(reader.GetAttribute("plugin1"), out newMenu.plugin1ID);
                                        long.TryParse(reader.GetAttribute("pos1"), out newMenu.plugin1Pos);
                                        long.TryParse(reader.GetAttribute("plugin2"), out newMenu.plugin2ID);
                                        long.TryParse(reader.GetAttribute("pos2"), out newMenu.plugin2Pos);
                                        long.TryParse(reader.GetAttribute("plugin3"), out newMenu.plugin3ID);
                                        long.TryParse(reader.GetAttribute("pos3"), out newMenu.plugin3Pos);
                                        long.TryParse(reader.GetAttribute("op"), out newMenu.op);
                                        long.TryParse(reader.GetAttribute("co"), out newMenu.ko);

                                        String qc = reader.GetAttribute("qc");
                                        // Same defaulting as for room devices: absent qc and gipc
                                        // mean visible, and an absent gac copies the gipc result.
                                        newMenu.visibleInQC = ((qc != null) ? (qc.ToLower() == "true") : true);

                                        String gipc = reader.GetAttribute("gipc");
                                        newMenu.visibleInIPhone = ((gipc != null) ? (gipc.ToLower() == "true") : true);
                                        String gac = reader.GetAttribute("gac");
                                        newMenu.visibleInAndroid = ((gac != null) ? (gac.ToLower() == "true") : newMenu.visibleInIPhone); 

                                        newMenu.val = reader.GetAttribute("val");
                                        // This empty catch handles sb. Without a null guard, an
                                        // absent sb throws, and because sb is read last in the
                                        // block, the url fields are already set when the exception
                                        // is swallowed.
                                        try
                                        {
                                            Int32.TryParse(reader.GetAttribute("urlmode"), out newMenu.urlmode);
                                            newMenu.url0 = reader.GetAttribute("url0");
                                            newMenu.url1 = reader.GetAttribute("url1");
                                            newMenu.url2 = reader.GetAttribute("url2");
                                            newMenu.url3 = reader.GetAttribute("url3");
                                            newMenu.url4 = reader.GetAttribute("url4");
                                            newMenu.url5 = reader.GetAttribute("url5");
                                            newMenu.sb = (reader.GetAttribute("sb").ToLower() == "true");
                                        }
                                        catch{ }

                                        newMenu.appURL_iPhone = reader.GetAttribute("app_url_iphone");
                                        newMenu.downloadURL_iPhone = reader.GetAttribute("app_download_iphone"); 
                                        newMenu.appURL_iPad = reader.GetAttribute("app_url_ipad");
                                        newMenu.downloadURL_iPad = reader.GetAttribute("app_download_ipad");
                                        newMenu.appURL_Android = reader.GetAttribute("app_url_android");
                                        newMenu.downloadURL_Android = reader.GetAttribute("app_download_android");

                                        try
                                        {
                                            // These calls use TryParse, which does not throw on
                                            // absent attributes, so every missing value here
                                            // simply becomes 0.
                                            Int32.TryParse(reader.GetAttribute("state"), out newMenu.state_type);
                                            long.TryParse(reader.GetAttribute("co_state"), out newMenu.ko_state);
                                            Int32.TryParse(reader.GetAttribute("color_on"), out newMenu.color_on);
                                            Int32.TryParse(reader.GetAttribute("color_off"), out newMenu.color_off);
                                            Int32.TryParse(reader.GetAttribute("value_led_red"), out newMenu.value_red);
                                            Int32.TryParse(reader.GetAttribute("value_led_green"), out newMenu.value_green);
                                            Int32.TryParse(reader.GetAttribute("value_led_blue"), out newMenu.value_blue);
                                            Int32.TryParse(reader.GetAttribute("value_led_yellow"), out newMenu.value_yellow);
                                            Int32.TryParse(reader.GetAttribute("value_led_white"), out newMenu.value_white);
                                            Int32.TryParse(reader.GetAttribute("value_led_orange"), out newMenu.value_orange);
                                            Int32.TryParse(reader.GetAttribute("counter_type"), out newMenu.counter_type);
                                        }
                                        catch { }

                                        menues.Add(newMenu);
                                        break;

                                    case "function":
                                        CFunction newFunction = new Quadconverter.Datatypes.CFunction();

                                        newFunction.caption = reader.GetAttribute("caption");
                                        newFunction.id = reader.GetAttribute("id");
                                        newFunction.path = reader.GetAttribute("path");
                                        // useroomtext has no null guard, so a function element
                                        // without it aborts the project read.
                                        newFunction.useroomtext = (reader.GetAttribute("useroomtext").ToLower() == "true");
                                        newFunction.bgimg = reader.GetAttribute("bg");

                                        functiones.Add(newFunction);

                                        // Later functiondevice elements attach to this function
                                        // until another function element appears. No end tag
                                        // clears it.
                                        currentFunction = newFunction;
                                        break;

                                    case "functiondevice":
                                        CFunctionDevice newFunctionDevice = new Quadconverter.Datatypes.CFunctionDevice();
                                        newFunctionDevice.caption = reader.GetAttribute("caption");

                                        long.TryParse(reader.GetAttribute("id"), out newFunctionDevice.id);
                                        long.TryParse(reader.GetAttribute("deviceid"), out newFunctionDevice.deviceid);
                                        ulong.TryParse(reader.GetAttribute("usergrps"), out newFunctionDevice.usergrps);

                                        String fdqcVisible = reader.GetAttribute("qc");
                                        newFunctionDevice.visibleInQC = ((fdqcVisible != null) ? (fdqcVisible.ToLower() == "true") : true);

                                        String fdgipcVisible = reader.GetAttribute("gipc");
                                        newFunctionDevice.visibleInIPhone = ((fdgipcVisible != null) ? (fdgipcVisible.ToLower() == "true") : true);
                                        String fdgacVisible = reader.GetAttribute("gac");
                                        newFunctionDevice.visibleInAndroid = ((fdgacVisible != null) ? (fdgacVisible.ToLower() == "true") : newFunctionDevice.visibleInIPhone); 

                                        // A functiondevice that comes before any function is
                                        // parsed and then discarded.
                                        if (currentFunction == null) break;

                                        currentFunction.functiondevices.Add(newFunctionDevice);
                                        break;
                                    case "plugin":
                                        CPluginInstance newPlugInInstance = new Quadconverter.Datatypes.CPluginInstance();
                                        newPlugInInstance.caption = reader.GetAttribute("caption");
                                        newPlugInInstance.parent = reader.GetAttribute("parent");
                                        long.TryParse(reader.GetAttribute("id"), out newPlugInInstance.id);
                                        long.TryParse(reader.GetAttribute("quad_2_pos"), out newPlugInInstance.quad_2_pos);
                                        long.TryParse(reader.GetAttribute("quad_3_pos"), out newPlugInInstance.quad_3_pos);
                                        ulong.TryParse(reader.GetAttribute("usergrps"), out newPlugInInstance.usergrps);

                                        String pqcVisible = reader.GetAttribute("qc");
                                        newPlugInInstance.visibleInQC = ((pqcVisible != null) ? (pqcVisible.ToLower() == "true") : true);

                                        String pgipcVisible = reader.GetAttribute("gipc");
                                        newPlugInInstance.visibleInIPhone = ((pgipcVisible != null) ? (pgipcVisible.ToLower() == "true") : true);

                                        String pgacVisible = reader.GetAttribute("gac");
                                        newPlugInInstance.visibleInAndroid = ((pgacVisible != null) ? (pgacVisible.ToLower() == "true") : newPlugInInstance.visibleInIPhone);

                                        long.TryParse(reader.GetAttribute("coCallPlugIn"), out newPlugInInstance.coCallPlugIn);

                                        // The parent attribute is matched against the plugin ids
                                        // set by readPluginsPath. An instance with an unknown
                                        // parent is logged as fatal and not added.
                                        CPlugin plug = CPlugin.getpluginByID(newPlugInInstance.parent,plugins);
                                        if (plug != null)
                                        {
                                            newPlugInInstance.parentPlugin = plug;
                                            pluginInstances.Add(newPlugInInstance);
                                        }
                                        else CLog.logError("Plugin '" + newPlugInInstance.parent + "' wurde nicht gefunden.",CLog.Errortype.fatal,"kfplupanf",CLog.Itemtype.pluginInstance,newPlugInInstance.id);

                                        break;
                                    case "qcheader":
                                        // Both values land directly in the static header fields;
                                        // absent attributes set them to 0.
                                        long.TryParse(reader.GetAttribute("co1"), out qcheader_co1);
                                        long.TryParse(reader.GetAttribute("co2"), out qcheader_co2);
                                        break;

                                    case "bgimages":
                                        roomlistBGimg = reader.GetAttribute("roomlist");
                                        menuBGimg = reader.GetAttribute("menu");
                                        break;

                                    case "qcbrowser":
                                        // Overwrites the default of 30, and becomes 0 when timeout
                                        // is absent or not numeric.
                                        long.TryParse(reader.GetAttribute("timeout"), out browserTimeout);
                                        break;

                                    case "qgipc":
                                        useIphoneClient = (reader.GetAttribute("use").ToLower() == "true");
                                        break;

                                    case "qcdesigns":
                                        // Each design_N attribute sets its flag, and
                                        // PrepareDesigns then appends the names of the selected
                                        // designs to designs.
                                        bool.TryParse(reader.GetAttribute(CReader.nameDesign0), out useDesign0);
                                        bool.TryParse(reader.GetAttribute(CReader.nameDesign1), out useDesign1);
                                        bool.TryParse(reader.GetAttribute(CReader.nameDesign2), out useDesign2);
                                        bool.TryParse(reader.GetAttribute(CReader.nameDesign3), out useDesign3);
                                        bool.TryParse(reader.GetAttribute(CReader.nameDesign4), out useDesign4);
                                        bool.TryParse(reader.GetAttribute(CReader.nameDesign5), out useDesign5);
                                        bool.TryParse(reader.GetAttribute(CReader.nameDesign6), out useDesign6);
                                        
                                        PrepareDesigns();
                                        break;

                                    case "mytouchbtns":
                                        CMyTouchButtons newMyTouchButtons = new CMyTouchButtons();
                                        newMyTouchButtons.bg = reader.GetAttribute("bg");
                                        ulong.TryParse(reader.GetAttribute("usergrps"), out newMyTouchButtons.usergrps);
                                        Int32.TryParse(reader.GetAttribute("mode"), out newMyTouchButtons.mode);
                                        long.TryParse(reader.GetAttribute("id"), out newMyTouchButtons.id);

                                        // The buttons that follow join this group until another
                                        // mytouchbtns element starts.
                                        currentMyTouchButtons = newMyTouchButtons;

                                        myTouchButtons.Add(newMyTouchButtons);
                                        break;
                                    case "mytouchbtn":
                                        CMyTouchButton newMyTouchButton = new CMyTouchButton();
                                        newMyTouchButton.caption = reader.GetAttribute("caption");
                                        newMyTouchButton.id = reader.GetAttribute("id");
                                        newMyTouchButton.img = reader.GetAttribute("img");
                                        Int32.TryParse(reader.GetAttribute("list"), out newMyTouchButton.list);
                                        ulong.TryParse(reader.GetAttribute("usergrps"), out newMyTouchButton.usergrps);

                                        long.TryParse(reader.GetAttribute("function"), out newMyTouchButton.functionID);
                                        long.TryParse(reader.GetAttribute("room"), out newMyTouchButton.roomID);
                                        long.TryParse(reader.GetAttribute("floor"), out newMyTouchButton.floorID);

                                        long.TryParse(reader.GetAttribute("plugin1"), out newMyTouchButton.plugin1ID);
                                        long.TryParse(reader.GetAttribute("pos1"), out newMyTouchButton.plugin1Pos);
                                        long.TryParse(reader.GetAttribute("plugin2"), out newMyTouchButton.plugin2ID);
                                        long.TryParse(reader.GetAttribute("pos2"), out newMyTouchButton.plugin2Pos);
                                        long.TryParse(reader.GetAttribute("plugin3"), out newMyTouchButton.plugin3ID);
                                        long.TryParse(reader.GetAttribute("pos3"), out newMyTouchButton.plugin3Pos);
                                        long.TryParse(reader.GetAttribute("op"), out newMyTouchButton.op);
                                        long.TryParse(reader.GetAttribute("co"), out newMyTouchButton.ko);
                                        newMyTouchButton.val = reader.GetAttribute("val");

                                        // close is read outside the try block, so an absent close
                                        // attribute aborts the whole project read rather than just
                                        // this button.
                                        newMyTouchButton.close = (reader.GetAttribute("close").ToLower() == "true");

                                        try
                                        {
                                            Int32.TryParse(reader.GetAttribute("urlmode"), out newMyTouchButton.urlmode);
                                            newMyTouchButton.url0 = reader.GetAttribute("url0");
                                            newMyTouchButton.url1 = reader.GetAttribute("url1");
                                            newMyTouchButton.url2 = reader.GetAttribute("url2");
                                            newMyTouchButton.url3 = reader.GetAttribute("url3");
                                            newMyTouchButton.url4 = reader.GetAttribute("url4");
                                            newMyTouchButton.url5 = reader.GetAttribute("url5");
                                            newMyTouchButton.sb = (reader.GetAttribute("sb").ToLower() == "true");
                                        }
                                        catch { }

                                        // A button that comes before any group is parsed and
                                        // discarded.
                                        if (currentMyTouchButtons == null) break;

                                        currentMyTouchButtons.buttons.Add(newMyTouchButton);
                                        break;
                                    case "browser":
                                        CBrowser newBrowser = new CBrowser();
                                        ulong.TryParse(reader.GetAttribute("usergrps"), out newBrowser.usergrps);
                                        Int32.TryParse(reader.GetAttribute("urlmode"), out newBrowser.urlmode);
                                        long.TryParse(reader.GetAttribute("id"), out newBrowser.id);
                                        newBrowser.caption = reader.GetAttribute("caption");
                                        newBrowser.url0 = reader.GetAttribute("url0");
                                        newBrowser.url1 = reader.GetAttribute("url1");
                                        newBrowser.url2 = reader.GetAttribute("url2");
                                        newBrowser.url3 = reader.GetAttribute("url3");
                                        newBrowser.url4 = reader.GetAttribute("url4");
                                        newBrowser.url5 = reader.GetAttribute("url5");
                                        // sb is not caught here, so a browser element without it
                                        // ends the project read through the outer handler.
                                        newBrowser.sb = (reader.GetAttribute("sb").ToLower() == "true");
                                        browsers.Add(newBrowser);
                                        break;
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                // Only room has an end-tag handler. Clearing currentRoom stops
                                // later roomdevice elements from landing in the previous room.
                                switch (reader.Name)
                                {
                                    case "room":
                                        currentRoom = null;
                                        break;
                                }
                            }
                        }
                    }
                    // Reached only when parsing finished without an exception; the reader is
                    // closed before validation and the writing steps.
                    if (reader != null) reader.Close();

                    CLog.logInfo("START validation");

                    // The validation result is only logged; conversion and, in submit mode,
                    // writing run either way.
                    if (CValidator.validate(devices, floors, rooms, templates, users))
                    {
                        CLog.logInfo("validation OK");
                    }
                    else
                    {
                        CLog.logInfo("validation FAILED");
                    }

                    // getKOs reads CValidator.rootFloors, so it depends on validate having run
                    // first.
                    CConvert.getKOs(CValidator.rootFloors);

                    // These translations run before the submit-mode writers, which read CConvert's
                    // ScenesToUsergroups and SequencesToUsergroups.
                    CConvert.translateInternalToExternalArchives();
                    CConvert.translateInternalToExternalMsgs();
                    CConvert.translateInternalToExternalCamArchs();
                    CConvert.translateInternalToExternalScenes();
                    CConvert.translateInternalToExternalSequences();

                    //only for /submit
                    if (CConfig.Mode.ToLower().Equals("submit"))
                    {
                        #region client

                        //write client content
                        newRoomList = new List<CRoom>();
                        // Rebuilds rooms in floor hierarchy order. Only floors not marked isChild
                        // start a recursion, and sortRooms descends into child floors by itself.
                        foreach (CFloor floor in floors)
                        {
                            if (floor.isChild) continue;
                            sortRooms(floor);
                        }
                        // From here on, rooms holds only rooms reachable through some floor's
                        // childRooms, ordered as sortRooms visited them.
                        rooms = newRoomList;

                        #region init
                        //clear old hsupload data
                        CClient.ClearHSUpload();

                        //clean filelist
                        CSystem.filelist = new List<string>();       
                        #endregion

                        // readPluginsKO runs before the arch, msg and camarch writers, which read
                        // maps held on CPlugins.
                        CPlugins.readPluginsKO();

                        // Each kind of data is written twice from the same usergroup map, once by
                        // a trans writer and once by a user writer.
                        CSystem.write_user_ko(CConvert.KOsToUsergroups);
                        CSystem.write_trans_ko(CConvert.KOsToUsergroups);

                        CSystem.write_trans_arch(CPlugins.archievesToUsergrps);
                        CSystem.write_user_arch(CPlugins.archievesToUsergrps);

                        CSystem.write_trans_msg(CPlugins.msgsToUsergrps);
                        CSystem.write_user_msg(CPlugins.msgsToUsergrps);

                        CSystem.write_trans_camarch(CPlugins.camArchsToUsergrps);
                        CSystem.write_user_camarch(CPlugins.camArchsToUsergrps);

                        CSystem.write_trans_scene(CConvert.ScenesToUsergroups);
                        CSystem.write_user_scenes(CConvert.ScenesToUsergroups);

                        CSystem.write_trans_sequence(CConvert.SequencesToUsergroups);
                        CSystem.write_user_sequences(CConvert.SequencesToUsergroups);                        

                        // The user master data and the variable index are both written from the
                        // parsed users list.
                        CSystem.write_user_stamm(users);
                        CSystem.write_index_var(users);

                        CSystem.write_user_uhr();

                        // Icons and templates are merged only for templatesUsed, so templates that
                        // no device refers to are left out.
                        CClient.mergeClientIcons(templatesUsed);
                        CClient.mergeClientTemplates(templatesUsed);

                        // The project XML is written from the validated floor tree, not from the
                        // flat floors list.
                        CClient.write_project_xml(CValidator.rootFloors);

                        CClient.write_client_language_xml(templatesUsed);
                        CClient.write_client_design_xml();
                        CClient.write_client_design0_xml();

                        CClient.CopyXamlComponents();

                        CPlugins.copyPluginsContent();

                        CClient.write_quad_plugin_xml();

                        CPublic.scanFolder();

                        CTemp.write_timer_txt();

                        CTemp.write_logic_xml();
                        
                        // file copy

                        String project2html = "project2html.exe";
                        // The existence check uses a path relative to the current working
                        // directory, while the process below starts from the executable's folder.
                        // If the file is not found here, the html5 step is skipped without a log
                        // entry.
                        if (File.Exists(project2html))
                        {
                            try
                            {
                                // get source string
                                String clientSrcPath = Path.Combine(CConfig.ClientPath, nameDesign0);
                                
                                // buildup target string
                                String clientFilePath =
                                Path.Combine(
                                        Path.Combine(CConfig.OutputPath + CClient.hsupload, "client"),  nameDesign0);

                                Process projectXML = new Process();

                                // The tool is started from the folder containing the running
                                // executable.
                                projectXML.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), project2html);
                                // The arguments are the source and target client folders joined by
                                // a semicolon, followed by the target again, each part quoted:
                                // "<ClientPath>\design_0;<Output>\client\design_0"
                                // "<Output>\client\design_0".
                                projectXML.StartInfo.Arguments = "\"" + clientSrcPath + ";" + clientFilePath + "\" \"" + clientFilePath + "\"";
                                // The tool runs with the system temp folder as its working
                                // directory.
                                projectXML.StartInfo.WorkingDirectory = Path.GetTempPath();
                                projectXML.Start();

                                // The priority is raised only after Start, since PriorityClass
                                // needs a running process.
                                projectXML.PriorityClass = ProcessPriorityClass.AboveNormal;
                                // Blocks until project2html exits, so the ExitCode read below is
                                // available.
                                projectXML.WaitForExit();

                                // The zip is added to the file list whether or not the tool
                                // succeeded.
                                CSystem.filelist.Add("\\hsupload\\quad\\client\\" + nameDesign0 + "\\" + "device_independet.zip");

                                // A nonzero exit code is logged as fatal and shown, but processing
                                // continues with write_index_fix.
                                if (projectXML.ExitCode != 0)
                                {
                                    CLog.logError("Fehler beim Erzeugen der html5-Daten: " + project2html + " ExitCode = " + projectXML.ExitCode, CLog.Errortype.fatal, "kfexcproj", CLog.Itemtype.none, 0);
                                    CLog.showError();
                                }
                            }
                            catch(Exception ex)
                            {
                                CLog.logError("Fehler beim Erzeugen der html5-Daten: " + ex.ToString(), CLog.Errortype.fatal, "kfexcproj", CLog.Itemtype.none, 0);
                                CLog.showError();
                            }
                        }

                        // Runs last in submit mode, after every other output and the html5 step.
                        CSystem.write_index_fix(users);

                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    CLog.logError("Fehler beim Einlesen der project.xml [" + _filename + "]: " + ex.ToString(), CLog.Errortype.fatal, "kfexcproj",CLog.Itemtype.none,0);
                    CLog.showError();
                }
            }
        }

        /// <summary>
        /// Appends rooms depth-first, so every room under a child floor, recursively, comes before
        /// the floor's own rooms. For a floor A holding room a1 with a child floor B holding room
        /// b1, the order is b1, then a1. newRoomList must exist before the first call.
        /// </summary>
        public static void sortRooms(CFloor _floor)
        {
            foreach (CFloor childFloor in _floor.childFloors)
            {
                sortRooms(childFloor);
            }

            foreach (CRoom room in _floor.childRooms)
            {
                newRoomList.Add(room);
            }
        }

        internal static bool IsDesignSelected(string design)
        {
            // Unknown names, and null, which C# switch sends to default, give false.
            switch (design)
            {
                case nameDesign0: return useDesign0;
                case nameDesign1: return useDesign1;
                case nameDesign2: return useDesign2;
                case nameDesign3: return useDesign3;
                case nameDesign4: return useDesign4;
                case nameDesign5: return useDesign5;
                case nameDesign6: return useDesign6;
                default: return false;
            }
        }

        internal static bool IsQCDesignSelected()
        {
            // Only designs 1 to 4 count; selecting only design 0, 5 or 6 leaves this false.
            return useDesign1 || useDesign2 || useDesign3 || useDesign4;
        }

        /// <summary>
        /// Appends the selected design names to designs in order, from design_0 to design_6. It
        /// runs at each qcdesigns element, and names added by earlier calls stay in the list.
        /// </summary>
        private static void PrepareDesigns()
        {
            if (designs == null)
            {
                designs = new List<string>();
            }

            if (useDesign0)
            {
                designs.Add(nameDesign0);
            }

            if (useDesign1)
            {
                designs.Add(nameDesign1);
            }

            if (useDesign2)
            {
                designs.Add(nameDesign2);
            }

            if (useDesign3)
            {
                designs.Add(nameDesign3);
            }

            if (useDesign4)
            {
                designs.Add(nameDesign4);
            }

            if (useDesign5)
            {
                designs.Add(nameDesign5);
            }


            if (useDesign6)
            {
                designs.Add(nameDesign6);
            }
        }
    }
}
