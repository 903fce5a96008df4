using System;

namespace de.welvavia.config_net.data
{
    /// <summary> The kind of CO a link property takes. </summary>
    public enum COFormatType
    {
        DPT
    }

    /// <summary> Marks a link property with the kind of CO it takes (DPT: a CO with a data point type). </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class COTypeAttribute : Attribute
    {
        public COTypeAttribute(COFormatType _format)
        {
            Format = _format;
        }

        public COFormatType Format { get; private set; }
    }
}
