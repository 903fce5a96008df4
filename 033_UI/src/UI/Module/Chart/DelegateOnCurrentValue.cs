namespace dalnetix.UI.Module.Chart
{
    /// <summary>
    /// Callback type taking a layer number and a DataValue.
    /// </summary>
    public delegate void DelegateOnCurrentValue(int layer, DataValue value);
}
