using System.Collections.Generic;
using System.Windows.Controls;
using dalnetix.UI.Shape;

namespace dalnetix.UI.Components.Meter
{
    /// <summary>
    /// The ICircleGauge interface is the main contract of
    /// a circlular gauge.
    /// </summary>
    public interface ICircleGauge : IGauge
    {
        /// <summary>
        /// Gets or sets the circular gauge visual.
        /// </summary>
        CircleSector Circle {
            get; set;
        }

        MovableCircleSector Meter
        {
            get; set;
        }

        /// <summary>
        /// Gets the state icon canvasses.
        /// </summary>
        Canvas[] StateAreaIcons { get; }

        string StateIcon1
        {
            get; set;
        }

        string StateIcon2
        {
            get; set;
        }

        string DatumFormat 
        { 
            get; set; 
        }

        string Unit { 
            get; set; 
        }

        bool BoundLabelsVisible 
        { 
            get; set; 
        }

        bool UsePointer 
        { 
            get; set; 
        }

        /// <summary>
        /// As a byte this threshold is limited to 0..255.
        /// </summary>
        byte BelowPeakThreshold 
        { 
            get; set; 
        }

        bool ScaleStages
        {
            get; set; 
        }

        /// <summary>
        /// Both overloads take params, so a call without arguments passes an empty array rather
        /// than null.
        /// </summary>
        void SetStages(params double[] values);

        void SetStages(params KeyValuePair<double, string>[] values);

        /// <summary>
        /// Returns doubles only, so texts passed through the pair overload are not part of the
        /// result.
        /// </summary>
        double[] GetStages();

        void UpdateStages(params double[] values);
    }
}
