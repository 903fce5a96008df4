namespace dalnetix.UI.Module
{
    /// <summary>
    /// Layout choice among single, first, second or both layers, numbered 0 to 3.
    /// </summary>
    public enum LAYOUT_TYPE
    {
        LAYER_SINGLE = 0,
        LAYER_1 = 1,
        LAYER_2 = 2,
        LAYER_BOTH = 3
    };
}
