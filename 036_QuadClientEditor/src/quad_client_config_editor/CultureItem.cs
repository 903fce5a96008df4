using System;
using System.Linq;
using dalnetix;
using dalnetix.L10N;

namespace quad_client_config_editor
{
    // A culture of the client (language and country) as an entry of the editor's language list.
    public class CultureItem : IComparable<CultureItem>
    {
        public readonly int ID;
        protected readonly CultureProxy culture;

        public CultureItem(int id, CultureProxy culture)
        {
            ID = id;
            this.culture = culture;
        }

        public string Language { get { return culture.Language; } }
        public string Country { get { return culture.Country; } }
        public string Lang { get { return culture.Lang; } }

        // the available culture of the config's language/country, else the one of its language key, else the default
        public static CultureItem Create(string language, string country, string languageKey)
        {
            CultureProxy cp = CultureProxy.AvailableCultures.FirstOrDefault(c => c.Language == language && c.Country == country)
                ?? CultureProxy.AvailableCultures.FirstOrDefault(c => c.Lang == languageKey) ?? CultureProxy.Default;
            // The item's ID is the chosen culture's ID, even when a fallback culture was used.
            return new CultureItem(cp.ID, cp);
        }

        public override string ToString()
        {
            return CTranslate.translate(culture.LanguageKey) + " (" + CTranslate.translate(culture.CountryKey) + ")";
        }

        public override bool Equals(object obj)
        {
            CultureItem other = obj as CultureItem;
            // Equality and hashing use only the culture's name, so the ID plays no part.
            return (other != null) && (other.culture.Name == culture.Name);
        }

        public override int GetHashCode()
        {
            return culture.Name.GetHashCode();
        }

        public int CompareTo(CultureItem other)
        {
            // Sorting follows the translated display text in the current culture, so the order
            // changes with the UI language. A null argument throws.
            return string.Compare(ToString(), other.ToString(), StringComparison.CurrentCulture);
        }
    }
}
