/*
 * Holds one command on a slot. op is the numeric operation, value a fixed value, and valueByParam
 * the id of a device parameter that supplies the value instead. SetCommand turns a command name or
 * number into op, and GetValue resolves the value for a given device.
 */
using System;

namespace Quadconverter.Datatypes {
    public class CActionCmd {
        public string slot_id = "";
        public CSlot slot;
        public CSlot source;
        public int op;
        public double value;
        public string valueByParam = "";

        #region Constructors (1) 

        public CActionCmd() {
        }

        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (2) 


        public string GetValue(CDevice _dev) {
            // When valueByParam is set, the device's parameter with that id takes precedence over
            // value. The first matching parameter's text is returned, or "0" if the device has no
            // such parameter. Otherwise value is formatted in the current culture, so 2.5 can
            // become "2,5".
            if (!string.IsNullOrEmpty(valueByParam)) {
                foreach (CParameter p in _dev.tpl2Params.Keys) {
                    if (p.id == valueByParam)
                        return _dev.tpl2Params[p];
                }
                return "0";
            } else return value.ToString();
        }

        public void SetCommand(string _str) {
            // A numeric string is taken as op directly. When parsing fails, TryParse sets op to 0,
            // so a name not listed below leaves op at 0. Names match case-insensitively, and a
            // null argument throws at ToLower.
            if (!Int32.TryParse(_str, out op)) {
                switch (_str.ToLower()) {
                    case "set":
                        op = 1;
                        break;

                    case "toggle":
                        op = 2;
                        break;

                    case "step_up":
                        op = 3;
                        break;

                    case "step_down":
                        op = 4;
                        break;

                    case "list_up":
                        op = 5;
                        break;

                    case "list_down":
                        op = 6;
                        break;

                    case "add_value":
                        op = 7;
                        break;

                    case "seq_start":
                        op = 8;
                        break;

                    case "seq_stop":
                        op = 9;
                        break;

                    case "sc_learn":
                        op = 10;
                        break;

                    case "sc_recall":
                        op = 11;
                        break;

                    // The up names map to the higher code of each pair: sc_offset_up is 13 and
                    // sc_offset_down is 12; sc_list_up is 15 and sc_list_down is 14.
                    case "sc_offset_up":
                        op = 13;
                        break;

                    case "sc_offset_down":
                        op = 12;
                        break;

                    case "sc_list_up":
                        op = 15;
                        break;

                    case "sc_list_down":
                        op = 14;
                        break;

                    case "copy":
                        op = 16;
                        break;
                }
            } else {
                // wenn sc "nach oben" gewählt wurde
                if (op == 13) {
                    // Numeric codes 12 to 15 are swapped in pairs, so "13" yields 12 while
                    // "sc_offset_up" yields 13. Numbers and names therefore map inversely for
                    // these four codes.
                    op = 12;
                } else if (op == 12) // wenn sc "nach unten" gewählt wurde
                {
                    op = 13;
                } else if (op == 15) // wenn list "nach oben" gewählt wurde
                {
                    op = 14;
                } else if (op == 14) // wenn list "nach unten" gewählt wurde
                {
                    op = 15;
                }
            }
        }

        #endregion Methods 
    }
}
