using System.Collections.Generic;
using System.Security.Cryptography;
using dalnetix;
using dalnetix.Core;
using dalnetix.Core.Attribute;
using dalnetix.Core.Extension;
using Xunit;

namespace QuadClient.Tests.Framework
{
    public class ExtensionsTests
    {
        /// <summary>
        /// Only Exact carries a label; Typo falls back to the member name.
        /// </summary>
        private enum SearchMethod { [LabelAttribute("exact")] Exact, Typo }

        [Fact]
        public void ParseReadsNamesAndKeepsTheReceiverForUnknownValues()
        {
            SHAPE_TYPE shape = SHAPE_TYPE.ELLIPSE;
            // The second argument makes the name match case-insensitive; without it "circle" does
            // not match and the receiver is returned.
            Assert.Equal(SHAPE_TYPE.CIRCLE, shape.Parse<SHAPE_TYPE>("circle", true));
            Assert.Equal(SHAPE_TYPE.ELLIPSE, shape.Parse<SHAPE_TYPE>("circle"));
            Assert.Equal(SHAPE_TYPE.ELLIPSE, shape.Parse<SHAPE_TYPE>(null));
            // A number is accepted only if the enum defines it: 42 keeps the receiver, while 3
            // gives BORDER.
            Assert.Equal(SHAPE_TYPE.ELLIPSE, shape.Parse<SHAPE_TYPE>("42"));
            Assert.Equal(SHAPE_TYPE.BORDER, shape.Parse<SHAPE_TYPE>("3"));
        }

        [Fact]
        public void AsStringGivesTheAttributeTextAlsoForAnAliasValue()
        {
            // The type argument picks which attribute supplies the text. Localization gives a
            // translation key rather than display text.
            Assert.Equal("mph", SpeedUnit.Miles.AsString<SIUnit>());
            Assert.Equal("#unit.Knots", SpeedUnit.Knots.AsString<Localization>());
            Assert.Equal("exact", SearchMethod.Exact.AsString());
            Assert.Equal("Typo", SearchMethod.Typo.AsString());
        }

        [Fact]
        public void WeatherValuesAreConvertedAndFormatted()
        {
            float? missing = null, temperature = 12.4f;
            // Null gives the fallback alone, without the unit. Otherwise N0 rounds 12.4 to 12, and
            // the unit follows after a space.
            Assert.Equal("?", missing.ToString("N0", "?", "°C"));
            Assert.Equal("12 °C", temperature.ToString("N0", "?", "°C"));
            // 100 °C = 212 °F. 36 km/h = 10 m/s. 18.52 km/h = 10 kn, at 1.852 km per knot.
            // 160.9344 km = 100 mi.
            Assert.Equal(212f, 100f.ToFahrenheit(), 3);
            Assert.Equal(10f, 36f.ToMeterPerSecond(), 3);
            Assert.Equal(10f, 18.52f.ToKnots(), 3);
            Assert.Equal(100f, 160.9344f.ToMiles(), 3);
            // Beaufort from the given unit: 0.5 km/h is calm (0). 36 km/h = 10 m/s is force 5. 40
            // m/s is above the top threshold, so 12.
            Assert.Equal(0, 0.5f.ToBeaufort(SpeedUnit.KilometerPerHour));
            Assert.Equal(5, 36f.ToBeaufort(SpeedUnit.KilometerPerHour));
            Assert.Equal(12, 40f.ToBeaufort(SpeedUnit.MeterPerSecond));
        }

        [Fact]
        public void StringsAreHashedAndGetTheLocalDecimalSeparator()
        {
            // The digest is given as lowercase hex, 64 characters for SHA-256.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", "abc".ComputeHashAsHexString<SHA256Managed>());
            // Whichever separator is present is swapped for the given one.
            Assert.Equal("1,25", "1.25".ReplaceDecimalSeparator(","));
            Assert.Equal("1.25", "1,25".ReplaceDecimalSeparator("."));
            Assert.True(new List<int>().IsEmpty());
            Assert.False(new List<int> { 1 }.IsEmpty());
        }
    }
}
