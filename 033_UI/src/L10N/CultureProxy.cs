/*
 * Describes one culture by language code, optional compatibility code, country and keyboard, and
 * derives localisation keys from the language and country. Instances come either from code or from
 * "culture" elements of an XML file, where each element's position in the file becomes its ID.
 * LoadAvailableCultures fills a static list that AvailableCultures exposes read-only, so it has to
 * run first; GetCurrentCulture scans a file for one match and falls back to a new de-DE culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Collections.ObjectModel;
using System.IO;

namespace dalnetix.L10N
{
	/// <summary>
	/// A thin class to house culture properties.
	/// </summary>
	public sealed class CultureProxy
	{
		/// <summary>
		/// Key prefixes, so language "de" gives the key "#iso.language.de".
		/// </summary>
		private const string CountryKeyPrefix = "#iso.country.";
		private const string LanguageKeyPrefix = "#iso.language.";

        #region Static fields

        /// <summary>
        /// Filled only by LoadAvailableCultures; until then it is null.
        /// </summary>
        private static List<CultureProxy> cultures;
        /// <summary>
        /// Read-only wrapper over cultures, built on the first read after each load.
        /// </summary>
        private static ReadOnlyCollection<CultureProxy> availableCultures;

        #endregion

        #region Data members

        private string country;
        private string countryKey;
        private string language;
        private string languageKey;
        private string lang;

        private string keyboard;

        private int id;

        #endregion

        #region Constructors

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="language">Culture name</param>
        /// <param name="country"></param>
        public CultureProxy(string language, string country) : this(0, language, country)
        {}

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="language">Culture name</param>
        /// <param name="country"></param>
        public CultureProxy(int id, string language, string country)
        {
            this.id = id;
            this.language = language;
            this.country = country;
            this.CreateLocalizationKeys();
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="xml"></param>
        private CultureProxy(int id, XmlReader xml)
        {
            this.id = id;
            this.LoadData(xml);
            // Keys are built only after LoadData has filled the language and country they are made
            // from.
            this.CreateLocalizationKeys();
        }

        #endregion


        #region Static methods

        /// <summary>
        /// Gets an array of cultures supported by the localization framework
        /// </summary>
        public static ReadOnlyCollection<CultureProxy> AvailableCultures
        {
            // Reading this before LoadAvailableCultures has run throws a NullReferenceException,
            // because cultures is still null.
            get
            {
                if(availableCultures == null)
                {
                    availableCultures = cultures.AsReadOnly();
                }

                return availableCultures;
            }
        }

        /// <summary>
        /// Default culture
        /// </summary>
        public static CultureProxy Default => new CultureProxy("de", "DE");

        /// <summary>
        /// Name is language and country joined by a hyphen, so ByCode("de-DE") matches language
        /// "de" with country "DE"; the comparison is ordinal and case sensitive.
        /// </summary>
        public static Func<CultureProxy, bool> ByCode(string code) => (CultureProxy item) => item.Name.Equals(code);
        public static Func<CultureProxy, bool> ByLanguage(string language) => (CultureProxy item) => item.Language.Equals(language);
        /// <summary>
        /// Compares Lang against the argument cut to its first two characters unless it is exactly
        /// two long, so "en-US" becomes "en"; an argument shorter than two characters makes
        /// Substring throw.
        /// </summary>
        public static Func<CultureProxy, bool> ByLang(string lang) => (CultureProxy item) => item.Lang.Equals(lang.Length == 2 ? lang : lang.Substring(0, 2));

        #endregion

        #region Readonly properties

        public string Country => country;
        public string Language => language;
        /// <summary>
        /// Falls back to the language code when no compatibility code was read.
        /// </summary>
        public string Lang => string.IsNullOrEmpty(lang) ? language : lang;
        public string Keyboard => keyboard;

        public string CountryKey => countryKey;

        public string LanguageKey => languageKey;

        public string Name => language + "-" + country;
        public int ID { get => id; }

        #endregion        

        /// <summary>
        /// Gets the culture proxy object from the current settings in the framework config file.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static CultureProxy GetCurrentCulture(string file, string language, string country)
        {
            // A missing file or no match leaves culture null, and the default de-DE culture is
            // returned.
            CultureProxy culture = null;

            if (File.Exists(file))
            {
                using (XmlReader xml = XmlReader.Create(file))
                {
                    culture = CultureProxy.FindCulture(xml, language, country);
                }
            }

            return culture == null ? Default : culture;
        }

        /// <summary>
        /// Load all the cultures supported by the localization framework
        /// </summary>
        /// <param name="file">Path to the file containing the information</param>
        public static void LoadAvailableCultures(string file)
        {
            // Dropping the cached wrapper makes AvailableCultures wrap the list again on its next
            // read.
            if(availableCultures != null)
            {
                availableCultures = null;
            }

            if(File.Exists(file))
            {
                if(cultures == null)
                {
                    cultures = new List<CultureProxy>(24);
                }

                using(XmlReader xml = XmlReader.Create(file))
                {
                    LoadCultures(xml);
                }
            }
            else
            {
                // Without a file, the default de-DE culture is appended to the list.
                if(cultures == null)
                {
                    cultures = new List<CultureProxy>();
                }

                cultures.Add(Default);
            }
        }

        /// <summary>
        /// Finds the specified culture
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        private static CultureProxy FindCulture(XmlReader xml, string language, string country)
        {
            // A null language gives no match, so GetCurrentCulture falls back to the default.
            if(language == null)
            {
                return null;
            }

            // Counting starts at 0 in file order, as in LoadCultures, so a culture gets the same
            // ID from both scans of the same file.
            int i = 0;

            xml.MoveToContent();

            while(xml.Read())
            {
                switch(xml.NodeType)
                {
                    case XmlNodeType.Element:
                        switch(xml.Name)
                        {
                            case "culture":
                                // The subtree reader is limited to this culture element; disposing
                                // it leaves the outer reader on the element's end tag, so the loop
                                // does not revisit the nested language and country elements.
                                using(XmlReader cultureXml = xml.ReadSubtree())
                                {
                                    CultureProxy culture = new CultureProxy(i++, cultureXml);

                                    // Without a country, a match on the language code or the
                                    // compatibility code is enough; with one, language and country
                                    // must both match, or the compatibility code alone. The first
                                    // match in file order wins.
                                    if (string.IsNullOrEmpty(country))
                                    {
                                        if (culture.language == language ||
                                            culture.lang == language)
                                        {
                                            return culture;
                                        }
                                    } 
                                    else
                                    {
                                        if ((culture.language == language && culture.country == country) ||
                                             culture.lang     == language)
                                        {
                                            return culture;
                                        }
                                    }
                                }
                                break;
                        }
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads all the cultures in the specified file
        /// </summary>
        /// <param name="xml"></param>
        private static void LoadCultures(XmlReader xml)
        {
            int i = 0;

            xml.MoveToContent();

            while(xml.Read())
            {
                switch(xml.NodeType)
                {
                    case XmlNodeType.Element:
                        switch(xml.Name)
                        {
                            case "culture":
                                using(XmlReader cultureXml = xml.ReadSubtree())
                                {
                                    CultureProxy culture = new CultureProxy(i++, cultureXml);

                                    cultures.Add(culture);
                                }
                                break;
                        }
                        break;
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Loads data from the specified culture
        /// </summary>
        /// <param name="xml"></param>
        private void LoadData(XmlReader xml)
        {
            // Missing attributes come back from GetAttribute as null and are stored as such;
            // elements other than language, country and keyboard are skipped.
            xml.MoveToContent();

            while(xml.Read())
            {
                switch(xml.NodeType)
                {
                    case XmlNodeType.Element:
                        switch(xml.Name)
                        {
                            case "language":
                                    this.language = xml.GetAttribute("code");
                                    this.lang     = xml.GetAttribute("compatibilityCode");
                                    break;
                            case "country":
                                this.country = xml.GetAttribute("code");
                                break;
                            case "keyboard":
                                this.keyboard = xml.GetAttribute("code");
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Both constructors call this once language and country are set; a null part concatenates
        /// as an empty string.
        /// </summary>
        private void CreateLocalizationKeys()
        {
            this.languageKey = CultureProxy.LanguageKeyPrefix + this.language;
            this.countryKey = CultureProxy.CountryKeyPrefix + this.country;
        }
    }
}
