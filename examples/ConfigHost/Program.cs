using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using de.welvavia.config_framework;
using de.welvavia.config_net;
using de.welvavia.config_net.data;

namespace ConfigHost
{
    /// <summary>
    /// Runs a session file: the program's texts and project objects, then per &lt;plugin&gt; what a user does in the
    /// configuration program's dialog, per &lt;bundle&gt; an export and an import (see README).
    /// Usage: ConfigHost.exe session.xml [projectDir [targetProjectDir]]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on this thread for the dialogs that
        /// plug-ins and the import may show.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Exit codes: 1 when the session argument is missing, 2 when any plugin or bundle
            // reported a fault, 0 otherwise. A malformed session or number throws instead.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: ConfigHost.exe session.xml [projectDir [targetProjectDir]]");
                return 1;
            }
            XmlDocument session = new XmlDocument();
            session.Load(args[0]);
            // Relative paths in the session (project, assembly, images, target) resolve against
            // the session file's folder, not the working directory.
            string baseDir = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            // A projectDir argument replaces the session's project attribute for every plugin and
            // bundle.
            string project = args.Length > 1 ? args[1] : Path.Combine(baseDir, session.DocumentElement.GetAttribute("project"));
            string lang = session.DocumentElement.GetAttribute("lang");
            int faults = 0;

            // Elements run in document order, so a text or object is registered only when its
            // element is reached. Non-element nodes and other element names are skipped.
            foreach (XmlNode node in session.DocumentElement.ChildNodes)
            {
                XmlElement el = node as XmlElement;
                if (el == null)
                    continue;
                switch (el.Name)
                {
                    case "text":
                        CQConfig.FW.Texts[el.GetAttribute("key")] = el.GetAttribute("default");
                        break;
                    case "object":
                        // GetAttribute gives "" for a missing attribute, so an object without a
                        // type makes int.Parse throw and ends the run.
                        CHsBase item = new CMetaObject(el, int.Parse(el.GetAttribute("type")), null);
                        CQConfig.FW.Objects[item.ID] = item;
                        break;
                    case "plugin":
                        faults += RunPlugin(el, baseDir, project, lang);
                        break;
                    case "bundle":
                        // A targetProjectDir argument replaces the target attribute of every
                        // bundle, so all bundles import into one project.
                        faults += RunBundle(el, baseDir, project, args.Length > 2 ? args[2] : Path.Combine(baseDir, el.GetAttribute("target")), lang);
                        break;
                }
            }
            return faults == 0 ? 0 : 2;
        }

        /// <summary> One plug-in instance, as the dialog runs it; returns the number of faults. </summary>
        static int RunPlugin(XmlElement _el, string _baseDir, string _project, string _lang)
        {
            string parent = _el.GetAttribute("parent");
            CPluginSession s = new CPluginSession(_project, Path.Combine(_baseDir, _el.GetAttribute("assembly")),
                _el.HasAttribute("class") ? _el.GetAttribute("class") : null, parent, int.Parse(_el.GetAttribute("id")));
            Console.WriteLine("==== " + s.Plugin.GetType().FullName + " -> " + s.DataFile);
            XmlElement config = _el["config"];
            // Only the first config child is passed, as its outer XML. Without one, null is
            // passed.
            s.Open(_lang, config != null ? config.OuterXml : null, Path.Combine(_baseDir, _el.GetAttribute("images")), parent);
            int faults = Edit(s, "root", s.SelectNode(), _el);

            // The XPath union keeps document order, so deletes, drops and child edits run
            // interleaved as written.
            foreach (XmlElement c in _el.SelectNodes("child|drop|deleted"))
            {
                if (c.Name == "deleted")
                {
                    s.DeleteObject(int.Parse(c.GetAttribute("object")));
                    continue;
                }
                CPluginListItem child = c.Name == "drop" ? s.DropOnList(int.Parse(c.GetAttribute("object")))
                    : c.HasAttribute("select") ? s.Childs()[int.Parse(c.GetAttribute("select")) - 1] : s.AddChild();
                // A null child counts as one fault, and its set elements are skipped.
                if (child == null)
                {
                    Console.WriteLine("  " + c.Name + ": refused by the plug-in");
                    faults++;
                    continue;
                }
                faults += Edit(s, "child " + child.ID, s.SelectChild(child), c);
            }

            Console.WriteLine("  childs: " + string.Join(", ", s.Childs().ConvertAll(i => i.ID + " " + i).ToArray()));
            foreach (CPluginErrorItem e in s.Validate())
                Console.WriteLine("  validate: " + e);
            Console.WriteLine("  links: " + string.Join(", ", s.GetLinks().ConvertAll(l => l.ItemType + " " + l.ID + " " + l.Text).ToArray()));
            ILocalizablePlugin lp = s.Plugin as ILocalizablePlugin;
            if (lp != null && lp.L10NKeys != null)
                for (int i = 0; i < lp.L10NKeys.GetLength(0); i++)
                    Console.WriteLine("  l10n: " + lp.L10NKeys[i, 0] + " = " + lp.L10NKeys[i, 1]);
            byte[] data = s.Save();
            if (data == null)
            {
                Console.WriteLine("  SaveToArray gave no data");
                faults++;
            }
            else
                Console.WriteLine("  saved: " + Encoding.UTF8.GetString(data).TrimStart('\uFEFF'));
            s.Close();
            return faults;
        }

        /// <summary>
        /// The bundle plug-in as the program drives it: Init with the open project's objects, AddObject per &lt;add object&gt;,
        /// Manage or Purge per &lt;manage/&gt; or &lt;purge/&gt; where they stand among the adds,
        /// WriteBundle to &lt;project&gt;/&lt;file&gt;; then the target project is opened and the bundle imported into it. The
        /// import's dialog is confirmed as shown (its OK button), as a user accepting the proposed mapping.
        /// </summary>
        static int RunBundle(XmlElement _el, string _baseDir, string _project, string _target, string _lang)
        {
            Type type = Array.Find(Assembly.LoadFrom(Path.Combine(_baseDir, _el.GetAttribute("assembly"))).GetExportedTypes(),
                t => typeof(IBundlePlugin).IsAssignableFrom(t) && !t.IsAbstract);
            IBundlePlugin bundle = (IBundlePlugin)Activator.CreateInstance(type);
            CHsProject source = CHsProject.Open(_project);
            Console.WriteLine("==== " + type.FullName + ": " + bundle.Init(source.Items, _lang));
            foreach (XmlElement step in _el.SelectNodes("add|manage|purge"))
                if (step.Name == "manage")
                    bundle.Manage();    // the program's menu commands: their dialogs wait for the user
                else if (step.Name == "purge")
                    bundle.Purge();
                else
                    bundle.AddObject(source.GetItem(int.Parse(step.GetAttribute("object"))), step.GetAttribute("up") == "true", step.GetAttribute("down") != "false");
            string file = Path.Combine(_project, _el.GetAttribute("file"));
            bundle.WriteBundle(_el.GetAttribute("name"), file);

            CHsProject target = CHsProject.Open(_target);
            // A Windows Forms timer ticks through this thread's message loop, which a modal dialog
            // shown by Import keeps running. Every 200 ms it accepts the first open modal form
            // that has an accept button, so every such dialog during the import is confirmed, not
            // just the first.
            Timer confirm = new Timer() { Interval = 200 };
            confirm.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Modal && f.AcceptButton != null)
                    {
                        Console.WriteLine("  dialog '" + f.Text + "': OK");
                        f.AcceptButton.PerformClick();
                        break;
                    }
            };
            confirm.Start();
            bool done = bundle.Import(target.ProjectFile, file);
            // Stopped right after Import so that no later dialog is clicked.
            confirm.Stop();
            Console.WriteLine("  import of " + file + " into " + target.ProjectFile + ": " + (done ? "done" : "FAILED"));
            // This lists the target directory argument itself, not target.ProjectFile. A missing
            // quadconfig/plugins folder throws.
            foreach (string data in Directory.GetFiles(Path.Combine(_target, "quadconfig", "plugins")))
                Console.WriteLine("  " + Path.GetFileName(data) + ": " + File.ReadAllText(data).Trim('\uFEFF', ' ', '\r', '\n').Replace(Environment.NewLine, " "));
            return done ? 0 : 1;
        }

        /// <summary> Shows a grid, enters the &lt;set member [n] value&gt; of the element and shows it again. </summary>
        static int Edit(CPluginSession _s, string _title, CGridFields _fields, XmlElement _el)
        {
            int faults = 0;
            Console.WriteLine("  " + _title + " grid" + (_fields.Title != null ? " '" + _fields.Title + "'" : "") + " help " + _fields.HelpTopic);
            Print(_fields.Fields, "    ");
            XmlNodeList sets = _el.SelectNodes("set");
            foreach (XmlElement set in sets)
            {
                string member = set.GetAttribute("member"), value = set.GetAttribute("value");
                // n defaults to 1. A non-null string from Set is the fault text.
                string fault = _s.Set(_fields, member, set.HasAttribute("n") ? int.Parse(set.GetAttribute("n")) : 1, value);
                Console.WriteLine("    set " + member + " = " + value + (fault != null ? "  FAILED: " + fault : ""));
                if (fault != null)
                    faults++;
            }
            // The grid is printed again only if the element had at least one set.
            if (sets.Count > 0)
            {
                Console.WriteLine("  " + _title + " grid after input");
                Print(_fields.Fields, "    ");
            }
            return faults;
        }

        static void Print(List<CGridFieldBase> _fields, string _indent)
        {
            foreach (CGridFieldBase f in _fields)
            {
                string hidden = f.Visible ? "" : "  (hidden)";
                CGridFieldGroup g = f as CGridFieldGroup;
                if (g != null)
                {
                    Console.WriteLine(_indent + "[" + f.Name + "]" + hidden);
                    // Groups recurse, adding two spaces of indent per level.
                    Print(CPluginSession.Items(g), _indent + "  ");
                    continue;
                }
                // Choices are printed only for List and ImageLink lines.
                string choices = f.LineType == GridLineType.List || f.LineType == GridLineType.ImageLink ? "  " + CPluginSession.Choices(f) : "";
                Console.WriteLine(_indent + f.ID + " " + f.LineType + " '" + f.Name + "' " + f.Member + " = " + f.Value + choices + hidden);
            }
        }
    }
}
