/*
 * Fixed choices for diagram configuration: compression levels, colors, axes and axis counts. Each
 * object holds a numeric code and, from ToString, returns text translated through
 * CQConfig.FW.Translate, so a chosen object shows its localized name. Shared static instances
 * serve as the available options, and code in CLine compares axis counts against them by
 * reference.
 */
namespace diagramm_config
{
    class CCompresion
    {
        public CCompresion(int _type)
        {
            type = _type;
        }
         /// <summary>
         /// The codes follow min 1, avg 2, max 3, which is not the order the fields are declared
         /// in.
         /// </summary>
         public static CCompresion compression_min = 
            new CCompresion(1);
         public static CCompresion compression_max =
             new CCompresion(3);
         public static CCompresion compression_avg =
             new CCompresion(2);
         public int type;
        /// <summary>
        /// Maps the code to a translation key: 1 gives min, 2 gives avg and 3 gives max. Any other
        /// code, such as 0 or 5, falls back to the min text.
        /// </summary>
        public override string ToString()
        {
            if (type == 1)
                return de.welvavia.config_framework.CQConfig.FW.Translate("#0-3_compression_min");
            if (type == 3)
                return de.welvavia.config_framework.CQConfig.FW.Translate("#0-3_compression_max");
            if (type == 2)
                return de.welvavia.config_framework.CQConfig.FW.Translate("#0-3_compression_avg");
            else
                return de.welvavia.config_framework.CQConfig.FW.Translate("#0-3_compression_min");
        }
    }
    class CColor
    {
        public CColor(int _id, string _name)
        {
            id = _id;
            name = _name;
        }
        public int id;
        string name = "";
        public override string ToString()
        {
            return de.welvavia.config_framework.CQConfig.FW.Translate(name);
        }
    }
    class CAxis
    {
        public CAxis(int _id, string _name)
        {
            id = _id;
            name = _name;
        }
        public static CAxis axis1 =
           new CAxis(1, "#0-3_axis1");
        public static CAxis axis2 =
          new CAxis(2, "#0-3_axis2");
        public int id;
        string name = "";
        public override string ToString()
        {
            return de.welvavia.config_framework.CQConfig.FW.Translate(name);
        }
    }
    public class CAxisCount
    {
        public CAxisCount(int _id, string _name)
        {
            id = _id;
            name = _name;
        }
        /// <summary>
        /// No equality operator is defined, so callers that test for one of these counts with ==
        /// must use these same instances.
        /// </summary>
        public static CAxisCount axis1 =
           new CAxisCount(2102, "#0-3_axis1_count");
        public static CAxisCount axis2 =
          new CAxisCount(2103, "#0-3_axis2_count");
        /// <summary>
        /// This field is private and has no getter, so outside this class only the translated name
        /// can be read.
        /// </summary>
        private int id;
        string name = "";
        public override string ToString()
        {
            return de.welvavia.config_framework.CQConfig.FW.Translate(name);
        }
    }
}
