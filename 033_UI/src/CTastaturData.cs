using System;
using System.Collections.Generic;
using System.Xml;

namespace dalnetix
{
    // Design XML of the on-screen keyboard (client design):
    // <keyboard left="0" top="400" width="1024" height="300" ico="kbd_bg.xaml" ico_key="key.xaml" ico_key_down="key_down.xaml"
    //           key_width="60" key_height="50" gap="6" indent="20">
    //   <txt size="20" color="#FFFFFF"/>                        caption style of the character keys (placed on each key)
    //   <layout lang="de">                                      one per keyboard language, switched with the "layout" key
    //     <row keys="qwertzuiopü" shift="QWERTZUIOPÜ"/>        a row of character keys; shift: the shifted characters
    //   </layout>                                               (where shift is shorter, the upper-case key character)
    //   <key cmd="back|clear|next|previous|enter|shift|layout|space|hide" left top width height ico text="#key"/>
    // </keyboard>
    // Character key (row r, column c) of the current layout: left = gap + r * indent + c * (key_width + gap),
    // top = gap + r * (key_height + gap), relative to the keyboard.
    public class CTastaturData
    {
        public int Left, Top, Width, Height;
        public string Icon, KeyIcon, KeyIconDown;
        /// <summary>
        /// These four keep their defaults when the attribute is missing or invalid.
        /// left/top/width/height become 0 instead, because int.TryParse writes 0 on failure.
        /// </summary>
        public int KeyWidth = 50, KeyHeight = 50, Gap = 4, Indent;
        public CTextData KeyTextData;
        public readonly List<CKeyboardLayout> Layouts = new List<CKeyboardLayout>();
        public readonly List<CKeyData> CommandKeys = new List<CKeyData>();

        public CTastaturData(XmlReader xml)
        {
            // Moves onto the <keyboard> element so that its attributes are read.
            xml.MoveToContent();
            int.TryParse(xml.GetAttribute("left"), out Left);
            int.TryParse(xml.GetAttribute("top"), out Top);
            int.TryParse(xml.GetAttribute("width"), out Width);
            int.TryParse(xml.GetAttribute("height"), out Height);
            Icon = xml.GetAttribute("ico");
            KeyIcon = xml.GetAttribute("ico_key");
            KeyIconDown = xml.GetAttribute("ico_key_down");
            readInt(xml, "key_width", ref KeyWidth);
            readInt(xml, "key_height", ref KeyHeight);
            readInt(xml, "gap", ref Gap);
            readInt(xml, "indent", ref Indent);
            // A self-closing <keyboard/> has no end tag; reading on would consume the elements
            // that follow it.
            if (xml.IsEmptyElement) return;

            // Reading stops at the keyboard's own end tag and leaves the reader there.
            string me = xml.Name;
            CKeyboardLayout layout = null;
            while (xml.Read())
            {
                if (xml.NodeType == XmlNodeType.EndElement && xml.Name == me) break;
                if (xml.NodeType != XmlNodeType.Element) continue;
                switch (xml.Name)
                {
                    // A later <txt> replaces an earlier one.
                    case "txt": KeyTextData = new CTextData(xml); break;
                    case "layout":
                        // Each <row> belongs to the most recent <layout>; rows before the first
                        // <layout> are dropped.
                        layout = new CKeyboardLayout(xml.GetAttribute("lang"));
                        Layouts.Add(layout);
                        break;
                    case "row":
                        if (layout != null) layout.addRow(xml.GetAttribute("keys"), xml.GetAttribute("shift"));
                        break;
                    case "key": CommandKeys.Add(new CKeyData(xml)); break;
                }
            }
        }

        public int keyLeft(int _row, int _col)
        {
            // Example with gap 6, indent 20 and key_width 60: row 1, column 2 is at 6 + 20 + 2 *
            // 66 = 158.
            return Gap + _row * Indent + _col * (KeyWidth + Gap);
        }

        public int keyTop(int _row)
        {
            // Example with gap 6 and key_height 50: row 1 is at 6 + 56 = 62.
            return Gap + _row * (KeyHeight + Gap);
        }

        // The layout of the language (e.g. "de"), else the first; null without layouts.
        public CKeyboardLayout layoutFor(string _lang)
        {
            // The match ignores case, so "DE" finds lang="de". A null language matches a layout
            // without lang.
            CKeyboardLayout found = Layouts.Find(delegate(CKeyboardLayout l) { return string.Equals(l.Lang, _lang, StringComparison.OrdinalIgnoreCase); });
            return found ?? (Layouts.Count > 0 ? Layouts[0] : null);
        }

        private static void readInt(XmlReader xml, string name, ref int value)
        {
            int read;
            // Unlike a plain int.TryParse, a missing or invalid attribute keeps the default.
            if (int.TryParse(xml.GetAttribute(name), out read)) value = read;
        }
    }

    // The characters of one keyboard language, row by row, plain and shifted.
    public class CKeyboardLayout
    {
        private readonly List<string> rows = new List<string>();
        private readonly List<string> shiftRows = new List<string>();

        public CKeyboardLayout(string _lang)
        {
            Lang = _lang;
        }

        public string Lang { get; private set; }

        public int RowCount
        {
            get { return rows.Count; }
        }

        public void addRow(string _keys, string _shift)
        {
            // A row without keys adds an empty row (no keys) and keeps rows and shiftRows the same
            // length.
            rows.Add(_keys ?? string.Empty);
            shiftRows.Add(_shift ?? string.Empty);
        }

        public int rowLength(int _row)
        {
            // An out-of-range row has length 0, so loops and charAt treat it as having no keys.
            return _row >= 0 && _row < rows.Count ? rows[_row].Length : 0;
        }

        // The character of key (row, col); shifted: the shift row's character, else the upper-case key. null: no such key.
        public string charAt(int _row, int _col, bool _shift)
        {
            // This also rejects an invalid row, because rowLength is 0 there.
            if (_col < 0 || _col >= rowLength(_row)) return null;
            char c = rows[_row][_col];
            if (!_shift) return c.ToString();
            string shifted = shiftRows[_row];
            // With keys="abc" and shift="AB", column 2 shifted gives 'C'. A character without an
            // upper case stays as it is.
            return (_col < shifted.Length ? shifted[_col] : char.ToUpperInvariant(c)).ToString();
        }
    }

    // A key of a popup or the keyboard: the key codes the popups receive in onKeyUp (from the design's key attribute of
    // their click areas) and, read from <key cmd left top width height ico text/>, a command key of the keyboard.
    public class CKeyData
    {
        public const int OK = 1;
        public const int ESC = 2;
        public const int UP = 3;
        public const int DOWN = 4;
        public const int LOCK = 5;
        public const int UNLOCK = 6;
        public const int MENU = 7;
        public const int STAR = 8;
        public const int HASH = 9;
        public const int VOL_UP = 10;
        public const int VOL_DN = 11;

        public int Left, Top, Width, Height;
        public string Command, Icon, Text;

        public CKeyData(XmlReader xml)
        {
            // A missing or invalid coordinate becomes 0.
            int.TryParse(xml.GetAttribute("left"), out Left);
            int.TryParse(xml.GetAttribute("top"), out Top);
            int.TryParse(xml.GetAttribute("width"), out Width);
            int.TryParse(xml.GetAttribute("height"), out Height);
            Command = xml.GetAttribute("cmd");
            Icon = xml.GetAttribute("ico");
            Text = xml.GetAttribute("text");
        }
    }
}
