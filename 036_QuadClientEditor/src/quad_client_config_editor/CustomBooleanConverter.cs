/*
 * BooleanConverter whose ConvertTo returns an empty string for every value and target type, so a
 * bool property marked with it shows no text and the grid's checkbox look supplies its visible
 * state.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;

namespace quad_client_config_editor
{
    internal class CustomBooleanConverter : BooleanConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            return string.Empty;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return string.Empty;
        }
    }
}
