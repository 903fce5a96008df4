/*
 * A localizable plugin that also exposes a WidgetPackage from the config library.
 */
namespace de.welvavia.config_framework
{
    public interface IWidget : ILocalizablePlugin
    {
        de.welvavia.config_lib.Widget.WidgetPackage Package { get; }
    }
}
