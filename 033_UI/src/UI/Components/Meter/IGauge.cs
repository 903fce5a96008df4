/*
 * A gauge has a replaceable calculator and moves to a given value.
 */
namespace dalnetix.UI.Components.Meter
{
    public interface IGauge
    {
        IGaugeCalculation Calculator { get; set; }
        void Move(double to);
    }
}
