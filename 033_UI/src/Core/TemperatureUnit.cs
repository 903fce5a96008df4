/*
 * Temperature units in a byte, each tagged with a localization key and a unit symbol.
 */
namespace dalnetix.Core
{
    public enum TemperatureUnit : byte
    {
        [Attribute.Localization("#unit.Celsius")]
        [Attribute.SIUnit("°C")]
        Celsius = 0,

        [Attribute.Localization("#unit.Fahrenheit")]
        [Attribute.SIUnit("°F")]
        Fahrenheit = 1
    }
}
