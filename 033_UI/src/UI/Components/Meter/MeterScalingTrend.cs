namespace dalnetix.UI.Components.Meter
{
    /// <summary>
    /// Scaling trend decribes the course in which a gauge is to be
    /// calibrated.
    ///
    /// Constant trend keeps the calibration unaffected by the value.
    ///
    /// Degression trend lets the calibration proceed decreasingly.
    ///
    /// Progression trend lets the calibration proceed increasingly.
    /// </summary>
    public enum MeterScalingTrend : byte
    {
        /// <summary>
        /// Constant is zero, so a default value leaves calibration unaffected by measured values.
        /// </summary>
        Constant = 0,
        Degression = 1,
        Progression = 2,
    }
}
