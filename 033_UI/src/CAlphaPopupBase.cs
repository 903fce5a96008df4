using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;
using dalnetix.UI.Popup;

namespace dalnetix
{
    // The input popups of the quads' settings (e-mail account, energy rates, weather station, feed channel, gauge
    // bounds): a modal popup on the main canvas (the modal and fade logic of CPopup) with text fields the on-screen
    // keyboard (CTastatur) types into. The derived dialog lays out its own parts; the client design gives the popup's
    // place and a default grid of parts by row:
    // <popup_alpha left="0" top="0" width="600" height="400" ico="bg.xaml">
    //   <header .../>                          CAlphaPopupHeaderData  -> _defaultHeaderData
    //   <click_ok .../> <click_esc .../>       CPopupClickAreaData    -> _defaultClickOkData, _defaultClickEscData
    //   <field row="0" .../>                   CAlphaPopupFieldData   -> InputFieldData[row]   (a typed value)
    //   <list row="1" .../>                    CAlphaPopupFieldData   -> ListFieldData[row]    (a value picked with the row's click_field areas)
    //   <click_field row="1" col="0|1" .../>   CPopupClickAreaData    -> ClickFieldData[row, col] (previous / next)
    //   <button row="2" col="0" .../>          CPopupClickAreaData    -> ClickButtonData[row, col]
    //   <field_button row="0" .../>            CPopupClickAreaData    -> FieldButtonData[row]  (e.g. "search" beside a field)
    //   <checkbox row="2" .../>                CPopupClickAreaData    -> CheckBoxData[row]     (_secState = checked)
    // </popup_alpha>
    // Rows 0..7, columns 0..3; a part the design leaves out is null (CPopupClickArea.create then returns null).
    public class CAlphaPopupBase : CPopup, IAlphaFieldContainer
    {
        public const int ROWS = 8;
        public const int COLUMNS = 4;

        private static Design design;

        protected static CAlphaPopupHeaderData _defaultHeaderData;
        protected static CPopupClickAreaData _defaultClickOkData;
        protected static CPopupClickAreaData _defaultClickEscData;
        /// <summary>
        /// These parts are static: one design serves every popup of this type. A later load
        /// overwrites the parts it names but keeps those it leaves out.
        /// </summary>
        protected static CPopupClickAreaData[,] ClickButtonData = new CPopupClickAreaData[ROWS, COLUMNS];
        protected static CPopupClickAreaData[,] ClickFieldData = new CPopupClickAreaData[ROWS, COLUMNS];
        protected static CPopupClickAreaData[] FieldButtonData = new CPopupClickAreaData[ROWS];
        protected static CPopupClickAreaData[] CheckBoxData = new CPopupClickAreaData[ROWS];
        protected static CAlphaPopupFieldData[] InputFieldData = new CAlphaPopupFieldData[ROWS];
        protected static CAlphaPopupFieldData[] ListFieldData = new CAlphaPopupFieldData[ROWS];

        protected CAlphaInputList myInputList;

        private CIconVector background;
        private bool shown;

        public CAlphaPopupBase()
        {
            myInputList = new CAlphaInputList(this);
        }

