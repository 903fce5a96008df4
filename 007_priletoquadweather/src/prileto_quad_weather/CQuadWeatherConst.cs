namespace prileto_quad_weather {
    public static class CQuadWeatherConst {
        // tile kind of a station item = number of its values (1..3)
        public enum TYPE {
            /// <summary>
            /// These are compared as int with ContentType and used as the value count of a tile, so
            /// they must stay 1, 2 and 3.
            /// </summary>
            BASIC = 1,
            EXTEND_2 = 2,
            EXTEND_3 = 3
        }

        // value formats as config plug-in 1-2 writes them; the numeric ones ("0", "0.0", "0.00", "0.000") are .NET custom formats
        public const string FORMAT_BOOLEAN = "BOOLEAN";
        public const string FORMAT_TEXT = "TEXT";

        // language keys of a BOOLEAN value (the value text translates them)
        public const string KEY_ON = "#1-2_on";
        public const string KEY_OFF = "#1-2_off";
    }
}
