/*
 * Turns delimited text into WPF Thickness and FigureLength values, parsing with the invariant
 * culture and returning zero values on empty input.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using dalnetix.Core.Extension;

namespace dalnetix.UI.Util
{
    public static class XmlWpfConversionUtils
    {
        /// <summary>
        /// Delimiters may be mixed, so "1,2;3|4" yields four parts.
        /// </summary>
        public static readonly Char[] Separators = new Char[] { ',', ':', ';', '|', };

        public static Thickness CreateThickness(string definition)
        {
            if (!string.IsNullOrEmpty(definition))
            {
                string[] parts = definition.Split(Separators);
                if (parts.Length > 0)
                {
                    // At least four slots, so with fewer parts the trailing slots stay 0.
                    double[] doubles = new double[Math.Max(parts.Length, 4)];
                    for (int i = 0; i < parts.Length; ++i)
                    {
                        // A part that fails to parse leaves 0; Abs turns "-2" into 2.
                        double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out doubles[i]);
                        doubles[i] = Math.Abs(doubles[i]);
                    }
                    switch (parts.Length)
                    {
                        case 1: return new Thickness(doubles[0]);
                        // Thickness takes left, top, right, bottom, so "4;8" gives left and right
                        // 4, top and bottom 8.
                        case 2: return new Thickness(doubles[0], doubles[1], doubles[0], doubles[1]);
                        // Three parts also land here with bottom 0, so "1,2,3" gives (1,2,3,0);
                        // parts after the fourth are ignored.
                        default: return new Thickness(doubles[0], doubles[1], doubles[2], doubles[3]);
                    }
                }
            }
            return new Thickness(0);
        }

        public static FigureLength CreateFigureLength(string definition)
        {
            if (!string.IsNullOrEmpty(definition))
            {
                string[] parts = definition.Split(Separators);
                double value;
                // Needs exactly a number and a unit name, as in "50|Pixel"; anything else returns
                // the zero length below.
                if (parts.Length == 2 && double.TryParse(parts[0], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    FigureUnitType unit = FigureUnitType.Auto;
                    unit = unit.Parse<FigureUnitType>(parts[1]);
                    return new FigureLength(value, unit);
                }
            }
            return new FigureLength(0);
        }
    }
}
