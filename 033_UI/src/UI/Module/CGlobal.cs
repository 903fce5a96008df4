/*
 * Holds constants only: three layer indices 0 to 2 and the element names that design XML readers
 * match. A string changed here changes which element is looked up, so it must stay equal to the
 * name used in the design files.
 */
namespace dalnetix.UI.Module
{
    // Bar layers and the design XML element names of the chart module.
    public static class CGlobal
    {
        public const int LAYER_0 = 0;
        public const int LAYER_1 = 1;
        public const int LAYER_2 = 2;

        /// <summary>
        /// These short names are shared by several elements, while the XML_ELEMENT_ names below
        /// each belong to one chart part.
        /// </summary>
        public const string ELEMENT_ICO = "ico";
        public const string ELEMENT_TXT = "txt";
        public const string ELEMENT_TXT1 = "txt1";
        public const string ELEMENT_TXT2 = "txt2";
        public const string XML_ELEMENT_AXIS_X = "axis_x";
        public const string XML_ELEMENT_AXIS_Y = "axis_y";
        public const string XML_ELEMENT_AXIS_Y1 = "axis_y1";
        public const string XML_ELEMENT_AXIS_Y2 = "axis_y2";
        public const string XML_ELEMENT_BAR = "bar";
        public const string XML_ELEMENT_ICO_BG1 = "ico_bg1";
        public const string XML_ELEMENT_ICO_BG2 = "ico_bg2";
        public const string XML_ELEMENT_LABEL_MAXVALUE = "label_maxvalue";
        public const string XML_ELEMENT_LABEL_ORIGIN = "label_origin";
        public const string XML_ELEMENT_LABEL_UNIT = "label_unit";
        public const string XML_ELEMENT_LEGEND_ICO_SERIAL = "legend_ico_serial";
        public const string XML_ELEMENT_LEGEND_ICO_SERIAL_COLOR = "legend_ico_serial_color";
    }
}