        // The client design's <popup_alpha> element (reads to its end tag).
        public static void loadXmlData(XmlReader _xml)
        {
            try
            {
                _xml.MoveToContent();
                design = new Design(_xml);
                // Even an empty <popup_alpha/> gives the popup its place, size and icon.
                if (_xml.IsEmptyElement) return;

                string me = _xml.Name;
                while (_xml.Read())
                {
                    if (_xml.NodeType == XmlNodeType.EndElement && _xml.Name == me) break;
                    if (_xml.NodeType != XmlNodeType.Element) continue;

                    int row, col;
                    // A missing or non-numeric row or col reads as 0, so header, click_ok and
                    // click_esc, which carry neither, pass the range check.
                    int.TryParse(_xml.GetAttribute("row"), out row);
                    int.TryParse(_xml.GetAttribute("col"), out col);
                    if (row < 0 || row >= ROWS || col < 0 || col >= COLUMNS)
                    {
                        CLog.logError(typeof(CAlphaPopupBase).FullName, "popup_alpha: <" + _xml.Name + "> row/col out of range", null);
                        continue;
                    }
                    switch (_xml.Name)
                    {
                        case "header": _defaultHeaderData = new CAlphaPopupHeaderData(_xml); break;
                        case "click_ok": _defaultClickOkData = new CPopupClickAreaData(_xml); break;
                        case "click_esc": _defaultClickEscData = new CPopupClickAreaData(_xml); break;
                        case "field": InputFieldData[row] = new CAlphaPopupFieldData(_xml); break;
                        case "list": ListFieldData[row] = new CAlphaPopupFieldData(_xml); break;
                        case "click_field": ClickFieldData[row, col] = new CPopupClickAreaData(_xml); break;
                        case "button": ClickButtonData[row, col] = new CPopupClickAreaData(_xml); break;
                        case "field_button": FieldButtonData[row] = new CPopupClickAreaData(_xml); break;
                        case "checkbox": CheckBoxData[row] = new CPopupClickAreaData(_xml); break;
                    }
                }
            }
            catch (Exception e)
            {
                CLog.logError(typeof(CAlphaPopupBase).FullName, e);
            }
        }

        // Lays the popup out on display (not yet shown); the derived dialog then adds its parts.
        public void run(Canvas _display)
        {
            display = _display;
            // Without a loaded design the popup is left unplaced and empty.
            if (design == null)
            {
                CLog.logError(GetType().FullName, "no <popup_alpha> in the client design", null);
                return;
            }
            Left = design.Left;
            Top = design.Top;
            Width = design.Width;
            Height = design.Height;
            // The background is created once; a repeated run only places the popup again. Z-index
            // -1 keeps it below parts added later.
            if (background == null)
            {
                background = CIconVector.create(design.Icon, design.Width, design.Height, this);
                SetZIndex(background, -1);
            }
        }

        // Shows the popup modal over the display; a visible keyboard stays usable.
        public void show()
        {
            shown = true;
            Show(null, null);
            if (CTastatur._item.IsVisible)
                CTastatur._item.IsEnabled = true;
        }

        public void hide()
        {
            // Only the first hide after a show calls Hide(), so repeated calls do no harm.
            if (!shown) return;
            shown = false;
            Hide();
        }

        // Removes the parts; a popup still shown is hidden (it leaves the display when faded out).
        public void clear()
        {
            // The fields are cleared before Children.Clear so that each one can give up the
            // keyboard focus and leave the input list.
            myInputList.clear();
            if (background != null)
            {
                background.clear();
                background = null;
            }
            Children.Clear();
            hide();
        }

        // A keyboard command a field did not handle itself: next / previous / enter move the focus among the fields.
        public virtual void onKeyboardCmd(int _cmd, int _key)
        {
            switch (_cmd)
            {
                case CTastatur.CMD_NEXT:
                // Enter moves on like next.
                case CTastatur.CMD_ENTER:
                    myInputList.focusNext(_key, +1);
                    break;
                case CTastatur.CMD_PREVIOUS:
                    myInputList.focusNext(_key, -1);
                    break;
            }
        }

        public virtual void onValueChanged()
        {
            myInputList.onChanged();
        }

        internal void removeField(CAlphaPopupField _field)
        {
            myInputList.remove(_field);
        }

        private class Design
        {
            public readonly int Left, Top, Width, Height;
            public readonly string Icon;

            public Design(XmlReader xml)
            {
                int.TryParse(xml.GetAttribute("left"), out Left);
                int.TryParse(xml.GetAttribute("top"), out Top);
                int.TryParse(xml.GetAttribute("width"), out Width);
                int.TryParse(xml.GetAttribute("height"), out Height);
                Icon = xml.GetAttribute("ico");
            }
        }
    }

