namespace de.welvavia.config_lib.Widget
{
    /// <summary> The package of a widget plug-in (IWidget.Package); no plug-in in the tree is a widget. </summary>
    public class WidgetPackage
    {
    }
}
