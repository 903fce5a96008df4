namespace dalnetix.UI.Module.Chart
{
    /// <summary>
    /// Callback type taking a layer number and a DataSet.
    /// </summary>
    public delegate void DelegateOnData(int layer, DataSet dataset);
}
