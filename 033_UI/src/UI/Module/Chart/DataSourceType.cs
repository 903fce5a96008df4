namespace dalnetix.UI.Module.Chart
{
    /// <summary>
    /// Four bar source kinds, numbered 0 to 3 in the order listed.
    /// </summary>
    public enum DataSourceType
    {
        bar_24h = 0,
        bar_7d = 1,
        bar_28d = 2,
        bar_52w = 3
    };
}
