/*
 * Selects between the HSB and HSV color spaces, numbered 0 and 1.
 */
namespace dalnetix.Data
{
    public enum ColorSpace
    {
        HSB = 0,
        HSV = 1
    }
}
