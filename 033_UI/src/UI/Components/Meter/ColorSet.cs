namespace dalnetix.UI.Components.Meter
{
    /// <summary>
    /// A gauge's color set is a configurable list of colors
    /// and series of boundaries.
    ///
    /// Gradient is a color progession where for two consecutive
    /// boundaries a given color at the left one precedes the color
    /// at the right one.
    ///
    /// Signal is a color progession where past a point a switch
    /// from one color to another occurs.
    /// </summary>
    public enum ColorSet : byte
    {
        /// <summary>
        /// Gradient is zero, so a default-initialized ColorSet field selects a gradient.
        /// </summary>
        Gradient = 0,
        Signal = 1,
        InverseSignal = 2
    }
}
