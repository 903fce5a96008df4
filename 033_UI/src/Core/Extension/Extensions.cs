/*
 * Small independent helpers for the UI: enum parsing with the receiver as the fallback,
 * attribute-based enum texts, an empty-collection test, hex hashes of strings, decimal-separator
 * swapping, and weather unit conversions with a Beaufort lookup. The argument-free AsString
 * prefers a LabelAttribute's text and falls back to the member name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace dalnetix.Core.Extension
{
    public static class EnumExtensions
    {
        // The receiver is the fallback: an empty, unknown or undefined value leaves it unchanged.
        public static T Parse<T>(this Enum @enum, string value, bool ignoreCase = false) where T : struct
        {
            T result;
            // TryParse also accepts numeric strings such as "42" that match no member, so
            // IsDefined is needed to send those to the fallback as well.
            if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, ignoreCase, out result) && Enum.IsDefined(typeof(T), result))
                return result;
            // The receiver must be of type T, or this unboxing cast throws InvalidCastException.
            return (T)(object)@enum;
        }

        // Text of the attribute TAttr on the enum field (e.g. SIUnit symbol, Label, Localization key), null without one.
        public static string AsString<TAttr>(this Enum @enum) where TAttr : System.Attribute
        {
            // The public static fields of an enum type are its members. Each member carrying TAttr
            // is compared with the receiver by value, and the attribute's ToString() is the
            // result. A value that no attributed member has gives null.
            foreach (FieldInfo field in @enum.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                TAttr attribute = (TAttr)System.Attribute.GetCustomAttribute(field, typeof(TAttr));
                if (attribute != null && Equals(field.GetValue(null), @enum))
                    return attribute.ToString();
            }
            return null;
        }

        public static string AsString(this Enum @enum)
        {
            return @enum.AsString<Attribute.LabelAttribute>() ?? @enum.ToString();
        }
    }

    public static class CollectionExtensions
    {
        public static bool IsEmpty<T>(this ICollection<T> collection)
        {
            // A null collection counts as empty.
            return collection == null || collection.Count == 0;
        }
    }

    public static class StringExtensions
    {
        public static string ComputeHashAsHexString<THashAlgorithm>(this string text) where THashAlgorithm : HashAlgorithm, new()
        {
            using (THashAlgorithm algorithm = new THashAlgorithm())
            {
                StringBuilder hex = new StringBuilder();
                // A null text is hashed as the empty string. Each hash byte becomes two lowercase
                // hex digits (0x0A gives "0a"), so SHA256 yields 64 characters.
                foreach (byte b in algorithm.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)))
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }

        // "1.5" or "1,5" written with the given decimal separator.
        public static string ReplaceDecimalSeparator(this string number, string separator)
        {
            // Every dot and comma is replaced, so with separator "," the text "1.5" becomes "1,5".
            return number == null ? null : number.Replace(".", separator).Replace(",", separator);
        }
    }

    // Weather units: temperatures come in °C, speeds in km/h.
    public static class UnitExtensions
    {
        private static readonly float[] beaufortLimits = { 0.3f, 1.6f, 3.4f, 5.5f, 8.0f, 10.8f, 13.9f, 17.2f, 20.8f, 24.5f, 28.5f, 32.7f };

        public static string ToString(this float? value, string format, string substitute, string unit)
        {
            if (value == null) return substitute;
            // The number is formatted in the current culture and the unit follows after a space.
            // For example, 21.5 with "0.0" and "°C" gives "21,5 °C" in German.
            string number = ((float)value).ToString(format, CultureInfo.CurrentCulture);
            return string.IsNullOrEmpty(unit) ? number : number + " " + unit;
        }

        public static float ToFahrenheit(this float celsius) { return celsius * 9f / 5f + 32f; }
        /// <summary>
        /// Divides by 3.6 because 1 m/s is 3.6 km/h, so 36 km/h gives 10 m/s; knots and miles
        /// divide by 1.852 and 1.609344 km.
        /// </summary>
        public static float ToMeterPerSecond(this float kmh) { return kmh / 3.6f; }
        public static float ToKnots(this float kmh) { return kmh / 1.852f; }
        public static float ToMiles(this float kmh) { return kmh / 1.609344f; }

        public static int ToBeaufort(this float speed, SpeedUnit from)
        {
            float ms;
            switch (from)
            {
                case SpeedUnit.MeterPerSecond: ms = speed; break;
                case SpeedUnit.Knots: ms = speed * 1.852f / 3.6f; break;
                case SpeedUnit.MilesPerHour: ms = speed * 1.609344f / 3.6f; break;
                case SpeedUnit.Beaufort: return (int)speed;
                default: ms = speed / 3.6f; break;
            }
            // The input is first converted to m/s, and the default case reads it as km/h. The
            // limits are the lower bounds of forces 1 to 12, and the loop counts how many the
            // speed reaches. For example, 10 m/s reaches 8.0 but not 10.8, giving 5; anything from
            // 32.7 up gives 12.
            int beaufort = 0;
            while (beaufort < beaufortLimits.Length && ms >= beaufortLimits[beaufort]) beaufort++;
            return beaufort;
        }
    }
}
