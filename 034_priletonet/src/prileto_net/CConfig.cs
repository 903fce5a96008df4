/*
 * Holds the application settings as static fields and fills them from an XML file. readConfigData
 * walks every element in document order and matches it only by name. It parses that element's
 * attributes into fields and pushes several values straight into other components: translation
 * language, log paths, skin layouts, screen mode and check modes. Fields keep their initializer
 * values until a matching element is read, and a repeated element overwrites the earlier one.
 */
using System;
using System.Linq;
using System.Xml;
using dalnetix; //für CLog

namespace prileto_net
{
    public static class CConfig
    {
        /// <summary>
        /// Built once from the executing assembly; APP_NAME and APP_VERSION only read from it.
        /// </summary>
        internal static readonly dalnetix.Core.ProjectInfo ProjectInfo = new dalnetix.Core.ProjectInfo(System.Reflection.Assembly.GetExecutingAssembly());
        public static string APP_NAME { get { return ProjectInfo.Name; } }

        public static string APP_VERSION { get { return ProjectInfo.FullVersion; } }

        /// <summary>
        /// brandID chooses the result of GetBranding; 0 falls into its default branch.
        /// </summary>
        private static string languageKey = null;
        private static int brandID = 0;
        public static bool useVideoMemo = false;

        public static int screenWidth = 0;
        public static int screenHeight = 0;
        public static int screenFull = 0;
        /// <summary>
        /// -1 is what the code stores whenever no valid top or left value is read, so 0 stays a
        /// real coordinate.
        /// </summary>
        public static int screenTop = -1;
        public static int screenLeft = -1;

        public static int scaleImage = 0;
        public static int scaleCamera = 0;

        private static string logErrorPath = null;
        private static string logInfoPath = null;

        /// <summary>
        /// Only values 1 to 4 from the file are accepted here; other code tests for 2 to switch
        /// behaviour.
        /// </summary>
        public static int designKey = 1;

        public static string imageDir = null;

        public static string homeServerIp = null;
        public static int homeServerPort = 0;
        public static string loginUser = null;
        public static string loginPassword = null;

        public static string keyboardLanguage1 = null;
        public static string keyboardLanguage2 = null;

        public static int myTouchTimeout = 0;

        public static int splashDuration = 0;
        public static int cleanDuration = 0;

        public static int systemEnabled = 1; //system is allways enabled
        public static int systemCanClose = 0;

        public static int skinMenu = 0;
        public static int skinRooms = 0;
        public static int skinDevices = 0;

        public static string assemblyPath = null;
        public static string dataPath = null;

        public static int screenBorder = 0;
        public static int startHidden = 0;

        /// <summary>
        /// This default survives only while no "control" element is read, since int.TryParse writes
        /// 0 into the field on a missing or non-numeric port.
        /// </summary>
        public static int controlPort = 55100;

        /// <summary>
        /// Null until a "language" or "country" element is read; only readConfigData sets them.
        /// </summary>
        internal static string LanguageCode
        {
            get;
            private set;
        }

        internal static string CountryCode
        {
            get;
            private set;
        }

