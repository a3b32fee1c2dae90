/*
 * Holds a language's short id and display name with a base-language flag, and picks the short id
 * to start with from a list of languages.
 */
using System.Collections.Generic;
using System.Linq;

namespace SingleFeeder
{
    public class LanguageWrapper
    {
        public string LanguageShort { get; set; }
        public string LanguageLong { get; set; }
        public bool IsBaseLanguage { get; set; }

        /// <summary>
        /// Lists and combo boxes bound to these objects show the long name.
        /// </summary>
        public override string ToString()
        {
            return LanguageLong;
        }
    }

    public static class LanguageWrapperExtensions
    {
        /// <summary>
        /// The base language of the list, else its first language.
        /// </summary>
        public static string GetBaseLanguageShort(this List<LanguageWrapper> languages)
        {
            // For example, [de, en marked as base] gives "en", [de, en] with no base gives "de",
            // and an empty list gives null.
            var baseLanguage = languages.FirstOrDefault(lang => lang.IsBaseLanguage) ?? languages.FirstOrDefault();
            return baseLanguage == null ? null : baseLanguage.LanguageShort;
        }
    }
}
