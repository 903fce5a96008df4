/*
 * Speed units stored in a byte, each tagged through attributes with a localization key and a unit
 * symbol; the distinct values run from 0 to 4.
 */
namespace dalnetix.Core
{
    public enum SpeedUnit : byte
    {
        [Attribute.Localization("#unit.MeterPerSecond")]
        [Attribute.SIUnit("m/s")]
        MeterPerSecond = 0,

        [Attribute.Localization("#unit.Beaufort")]
        [Attribute.SIUnit("Bft")]
        Beaufort = 1,

        [Attribute.Localization("#unit.KilometerPerHour")]
        [Attribute.SIUnit("km/h")]
        KilometerPerHour = 2,

        [Attribute.Localization("#unit.Knots")]
        [Attribute.SIUnit("kn")]
        Knots = 3,

        [Attribute.Localization("#unit.MilesPerHour")]
        [Attribute.SIUnit("mph")]
        MilesPerHour = 4,

        /// <summary>
        /// Miles is an alias with value 4, the same as MilesPerHour, so the two compare equal and
        /// cannot be told apart by value.
        /// </summary>
        Miles = MilesPerHour
    }
}
