using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;


namespace TelviTix
{
    /// <summary>
    /// Class Translate
    /// </summary>
    public static class Translate
    {
        /// <summary>
        /// The localization
        /// </summary>
        static XDocument localization = null;

        /// <summary>
        /// The available
        /// </summary>
        static List<string> available;

        /// <summary>
        /// The language code
        /// </summary>
        static string languageCode = "de-DE";
        /// <summary>
        /// The language suffix
        /// </summary>
        static string languageSuffix = "";

        /// <summary>
        /// Gets or sets the custom language suffix.
        /// </summary>
        /// <value>The custom language suffix.</value>
        public static string CustomLanguageSuffix
        {
            get { return languageSuffix; }
            set
            {
                if (languageSuffix != value)
                {
                    languageSuffix = value;
                    // Clearing the cache makes the next lookup reload lang.xml and merge in the
                    // new custom file.
                    localization = null;
                }
            }
        }

        /// <summary>
        /// Gets the available languages.
        /// </summary>
        /// <value>The available languages.</value>
        public static List<string> AvailableLanguages
        {
            get
            {
                if (available == null)
                {
                    available = new List<string>();
                    // LanguageCode accepts only codes in this shared list.
                    available.Add("de-DE");
                    available.Add("en-EN");
                }

                return available;
            }
        }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        public static string LanguageCode
        {
            get { return languageCode; }
            set
            {
                // Codes not in the list are silently ignored, and the previous language stays
                // active.
                if (AvailableLanguages.Contains(value))
                {
                    languageCode = value;
                }
            }
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>String text</returns>
        public static string GetString(string key)
        {
            // Uses the current LanguageCode, which is "de-DE" until it is changed.
            return Translate.GetString(key, Translate.LanguageCode);
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="lang">The language.</param>
        /// <returns>String text</returns>
        public static string GetString(string key, string lang)
        {
            // The merged document is built once and cached until CustomLanguageSuffix changes.
            // "lang.xml" is a relative path, so it resolves against the current working directory.
            // A missing file throws.
            if (localization == null)
            {
                localization = XDocument.Load("lang.xml");

                // A null, empty or whitespace-only suffix means no custom file is merged.
                if (!String.IsNullOrWhiteSpace(languageSuffix))
                {
                    // With suffix "custom", the file read is "lang.custom.xml". If the suffix is
                    // set and this file is missing, the lookup throws.
                    XDocument loc = XDocument.Load(String.Format("lang.{0}.xml", languageSuffix));

                    foreach (XElement setting in loc.Descendants("lang"))
                    {
                        // Check for existing Language Setting Item
                        XElement item = localization.Descendants("lang").Where(x =>
                                        x.Attribute("code").ToString() == setting.Attribute("code").ToString() &&
                                        x.Attribute("id").ToString() == setting.Attribute("id").ToString()).FirstOrDefault();

                        // A custom entry with the same code and id overwrites the base text. Any
                        // other entry is added, so the custom file can also supply new keys.
                        if (item != null)
                        {
                            item.Value = setting.Value;
                        }
                        else
                        {
                            localization.Root.Add(setting);
                        }

                        
                    }
                }
            }

            // Returns null for an unknown key or language. Two entries with the same code and id
            // in the merged document make SingleOrDefault throw.
            string returnString = localization.Descendants("lang").Where(l => (string)l.Attribute("code") == lang && (string)l.Attribute("id") == key).Select(l => l.Value).SingleOrDefault();

            return returnString;
        }
    }
}
