namespace dalnetix
{
    /// <summary>
    /// Shape kinds; NORMAL is an alias of RECTANGLE, both with value 0.
    /// </summary>
    public enum SHAPE_TYPE
    {
        RECTANGLE = 0,
        NORMAL = RECTANGLE,
        CIRCLE = 1,
        ELLIPSE = 2,
        BORDER = 3
    };
}
