namespace dalnetix.UI.Components.Meter
{
    /// <summary>
    /// Calibration indicates whether the gauge's boundaries are fixed
    /// or adaptively adjusted calibration in response to the
    /// measured values.
    /// </summary>
    public enum CalibrationMode : byte
    {
        /// <summary>
        /// Static keeps the boundaries fixed; the other modes adapt them to measured values.
        /// </summary>
        Static = 0,
        Dynamic = 1,
        Oscillating = 2,
        Gradual = 3
    }
}