        /// <summary>
        /// A missing file or malformed XML throws, is logged, and stops reading; everything
        /// assigned before the failure keeps its new value.
        /// </summary>
        public static void readConfigData(string _xmlFile)
        {
            // Set before the try so the client type holds even when the file cannot be opened.
            CQuadEnvironment._item.ClientType = clientType.Pro;

            try
            {
                XmlReader myXml = XmlReader.Create(_xmlFile);
                try
                {
                    // MoveToContent skips the declaration and comments to the root; an empty root
                    // such as a self-closing tag leaves every field untouched.
                    myXml.MoveToContent();
                    if (!myXml.IsEmptyElement)
                    {
                        while (myXml.Read())
                        {
                            // Elements are matched at any nesting depth, and unknown names are
                            // ignored.
                            if (myXml.NodeType == XmlNodeType.Element)
                            {
                                switch (myXml.Name)
                                {
                                    case "brand":
                                        {
                                            // int.TryParse stores 0 on failure, which GetBranding
                                            // treats as the default brand.
                                            int.TryParse(myXml.GetAttribute("id"), out brandID);
                                            break;
                                        }
                                    case "messagecenter":
                                        {
                                            // bool.TryParse accepts only "true" or "false" (any
                                            // case); anything else, including a missing attribute,
                                            // stores false.
                                            bool.TryParse(myXml.GetAttribute("videomemo"), out useVideoMemo);
                                            break;
                                        }
                                    case "check":
                                        {
                                            // Writes directly into static fields of the icon and
                                            // text classes rather than into this class.
                                            bool.TryParse(myXml.GetAttribute("icon"), out CIconVector.checkMode);
                                            bool.TryParse(myXml.GetAttribute("text"), out CText.checkMode);
                                            break;
                                        }
                                    case "language":
                                        {
                                            LanguageCode = myXml.GetAttribute("code");
                                            CConfig.languageKey = myXml.GetAttribute("key");
                                            // The translator receives the key as read, which is
                                            // null if the attribute is absent.
                                            CTranslate._langCode = CConfig.languageKey;
                                            break;
                                        }
                                    case "country":
                                        {
                                            CountryCode = myXml.GetAttribute("code");
                                            break;
                                        }
                                    case "keyboard":
                                        {
                                            keyboardLanguage1 = myXml.GetAttribute("lang_1");
                                            keyboardLanguage2 = myXml.GetAttribute("lang_2");
                                            break;
                                        }
                                    case "splash":
                                        {
                                            int.TryParse(myXml.GetAttribute("duration"), out CConfig.splashDuration);
                                            break;
                                        }
                                    case "clean":
                                        {
                                            int.TryParse(myXml.GetAttribute("duration"), out CConfig.cleanDuration);
                                            break;
                                        }
                                    case "size":
                                        {
                                            // Each failed parse zeroes its field, and the
                                            // full-screen value is passed to the environment even
                                            // when it became 0.
                                            int.TryParse(myXml.GetAttribute("width"), out screenWidth);
                                            int.TryParse(myXml.GetAttribute("height"), out screenHeight);
                                            int.TryParse(myXml.GetAttribute("full"), out screenFull);
                                            CQuadEnvironment._item.ScreenMode = screenFull;
                                            // For example top="abc" first becomes 0 through
                                            // TryParse and is then reset to -1.
                                            if (!int.TryParse(myXml.GetAttribute("top"), out CConfig.screenTop))
                                                CConfig.screenTop = -1;
                                            if (!int.TryParse(myXml.GetAttribute("left"), out CConfig.screenLeft))
                                                CConfig.screenLeft = -1;
                                            break;
                                        }
                                    case "logging":
                                        {
                                            logErrorPath = myXml.GetAttribute("error");
                                            // ".txt" is added only when the name has no dot
                                            // anywhere: "errors" becomes "errors.txt", but a path
                                            // with a dot in a folder name is left as is.
                                            if (logErrorPath != null && logErrorPath.Length > 0 && !logErrorPath.Contains("."))
                                                logErrorPath = logErrorPath + ".txt";
                                            logInfoPath = myXml.GetAttribute("info");
                                            if (logInfoPath != null && logInfoPath.Length > 0 && !logInfoPath.Contains("."))
                                                logInfoPath = logInfoPath + ".txt";
                                            // Called once per "logging" element with both paths,
                                            // either of which may be null or empty.
                                            CLog.init(logErrorPath, logInfoPath);
                                            break;
                                        }
                                    case "login":
                                        {
                                            loginUser = myXml.GetAttribute("user");
                                            loginPassword = myXml.GetAttribute("password");
                                            break;
                                        }
                                    case "design":
                                        {
                                            // Parsing into a local keeps the previous design key
                                            // when the value is invalid: key="7" or key="x" leaves
                                            // designKey at 1.
                                            int key = 0;
                                            int.TryParse(myXml.GetAttribute("key"), out key);
                                            if (key >= 1 && key <= 4)
                                                CConfig.designKey = key;
                                            // A missing border or hidden value stores 0.
                                            int.TryParse(myXml.GetAttribute("border"), out CConfig.screenBorder);
                                            int.TryParse(myXml.GetAttribute("hidden"), out CConfig.startHidden);
                                            break;
                                        }
                                    case "images":
                                        {
                                            int.TryParse(myXml.GetAttribute("scale"), out scaleImage);
                                            imageDir = myXml.GetAttribute("dir");
                                            break;
                                        }
                                    case "system":
                                        {
                                            // An explicit number, including 0, is kept; only a
                                            // missing or non-numeric attribute falls back here.
                                            if (!int.TryParse(myXml.GetAttribute("enabled"), out systemEnabled))
                                            {
                                                systemEnabled = 1; //wenn gar nichts kommt dann soll System ebenfalls enabled sein
                                            }
                                            int.TryParse(myXml.GetAttribute("can_close"), out CConfig.systemCanClose);
                                            break;
                                        }
                                    case "cameras":
                                        {
                                            int.TryParse(myXml.GetAttribute("scale"), out scaleCamera);
                                            break;
                                        }
                                    case "homeserver":
                                        {
                                            CConfig.homeServerIp = myXml.GetAttribute("ip");
                                            // A missing or invalid port stores 0, while the IP is
                                            // stored as read, possibly null.
                                            int.TryParse(myXml.GetAttribute("port"), out CConfig.homeServerPort);
                                            break;
                                        }
                                    case "mytouch":
                                        {
                                            int.TryParse(myXml.GetAttribute("timeout"), out myTouchTimeout);
                                            break;
                                        }
                                    case "skin":
                                        {
                                            // Each layout is both stored here and pushed to the
                                            // skin class, so a failed parse pushes 0 as well.
                                            int.TryParse(myXml.GetAttribute("menu"), out skinMenu);
                                            CSkins._layoutMenu = skinMenu;
                                            int.TryParse(myXml.GetAttribute("rooms"), out skinRooms);
                                            CSkins._layoutRooms = skinRooms;
                                            int.TryParse(myXml.GetAttribute("devices"), out skinDevices);
                                            CSkins._layoutDevices = skinDevices;
                                            break;
                                        }
                                    case "assembly":
                                        {
                                            assemblyPath = myXml.GetAttribute("path");
                                            // A trailing backslash is appended when absent, for
                                            // example "C:\app" becomes "C:\app\", so the path
                                            // always ends in a separator.
                                            if (assemblyPath != null && assemblyPath.Length > 0 && !assemblyPath.EndsWith("\\"))
                                                assemblyPath = assemblyPath + "\\";
                                            break;
                                        }
                                    case "data":
                                        {
                                            dataPath = myXml.GetAttribute("path");
                                            if (dataPath != null && dataPath.Length > 0 && !dataPath.EndsWith("\\"))
                                                dataPath = dataPath + "\\";
                                            break;
                                        }
                                    case "control":
                                        {
                                            int.TryParse(myXml.GetAttribute("port"), out CConfig.controlPort);
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // The finally block closes the reader even when handling an element throws,
                    // before the outer catch logs the error.
                    myXml.Close();
                }
            }
            catch (Exception err)
            {
                CLog.logError(err.ToString());
            }
        }

        /// <summary>
        /// Brand 1 returns its name whatever _withID is; any other brand returns the default name
        /// only when _withID is true, otherwise an empty string.
        /// </summary>
        public static string GetBranding(bool _withID)
        {
            switch (brandID)
            {
                case 1:
                    return "Nordtal";
                default:
                    return _withID ? "Selsatia" : "";
            }
        }
    }
}
