namespace dalnetix.UI.Module.Chart
{
    /// <summary>
    /// Same signature as DelegateOnCurrentValue, but it is a distinct delegate type.
    /// </summary>
    public delegate void DelegateOnDataValue(int layer, DataValue value);
}
