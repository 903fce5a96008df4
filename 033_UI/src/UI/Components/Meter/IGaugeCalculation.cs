/*
 * Adds read-only bound and oscillation flags to IGaugeCalibration, plus Calculate, which takes a
 * value and returns a double.
 */
namespace dalnetix.UI.Components.Meter
{
    public interface IGaugeCalculation : IGaugeCalibration
    {
        bool BoundExceeded { get; }

        bool IsBeyondLowerBound { get; }

        bool IsBeyondUpperBound { get; }

        bool IsOscillating { get; }

        double Calculate(double value);
    }
}
