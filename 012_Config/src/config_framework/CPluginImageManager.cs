/*
 * Builds an image catalogue for one plugin as soon as it is constructed. Each immediate
 * subdirectory of the base path becomes a category named after the directory, and each .png in it
 * becomes a CPluginImageItem. That item holds the file path as its preview, a key made by swapping
 * .png for .xaml, and a translated display name. Lookups go by category and xaml key. Translate
 * can later replace the display names using a different key prefix. Read errors are logged through
 * CQConfig.FW.LogError rather than thrown, and a failure in one subdirectory does not stop the
 * others from being read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using de.welvavia.config_lib;

namespace de.welvavia.config_framework
{
    public class CPluginImageManager
    {
        private String _PluginID = String.Empty;
        private String _BasePath = String.Empty;
        /// <summary>
        /// Keyed by directory name only, not full path, using the default case-sensitive string
        /// comparer. Each list keeps the order in which Directory.GetFiles returned the files.
        /// </summary>
        private Dictionary<string, List<CPluginImageItem>> _Categories = new Dictionary<string, List<CPluginImageItem>>();

        public string BasePath
        {
            get
            {
                return _BasePath;
            }
        }

        public CPluginImageManager(String _pluginID, String _basePath)
        {
            _PluginID = _pluginID;
            _BasePath = _basePath;
            ReadDirectories();
        }

        private void ReadDirectories()
        {
            try
            {
                // A missing base path leaves the catalogue empty and logs nothing.
                if (Directory.Exists(_BasePath))
                {
                    String[] _directories = Directory.GetDirectories(_BasePath);
                    for (int i = 0; i < _directories.Length; i++)
                    {
                        // Only one level deep: files directly in the base path and folders nested
                        // further down are ignored.
                        ReadDirectory(_directories[i]);
                    }
                }
            }
            catch (Exception e)
            {
                CQConfig.FW.LogError(e.Message);
            }
        }

        private void ReadDirectory(String _path)
        {
            try
            {
                DirectoryInfo _directoryInfo = new DirectoryInfo(_path);
                String[] _files = Directory.GetFiles(_path);
                for (int i = 0; i < _files.Length; i++)
                {
                    // The extension is lowercased first, so ".PNG" is accepted too.
                    if (Path.GetExtension(_files[i]).ToLower().CompareTo(".png") == 0)
                    {
                        String _fileName = Path.GetFileName(_files[i]);
                        // Removes the last four characters by length, so "Lamp.PNG" gives "Lamp"
                        // and the key "Lamp.xaml".
                        String _rawName = _fileName.Substring(0, _fileName.Length - ".png".Length);
                        String _xaml = _rawName + ".xaml";

                        // For plugin "P" and directory "icons", the file lamp.png gives
                        // "#P.icons.lamp.xaml". The translated result becomes the item's Name.
                        String _l10nKey = "#" + _PluginID + "." + _directoryInfo.Name + "." + _xaml;
                        _l10nKey = CQConfig.FW.Translate(_l10nKey);

                        CPluginImageItem _pluginImage = new CPluginImageItem(_files[i], _l10nKey, _xaml);

                        // A category is created only when its first .png is found, so a directory
                        // with no .png files never appears and Contains returns false for it.
                        if (!_Categories.ContainsKey(_directoryInfo.Name))
                        {
                            _Categories.Add(_directoryInfo.Name, new List<CPluginImageItem>());
                        }
                        _Categories[_directoryInfo.Name].Add(_pluginImage);
                    }
                }
            }
            catch (Exception e)
            {
                CQConfig.FW.LogError(e.Message);
            }
        }

        public bool Contains(String _categorie, String _xamlKey)
        {
            if (_Categories.ContainsKey(_categorie))
            {
                for (int i = 0; i < _Categories[_categorie].Count; i++)
                {
                    // Matches the full key including its ".xaml" suffix, such as "lamp.xaml".
                    if (_Categories[_categorie][i].Xaml.CompareTo(_xamlKey) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null for an unknown category or key. If more than one item has the key, the
        /// first one in list order wins.
        /// </summary>
        public String GetName(String _categorie, String _xamlKey)
        {
            if (this.Contains(_categorie, _xamlKey))
            {
                for (int i = 0; i < _Categories[_categorie].Count; i++)
                {
                    if (_Categories[_categorie][i].Xaml.CompareTo(_xamlKey) == 0)
                    {
                        return _Categories[_categorie][i].Name;
                    }
                }
            }
            return null;
        }

        public List<CPluginImageItem> GetImages(String _categorie)
        {
            // Gives a new list each call, so adding to or removing from it does not change the
            // catalogue, but the items inside are the same objects.
            List<CPluginImageItem> _result = new List<CPluginImageItem>();
            if (_Categories.ContainsKey(_categorie))
            {
                for (int i = 0; i < _Categories[_categorie].Count; i++)
                {
                    _result.Add(_Categories[_categorie][i]);
                }
            }
            return _result;
        }

        public void Translate(string category, string prefix)
        {
            // The default pattern removes ".xaml", so "lamp.xaml" with prefix "X." is looked up as
            // "#X.lamp".
            this.Translate(category, prefix, "(.*)(\\.xaml)", "$1");
        }

        public void Translate(string category, string prefix, string pattern, string substitution)
        {
            if (_Categories.ContainsKey(category))
            {
                var items = _Categories[category];

                Regex regex = null;
                // With a null pattern the xaml key is used unchanged after the prefix.
                if (pattern != null)
                {
                    regex = new Regex(pattern, RegexOptions.Compiled);
                }

                foreach (var item in items)
                {
                    var key = item.Xaml;
                    if (regex != null)
                    {
                        key = regex.Replace(key, substitution);
                    }
                    var l10nKey = "#" + prefix + key;
                    // Overwrites the name set during the directory scan. An unknown category
                    // leaves every name as it was.
                    item.Name = CQConfig.FW.Translate(l10nKey);
                }
            }
        }
    }

    /// <summary>
    /// One catalogue entry: Xaml is the lookup key, Preview the .png file path, and Name the
    /// display text, which Translate may rewrite.
    /// </summary>
    public class CPluginImageItem
    {
        public String Xaml = String.Empty;
        public String Preview = String.Empty;
        public String Name = String.Empty;

        public CPluginImageItem(String _fullPath, String _name, String _xamlKey)
        {
            Xaml = _xamlKey;
            Preview = _fullPath;
            Name = _name;
        }
    }
}
