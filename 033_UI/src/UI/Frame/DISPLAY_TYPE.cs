namespace dalnetix.UI.Frame
{
    /// <summary>
    /// Display kinds numbered from 1, so the default value 0 matches no member.
    /// </summary>
    public enum DISPLAY_TYPE
    {
        dtSingle = 1,
        dtDouble = 2,
        dtTriple = 3
    };
}