    // The fields of one input popup: creates them on the popup, gives the first enabled one the keyboard focus and
    // moves the focus on (skipping disabled fields, round the end). _onChange is called when a field's text changes.
    public class CAlphaInputList
    {
        public delegate void dlgOnChange();

        private readonly CAlphaPopupBase myOwner;
        private readonly List<CAlphaPopupField> myFields = new List<CAlphaPopupField>();
        private dlgOnChange myOnChange;
        /// <summary>
        /// Keys start at 1 and are never handed out twice by one list, even after clear, so a key
        /// names one field only.
        /// </summary>
        private int myNextKey = 1;

        public CAlphaInputList(CAlphaPopupBase _owner)
        {
            myOwner = _owner;
        }

        public dlgOnChange _onChange
        {
            set { myOnChange = value; }
        }

        public CAlphaPopupField createInputField(CAlphaPopupFieldData _data)
        {
            if (_data == null) return null;
            CAlphaPopupField field = new CAlphaPopupField(_data, myOwner, myNextKey++);
            field.run(myOwner);
            myFields.Add(field);
            // A new field takes the focus unless a field of this list already holds it, so the
            // first field created gets it.
            if (!(CTastatur._item._focus is CAlphaPopupField) || !myFields.Contains((CAlphaPopupField)CTastatur._item._focus))
                CTastatur._item._focus = field;
            return field;
        }

        internal void remove(CAlphaPopupField _field)
        {
            myFields.Remove(_field);
        }

        internal void clear()
        {
            // A copy is iterated because field.clear() removes the field from myFields through
            // removeField.
            foreach (CAlphaPopupField field in myFields.ToArray())
                field.clear();
            myFields.Clear();
        }

        internal void onChanged()
        {
            if (myOnChange != null) myOnChange();
        }

        // Gives the focus to the next enabled field after (step +1) or before (step -1) the field with the given key.
        internal void focusNext(int _key, int _step)
        {
            int from = myFields.FindIndex(delegate(CAlphaPopupField f) { return f._key == _key; });
            // At most Count steps are taken, which brings the search back to the starting field.
            // If every other field is disabled, the focus stays where it was; an empty list does
            // nothing.
            for (int i = 1; i <= myFields.Count; i++)
            {
                // The double modulo keeps negative steps in range. For example, 3 fields from
                // index 0 with step -1 gives ((-1 % 3) + 3) % 3 = 2.
                int index = ((from + _step * i) % myFields.Count + myFields.Count) % myFields.Count;
                if (!myFields[index]._isDisabled)
                {
                    CTastatur._item._focus = myFields[index];
                    return;
                }
            }
        }
    }

    // The error message of an input popup: a text popup (client design <popups><popup_text>) over the popup and the
    // keyboard; OK calls onConfirm, which hides it (callers call hide()).
    public class CAlphaPopupError : CTextPopup
    {
        public delegate void dlgOnConfirm();

        private static CAlphaPopupError item;
        private bool isRun;

        public static CAlphaPopupError _item
        {
            // Created on first use.
            get { return item ?? (item = new CAlphaPopupError()); }
        }

        private CAlphaPopupError()
            : base(false, true)
        { }

        public void show(string _title, string _text, dlgOnConfirm _onConfirm)
        {
            if (data == null)
            {
                CLog.logError(GetType().FullName, "no <popup_text> in the client design: " + _title + ": " + _text, null);
                return;
            }
            // The popup is put on the main canvas only on its first show.
            if (!isRun)
            {
                Run(CQuadEnvironment._item.mainCanvas);
                isRun = true;
            }
            Show(_title, _text, delegate
            {
                // Without a confirm callback, OK just hides the message.
                if (_onConfirm != null) _onConfirm();
                else hide();
            });
        }

        public void hide()
        {
            Hide();
        }
    }
}
