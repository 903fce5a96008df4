using de.welvavia.config_framework;

namespace de.welvavia.config_lib
{
    /// <summary>
    /// Translation of "#key" texts for the program's plug-ins (the bundle plug-in): the program's texts are those of
    /// CQConfig.FW (one table, in the program's language Lang); a key asked in another language stays the key.
    /// </summary>
    public class CTranslate
    {
        private static CTranslate _Instance = new CTranslate();

        public static CTranslate Instance
        {
            get { return _Instance; }
        }

        /// <summary> The program's language ("de", "en" ...), the language of CQConfig.FW.Texts. </summary>
        public string Lang { get; set; } = "de";

        public string Translate(string _key, string _lang = null)
        {
            return _lang == null || _lang == Lang ? CQConfig.FW.Translate(_key) : _key;
        }
    }
}
