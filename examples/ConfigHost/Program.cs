using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using de.welvavia.config_framework;

namespace ConfigHost
{
    /// <summary>
    /// Runs a session file: the program's texts and project objects, then per &lt;plugin&gt; what a user does in the
    /// configuration program's dialog (see README). Usage: ConfigHost.exe session.xml [projectDir]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: ConfigHost.exe session.xml [projectDir]");
                return 1;
            }
            XmlDocument session = new XmlDocument();
            session.Load(args[0]);
            string baseDir = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            string project = args.Length > 1 ? args[1] : Path.Combine(baseDir, session.DocumentElement.GetAttribute("project"));
            string lang = session.DocumentElement.GetAttribute("lang");
            int faults = 0;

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
                        CHsBase item = new CHsBase(int.Parse(el.GetAttribute("id")), int.Parse(el.GetAttribute("type")), el.GetAttribute("caption"));
                        CQConfig.FW.Objects[item.ID] = item;
                        break;
                    case "plugin":
                        faults += RunPlugin(el, baseDir, project, lang);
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
            s.Open(_lang, config != null ? config.OuterXml : null, Path.Combine(_baseDir, _el.GetAttribute("images")), parent);
            int faults = Edit(s, "root", s.SelectNode(), _el);

            foreach (XmlElement c in _el.SelectNodes("child|drop|deleted"))
            {
                if (c.Name == "deleted")
                {
                    s.DeleteObject(int.Parse(c.GetAttribute("object")));
                    continue;
                }
                CPluginListItem child = c.Name == "drop" ? s.DropOnList(int.Parse(c.GetAttribute("object")))
                    : c.HasAttribute("select") ? s.Childs()[int.Parse(c.GetAttribute("select")) - 1] : s.AddChild();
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
                string fault = _s.Set(_fields, member, set.HasAttribute("n") ? int.Parse(set.GetAttribute("n")) : 1, value);
                Console.WriteLine("    set " + member + " = " + value + (fault != null ? "  FAILED: " + fault : ""));
                if (fault != null)
                    faults++;
            }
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
                    Print(CPluginSession.Items(g), _indent + "  ");
                    continue;
                }
                string choices = f.LineType == GridLineType.List || f.LineType == GridLineType.ImageLink ? "  " + CPluginSession.Choices(f) : "";
                Console.WriteLine(_indent + f.ID + " " + f.LineType + " '" + f.Name + "' " + f.Member + " = " + f.Value + choices + hidden);
            }
        }
    }
}
