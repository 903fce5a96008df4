/*
 * Declares slider colour states and energy kinds; EnergyType names also serve as stored module
 * ids.
 */
namespace prileto_quad_energy
{
    internal enum SliderState
    {
        green = 0,
        yellow = 1,
        red = 2,
        noState = 3
    }

    internal enum EnergyType
    {
        unknown = 0,
        Gas = 1,
        Water = 2,
        Power = 3
    }
}
