using System.IO;
using System.Reflection;

namespace dalnetix.Core
{
    /// <summary>
    /// Reads a project's name, version and descriptive fields from one assembly's attributes; every
    /// property queries reflection again on each access, so nothing is cached.
    /// </summary>
    public sealed class ProjectInfo
    {
        /// <summary>
        /// Holds the current project informations
        /// </summary>
        static ProjectInfo currentProject = new ProjectInfo();

        /// <summary>
        /// Represents the project's definition
        /// </summary>
        private Assembly assembly;

        /// <summary>
        /// Creates an instance of <see cref="ProjectInfo"/> class
        /// </summary>
        public ProjectInfo() { assembly = Assembly.GetExecutingAssembly(); }
        /// <summary>
        /// Stored as given with no check; a null assembly makes every property throw when read.
        /// </summary>
        public ProjectInfo(Assembly assembly) { this.assembly = assembly; }

        /// <summary>
        /// Current project information
        /// </summary>
        public static ProjectInfo Current => currentProject;

        /// <summary>
        /// The project's name
        /// </summary>
        public string Name => Title;

        /// <summary>
        /// The project's major version number
        /// </summary>
        public string Version => Release(2);

        /// <summary>
        /// The project's complete version number (release)
        /// </summary>
        public string CompleteVersion => Release(3);

        /// <summary>
        /// The project's full version number (release and revision)
        /// </summary>
        public string FullVersion => Release(4);

        /// <summary>
        /// The project's title
        /// </summary>
        public string Title
        {
            get
            {
                // Only the first matching attribute counts, and attributes on inherited types are
                // not considered.
                var attributes = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);

                if(attributes.Length > 0)
                {
                    var titleAttribute = (AssemblyTitleAttribute) attributes[0];

                    if(string.IsNullOrEmpty(titleAttribute.Title) == false)
                    {
                        return titleAttribute.Title;
                    }
                }

                return Path.GetFileNameWithoutExtension(assembly.CodeBase);
            }
        }

        /// <summary>
        /// Returns a specified  number of fiels from the attribute value. Min: 0 | Max: 4
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        public string Release(int fields)
        {
            int fieldsNum = fields < 0 ? 0 : fields > 4 ? 4 : fields;

            return assembly.GetName().Version.ToString(fieldsNum);
        }

        public string CustomVersion
        {
            get
            {
                AssemblyName currentAssemblyInfo = assembly.GetName();
                return string.Format("{0}.{1}.{2:D4}{3:D2}", currentAssemblyInfo.Version.Major, currentAssemblyInfo.Version.Minor, currentAssemblyInfo.Version.Build,
                    currentAssemblyInfo.Version.Revision);
            }
        }

        public string InfoVersion
        {
            get
            {
                var versionAttributes = assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);

                // Without an informational version attribute this falls back to Version, i.e.
                // "major.minor".
                return versionAttributes.Length > 0 ? ((AssemblyInformationalVersionAttribute)versionAttributes[0]).InformationalVersion : Version;
            }
        }

        /// <summary>
        /// The project's short name
        /// </summary>
        public string AssemblyName => assembly.GetName().Name;

        /// <summary>
        /// The project's description
        /// </summary>
        public string Description
        {
            get
            {
                var attributes = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

                if(attributes.Length > 0)
                {
                    var descriptionAttribute = (AssemblyDescriptionAttribute) attributes[0];

                    return descriptionAttribute.Description;
                }
                
                // Empty only when the attribute is missing; a present attribute's value is
                // returned as is.
                return string.Empty;
            }
        }

        /// <summary>
        /// The project's product
        /// </summary>
        public string Product
        {
            get
            {
                var attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);

                if(attributes.Length > 0)
                {
                    var productAttribute = (AssemblyProductAttribute) attributes[0];

                    return productAttribute.Product;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The project's company
        /// </summary>
        public string Company
        {
            get
            {
                var attributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);

                if(attributes.Length > 0)
                {
                    var companyAttribute = (AssemblyCompanyAttribute) attributes[0];

                    return companyAttribute.Company;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The project's copyright
        /// </summary>
        public string Copyright
        {
            get
            {
                var attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

                if(attributes.Length > 0)
                {
                    var copyrightAttribute = (AssemblyCopyrightAttribute) attributes[0];

                    return copyrightAttribute.Copyright;
                }
                    
                return string.Empty;
            }
        }
    }
}
