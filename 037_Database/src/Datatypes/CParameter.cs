/*
 * Describes a template parameter with its type and numeric bounds. The validator range-checks only
 * integer and float parameters.
 */
using System;

namespace Quadconverter.Datatypes {
    public class CParameter {

        public enum ParameterType {
            pt_text,
            pt_integer,
            pt_float,
            pt_icon,
            pt_bool
        };

        public ParameterType type;
        public string id = "";
        public string text = "";
        /// <summary>
        /// The defaults span the whole double range, so a parameter without configured bounds never
        /// fails the range check.
        /// </summary>
        public double minValue = double.MinValue;
        public double maxValue = double.MaxValue;

        public void SetParameterType(String _str) {
            // Matching is case-insensitive. An unknown name leaves type unchanged, which on a new
            // object is pt_text as the first enum member. A null string throws at ToLower.
            switch (_str.ToLower()) {
                case "text" :
                    type = ParameterType.pt_text;
                    break;
                case "integer" :
                    type = ParameterType.pt_integer;
                    break;
                case "float" :
                    type = ParameterType.pt_float;
                    break;
                case "icon":
                    type = ParameterType.pt_icon;
                    break;
                case "boolean" :
                    type = ParameterType.pt_bool;
                    break;
            }
        }

        public override string ToString() {
            return text + " [" + id + "]";
        }
    }
}
