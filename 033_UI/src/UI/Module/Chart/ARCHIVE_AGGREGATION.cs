namespace dalnetix.UI.Module.Chart
{
    /// <summary>
    /// Selects minimum, maximum or average aggregation, numbered 0 to 2.
    /// </summary>
    public enum ARCHIVE_AGGREGATION
    {
        MIN = 0,
        MAX = 1,
        AVERAGE = 2
    };
}
