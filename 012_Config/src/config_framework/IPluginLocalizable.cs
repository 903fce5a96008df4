/*
 * An IPlugin that also exposes a two-dimensional table of localisation keys.
 */
namespace de.welvavia.config_framework
{
    public interface ILocalizablePlugin : IPlugin
    {
        string[,] L10NKeys { get; }
    }
}
