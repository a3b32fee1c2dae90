/*
 * Reads the editable languages, sorted by long name, and marks the one the settings name as the
 * base language.
 */
using System.Collections.Generic;
using SingleFeeder;

namespace SharedFunctions
{
    public class LanguageCommandsShared
    {
        private readonly IDatabaseConnector db;

        public LanguageCommandsShared(IDatabaseConnector db)
        {
            this.db = db;
        }

        /// <summary>
        /// The languages open for editing; the base language is marked.
        /// </summary>
        public List<LanguageWrapper> GetAllLanguages()
        {
            var languages = new List<LanguageWrapper>();
            // The third column compares each short id with the BaseLanguage setting: 1 for a
            // match, 0 otherwise, and NULL when the setting has no row.
            using (DataReaderWrapper reader = db.ExecuteReaderWithParams(
                @"SELECT short_id, name, short_id = (SELECT value FROM tbl_settings WHERE name = 'BaseLanguage')
                FROM tbl_languages WHERE editable = 1 ORDER BY name", null))
            {
                while (reader.Read())
                {
                    // The NULL check comes first, so a missing setting marks no language as the
                    // base.
                    languages.Add(new LanguageWrapper
                    {
                        LanguageShort = reader.GetString(0),
                        LanguageLong = reader.GetString(1),
                        IsBaseLanguage = !reader.IsDBNull(2) && reader.GetInt32(2) == 1
                    });
                }
            }
            return languages;
        }
    }
}
