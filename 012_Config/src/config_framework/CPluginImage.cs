using System.Collections.Generic;

namespace de.welvavia.config_framework
{
    /// <summary> The image chosen for an item from one category of the CPluginImageManager; its file is the image's xaml key. </summary>
    public class CPluginImage
    {
        private CPluginImageManager _Manager;
        private string _Category;
        private string _Default;
        private string _File;

        public void Init(CPluginImageManager _manager, string _category, string _defaultFile)
        {
            _Manager = _manager;
            _Category = _category;
            _Default = _defaultFile;
            _File = _defaultFile;
        }

        /// <summary> Chooses an image; none (null or empty) chooses the default. </summary>
        public void SetFile(string _file)
        {
            _File = string.IsNullOrEmpty(_file) ? _Default : _file;
        }

        public string GetFile()
        {
            return _File;
        }

        /// <summary> The images to choose from. </summary>
        public List<CPluginImageItem> GetImages()
        {
            // Before Init there is no manager, and the choice is an empty list rather than null.
            return _Manager != null ? _Manager.GetImages(_Category) : new List<CPluginImageItem>();
        }

        public override string ToString()
        {
            // Falls back to the file key when there is no manager or the manager has no name for
            // the file.
            string _name = _Manager != null ? _Manager.GetName(_Category, _File) : null;
            return _name ?? _File;
        }
    }
}
