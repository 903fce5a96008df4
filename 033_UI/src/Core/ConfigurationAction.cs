/*
 * Configuration actions stored in a byte; Apply equals Store and Abort equals Reload, so each pair
 * compares equal.
 */
namespace dalnetix.Core
{
    public enum ConfigurationAction : byte
    {
        None = 0,
        Load = 1,
        Store = 2,
        Reload = 3,
        Reset = 4,
        Apply = Store,
        Abort = Reload,
        Clear = 5
    }
}
