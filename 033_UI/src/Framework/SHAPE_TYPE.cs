namespace dalnetix
{
    public enum SHAPE_TYPE
    {
        RECTANGLE = 0,
        CIRCLE = 1,
        ELLIPSE = 2,
        BORDER = 3
    };
}
