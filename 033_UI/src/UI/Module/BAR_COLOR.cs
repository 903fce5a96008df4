namespace dalnetix.UI.Module
{
    /// <summary>
    /// Bar colors, numbered 0 to 4 from RED to GRAY.
    /// </summary>
    public enum BAR_COLOR
    {
        RED = 0,
        GREEN = 1,
        BLUE = 2,
        YELLOW = 3,
        GRAY = 4
    };
}
