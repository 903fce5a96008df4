namespace dalnetix.Data
{
    /// <summary>
    /// Names single RGB channels and their combinations, numbered 0 to 6.
    /// </summary>
    public enum RGB_COLOR
    {
        RED = 0,
        GREEN = 1,
        BLUE = 2,
        RED_GREEN = 3,
        RED_BLUE = 4,
        GREEN_BLUE = 5,
        RED_GREEN_BLUE = 6,
    }
}
