namespace dalnetix.Data
{
    /// <summary>
    /// Choice between R_100 and R_255, numbered 0 and 1.
    /// </summary>
    public enum RGB_RANGE
    {
        R_100 = 0,
        R_255 = 1
    }
}
