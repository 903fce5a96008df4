using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace dalnetix
{
    // The on-screen keyboard of the input popups, on the main canvas (design: CTastaturData). Characters go to the
    // field that has the focus (_focus), commands (back, clear, next, previous, enter) to its onKeyboardCmd; shift holds
    // for one character, layout switches to the next keyboard language, hide closes the keyboard.
    public class CTastatur : Canvas
    {
        public const int CMD_BACK = 1;
        public const int CMD_CLEAR = 2;
        public const int CMD_NEXT = 3;
        public const int CMD_PREVIOUS = 4;
        public const int CMD_ENTER = 5;

        /// <summary>
        /// Index 0 is null, so a command's index here equals its CMD_ constant ("next" is 3,
        /// CMD_NEXT) and IndexOf gives a value above 0 only for these five.
        /// </summary>
        private static readonly string[] commands = { null, "back", "clear", "next", "previous", "enter" };

        private static CTastatur item;
        private static CTastaturData data;

        private readonly List<Key> charKeys = new List<Key>();
        private readonly List<Key> commandKeys = new List<Key>();
        private CIconVector background;
        private CKeyboardLayout layout;
        private IAlphaField focus;
        private bool shift;

        public static CTastatur _item
        {
            // Created on first access; there is one keyboard for all popups.
            get { return item ?? (item = new CTastatur()); }
        }

        // The client design's <keyboard> element (reads to its end tag).
        public static void loadXmlData(XmlReader _xml)
        {
            // If the <keyboard> element fails to parse, data keeps its previous value (null at
            // first), and show then logs and does nothing.
            try
            {
                data = new CTastaturData(_xml);
            }
            catch (Exception e)
            {
                CLog.logError(typeof(CTastatur).FullName, e);
            }
        }

        private CTastatur()
        {
            Background = Brushes.Transparent;
        }

        public IAlphaField _focus
        {
            get { return focus; }
            set
            {
                // Without this check, setting the focused field again would clear its flag and
                // then set it again.
                if (focus == value) return;
                // The old field loses its flag before the new one gets it, so at most one field
                // shows the focus.
                if (focus != null) focus._focus = false;
                focus = value;
                if (focus != null) focus._focus = true;
            }
        }

        public void show()
        {
            try
            {
                Canvas display = CQuadEnvironment._item.mainCanvas;
                if (data == null || display == null)
                {
                    CLog.logError(GetType().FullName, "no <keyboard> in the client design", null);
                    return;
                }
                // Built only once: background set marks the keys as created, and Localize relies
                // on the same marker.
                if (background == null) build();
                // Adding an element that already has a parent throws, so the keyboard is added
                // only when it is not on the canvas yet.
                if (Parent == null) display.Children.Add(this);
                // Keeps the keyboard above the other children of the main canvas.
                SetZIndex(this, 1000);
                Visibility = Visibility.Visible;
                IsEnabled = true;
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        public void hide()
        {
            // Clears the field's focus flag. The built keys stay, so the next show only adds the
            // keyboard back to the canvas.
            _focus = null;
            Panel parent = Parent as Panel;
            if (parent != null) parent.Children.Remove(this);
        }

        // Takes the keyboard language of the client's language (if the design has it) and translates the key captions again.
        public void Localize()
        {
            // Before the first show nothing is built; build then picks the layout itself.
            if (data == null || background == null) return;
            CKeyboardLayout wanted = data.layoutFor(CTranslate._langCode);
            // Character keys are recreated only when the language's layout differs from the
            // current one.
            if (wanted != layout)
            {
                layout = wanted;
                createCharKeys();
            }
            foreach (Key key in commandKeys)
                key.Text = key.Data.Text;
        }

        private void build()
        {
            SetValue(LeftProperty, (double)data.Left);
            SetValue(TopProperty, (double)data.Top);
            Width = data.Width;
            Height = data.Height;
            background = CIconVector.create(data.Icon, data.Width, data.Height, this);
            foreach (CKeyData keyData in data.CommandKeys)
            {
                // Without its own ico, a command key uses the design's ico_key. Its caption gets
                // the default text style, not <txt>.
                Key key = new Key(this, keyData.Left, keyData.Top, keyData.Width, keyData.Height, keyData.Icon ?? data.KeyIcon, null);
                key.Data = keyData;
                key.Text = keyData.Text;
                string command = keyData.Command;
                // Each delegate captures its own local copy of the command.
                key.Pressed = delegate { onCommand(command); };
                commandKeys.Add(key);
            }
            layout = data.layoutFor(CTranslate._langCode);
            createCharKeys();
        }

        private void createCharKeys()
        {
            // Old keys must leave the canvas before the list is cleared, or they would stay
            // visible and clickable.
            foreach (Key key in charKeys)
                Children.Remove(key);
            charKeys.Clear();
            // Without any <layout>, only the command keys are shown.
            if (layout == null) return;

            for (int row = 0; row < layout.RowCount; row++)
            {
                for (int col = 0; col < layout.rowLength(row); col++)
                {
                    Key key = new Key(this, data.keyLeft(row, col), data.keyTop(row), data.KeyWidth, data.KeyHeight, data.KeyIcon, data.KeyTextData);
                    // Copies of the loop variables: captured row and col would hold their final
                    // values for every key.
                    int r = row, c = col;
                    // Shift is read at press time, so the typed character matches the caption.
                    key.Pressed = delegate { onChar(layout.charAt(r, c, shift)); };
                    key.Row = row;
                    key.Column = col;
                    charKeys.Add(key);
                }
            }
            labelCharKeys();
        }

        private void labelCharKeys()
        {
            foreach (Key key in charKeys)
                key.Text = layout.charAt(key.Row, key.Column, shift);
        }

        private void onChar(string _char)
        {
            // Without a focused field the character is dropped, but a pending shift is still
            // released.
            if (focus != null) focus.onKeyboardChar(_char);
            // Shift applies to one character only; the captions go back to plain.
            if (shift)
            {
                shift = false;
                labelCharKeys();
            }
        }

        private void onCommand(string _command)
        {
            // A null or unknown command gets an index of 0 or -1 and falls through to the switch
            // below.
            int cmd = Array.IndexOf(commands, _command);
            if (cmd > 0)
            {
                if (focus != null) focus.onKeyboardCmd(cmd);
                return;
            }
            switch (_command)
            {
                case "space": onChar(" "); break;
                case "hide": hide(); break;
                case "shift":
                    shift = !shift;
                    labelCharKeys();
                    break;
                case "layout":
                    // With a single layout this key does nothing.
                    if (data.Layouts.Count > 1)
                    {
                        // Cycles through the layouts: with 3 layouts, index 2 moves to (2 + 1) % 3
                        // = 0.
                        layout = data.Layouts[(data.Layouts.IndexOf(layout) + 1) % data.Layouts.Count];
                        createCharKeys();
                    }
                    break;
            }
        }

        // A key: its icon (ico_key_down while pressed) and caption; Pressed runs on release.
        private class Key : Canvas
        {
            private readonly CIconVector icon;
            private readonly CText caption;
            private readonly string iconName;
            private bool isDown;

            public Key(Canvas parent, int left, int top, int width, int height, string iconName, CTextData textStyle)
            {
                this.iconName = iconName;
                SetValue(LeftProperty, (double)left);
                SetValue(TopProperty, (double)top);
                Width = width;
                Height = height;
                Background = Brushes.Transparent;
                icon = CIconVector.create(iconName, width, height, this);
                // The caption covers the whole key, centred, and starts with no text.
                CTextData text = new CTextData(null, 0, 0, width, height);
                text.Align = "center";
                if (textStyle != null)
                {
                    text.Font = textStyle.Font;
                    text.Size = textStyle.Size;
                    text.Color = textStyle.Color;
                    text.Bold = textStyle.Bold;
                }
                caption = CText.create(text, this);
                // A release counts only after a press on this key. Leaving the key cancels the
                // press.
                MouseLeftButtonDown += delegate { isDown = true; showDown(); };
                MouseLeave += delegate { isDown = false; showDown(); };
                MouseLeftButtonUp += onUp;
                parent.Children.Add(this);
            }

            public Action Pressed;
            public CKeyData Data;
            public int Row, Column;

            public string Text
            {
                set { caption._text = value; }
            }

            private void showDown()
            {
                // Without ico_key_down, the icon never changes. A command key with its own ico
                // goes back to that ico, not to ico_key.
                string down = data.KeyIconDown;
                icon._icon = isDown && !string.IsNullOrEmpty(down) ? down : iconName;
            }

            private void onUp(object sender, MouseButtonEventArgs e)
            {
                // Ignores releases that did not start on this key.
                if (!isDown) return;
                isDown = false;
                showDown();
                if (Pressed != null) Pressed();
            }
        }
    }
}
