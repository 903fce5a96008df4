/*
 * Contract for an object holding a gauge's calibration: a start boundary, lower and upper bounds,
 * range, pitch and scale factor, plus Calibrate taking a measured value and a ChangeEvent that
 * delivers MeterEventArgs to subscribers.
 */
using System;

namespace dalnetix.UI.Components.Meter
{
    /// <summary>
    /// An IGaugeCalibration is a object that holds the
    /// calibration information.
    /// </summary>
    public interface IGaugeCalibration
    {
        event EventHandler<MeterEventArgs> ChangeEvent;

        double StartBoundary
        {
            get;
            set;
        }

        double LowerBound
        {
            get; set;
        }

        double UpperBound
        {
            get; set;
        }

        double Range
        {
            get; set;
        }

        /// <summary>
        /// Only readable here; unlike the bounds, range and scale factor, Pitch cannot be set
        /// through this interface.
        /// </summary>
        double Pitch
        {
            get;
        }

        double ScaleFactor
        {
            get; set;
        }

        /// <summary>
        /// These flags and CalibrationChanged are read-only, so callers can only query them.
        /// </summary>
        bool MayScale
        {
            get;
        }

        bool MayDecreaseScale
        {
            get;
        }
        
        bool MayIncreaseScale
        {
            get;
        }

        bool CalibrationChanged
        {
            get;
        }

        void Calibrate(double value);
    }
}
