using System;
using System.Linq;
using dalnetix;
using dalnetix.L10N;

namespace quad_client_config_editor
{
    // A keyboard layout of the client: one entry per language of the available cultures.
    public class KeyboardItem : CultureItem
    {
        public KeyboardItem(int id, CultureProxy culture) : base(id, culture)
        {
        }

        // the first available culture of that language key, else the default
        public static KeyboardItem Create(string lang)
        {
            CultureProxy cp = CultureProxy.AvailableCultures.FirstOrDefault(c => c.Lang == lang) ?? CultureProxy.Default;
            return new KeyboardItem(cp.ID, cp);
        }

        /// <summary>
        /// Matches by language only, ignoring the country.
        /// </summary>
        public static Predicate<KeyboardItem> ByLanguage(string language)
        {
            return item => item.Language == language;
        }

        /// <summary>
        /// Only the language is shown. Equality still comes from the culture's name, so two
        /// countries of one language are distinct items with the same text.
        /// </summary>
        public override string ToString()
        {
            return CTranslate.translate(culture.LanguageKey);
        }
    }
}
