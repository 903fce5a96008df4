/*
 * Setters through which an implementer receives the HS3 file, the configuration file, the project
 * file and an instance ID as strings.
 */
namespace de.welvavia.config_framework
{
    public interface IProjectHS3
    {
        void SetHS3File(string file);
        void SetConfigurationFile(string file);
        void SetInstanceID(string id);
        void SetProjectFile(string file);
    }
}
