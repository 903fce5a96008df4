/*
 * Volume units in a byte; each carries a localization key and an SIUnit attribute with two
 * strings.
 */
namespace dalnetix.Core
{
    public enum VolumeUnit : byte
    {
        [Attribute.Localization("#unit.Liter")]
        [Attribute.SIUnit("l", "l")]
        Liter = 0,

        /// <summary>
        /// All four gallon kinds share the second string "gal", so only the first string tells them
        /// apart.
        /// </summary>
        [Attribute.Localization("#unit.GallonImperial")]
        [Attribute.SIUnit("Imp.gal", "gal")]
        GallonImperial = 1,

        [Attribute.Localization("#unit.GallonUSLiquid")]
        [Attribute.SIUnit("US.liq.gal", "gal")]
        GallonUSLiquid = 2,

        [Attribute.Localization("#unit.GallonUSDry")]
        [Attribute.SIUnit("US.dry.gal", "gal")]
        GallonUSDry = 3,

        [Attribute.Localization("#unit.GallonMetric")]
        [Attribute.SIUnit("metric gallon", "gal")]
        GallonMetric = 4
    }
}
