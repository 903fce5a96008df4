/*
 * Energy kinds a module can show, with unknown as the default, and a three-level slider state.
 */
namespace prileto_quad_energy
{
    internal enum EnergyType
    {
        unknown,
        Gas,
        Water,
        Power
    };

    internal enum SliderState
    {
        green,
        yellow,
        red
    }

}
