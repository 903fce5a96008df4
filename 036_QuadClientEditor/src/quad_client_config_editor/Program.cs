using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using dalnetix;
using dalnetix.L10N;

namespace quad_client_config_editor
{
    static class Program
    {
        // QuadClientEditor.exe [configfile]: edits the client's config file (default: config.xml in the working directory).
        [STAThread]
        static void Main(string[] args)
        {
            // Culture and translation files are read from the program directory, while the default
            // config file is resolved against the working directory.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            CultureProxy.LoadAvailableCultures(Path.Combine(dir, "cultures.xml"));
            // Translations follow the UI language's two-letter code.
            CTranslate._langCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            CTranslate.readTransData(Path.Combine(dir, "editor_language.xml"));

            Application.EnableVisualStyles();
            Application.Run(new Form1(args.Length > 0 ? args[0] : "config.xml"));
        }
    }
}
