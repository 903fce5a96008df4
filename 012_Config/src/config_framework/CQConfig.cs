using System;
using System.Collections.Generic;

namespace de.welvavia.config_framework
{
    /// <summary>
    /// The framework's side of the configuration program, one for all plug-ins (FW): translation of "#key" texts,
    /// the error log and the project's objects. The program fills Texts and Objects before it calls the plug-ins.
    /// </summary>
    public class CQConfig
    {
        /// <summary>
        /// Created once when the type loads. Every plug-in shares its texts and objects.
        /// </summary>
        private static CQConfig _FW = new CQConfig();
        private Dictionary<string, string> _Texts = new Dictionary<string, string>();
        private Dictionary<int, CHsBase> _Objects = new Dictionary<int, CHsBase>();

        public static CQConfig FW
        {
            get { return _FW; }
        }

        /// <summary> key ("#...") -> text in the program's language. </summary>
        public Dictionary<string, string> Texts
        {
            get { return _Texts; }
        }

        /// <summary> The project's objects by ID. </summary>
        public Dictionary<int, CHsBase> Objects
        {
            get { return _Objects; }
        }

        /// <summary> A "#key" becomes its text; an unknown key and any other string stay as they are. </summary>
        public string Translate(string _key)
        {
            string _text;
            // Only keys starting with "#" are looked up, and the "#" is part of the dictionary
            // key. A null key comes back as null.
            if (_key != null && _key.StartsWith("#") && _Texts.TryGetValue(_key, out _text))
                return _text;
            return _key;
        }

        public void LogError(string _msg)
        {
            de.welvavia.config_lib.CLog.Error.Log(_msg);
        }

        /// <summary> The project object with this ID, null if there is none. </summary>
        public CHsBase GetObject(int _id)
        {
            CHsBase _item;
            // An unknown ID, including 0 for no link, gives null unless the program registered an
            // object under it.
            return _Objects.TryGetValue(_id, out _item) ? _item : null;
        }
    }
}
