/*
 * The contract for a bundle plugin: set it up with items and a language (default "de"), add or
 * remove objects by id, write or import bundles, check whether a type may be exported, and
 * translate keys.
 */
namespace de.welvavia.config_framework
{
    public interface IBundlePlugin
    {
        string Init(object items, string lang = "de");
        int AddObject(object obj, bool up = false, bool down = true);
        void Purge();
        void Manage();
        void RemoveObject(int id);
        void WriteBundle(string name, string Pfad);
        bool Import(string project, string bundle);
        bool isExportAllowed(int type);
        string Translate(string key, string lang = null);
    }
}
