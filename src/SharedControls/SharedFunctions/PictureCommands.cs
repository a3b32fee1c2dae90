/*
 * Reads picture data through the IDatabaseConnector given to the constructor. It gives rows of
 * picture nodes for a tree, preview bytes, the format data of a single picture, and lookup maps
 * from checksum or set to picture ids. It also reads and upserts a CRC32 per file name in
 * tbl_picture_file. GetSharedPictureDirectory builds a folder for each database under the
 * SharedPictureDirectory setting and creates it on disk. The two lookup maps let callers find a
 * picture by content checksum, or by set and language, without a query per item.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SharedFunctions
{
    /// <summary>
    /// These are the keys of each row dictionary from GetAllPictureNodes.
    /// </summary>
    public enum PictureColumn
    {
        Id,
        PictureSetId,
        Name,
        CategoryId
    }

    public class PictureCommands
    {
        private const string SharedPictureDirectorySetting = "SharedPictureDirectory";
        private readonly IDatabaseConnector db;

        public PictureCommands(IDatabaseConnector db)
        {
            this.db = db;
        }

        /// <summary>
        /// One row per picture set that has a picture in the language (every picture when languageShort is null).
        /// </summary>
        public List<Dictionary<Enum, object>> GetAllPictureNodes(string languageShort)
        {
            // The column keys are passed in the same order as the SELECT columns. The query yields
            // one row per picture, not per set, so with a null language a set with pictures in
            // three languages appears three times, sorted by set name.
            return db.ReadRows(@"SELECT p.id_picture, ps.id_picture_set, ps.name, ps.category_id
                FROM tbl_picture_set ps
                INNER JOIN tbl_picture p ON p.picture_set_id = ps.id_picture_set
                WHERE @lang IS NULL OR p.languages_short_id = @lang
                ORDER BY ps.name",
                new[] { CommandHelper.Param("@lang", languageShort) },
                PictureColumn.Id, PictureColumn.PictureSetId, PictureColumn.Name, PictureColumn.CategoryId);
        }

        public MemoryStream GetPreviewPictureData(int id)
        {
            var data = db.ExecuteScalar("SELECT preview FROM tbl_picture WHERE id_picture = @id",
                new[] { CommandHelper.Param("@id", id) }) as byte[];
            // Null comes back both when no picture has the id and when its preview is NULL.
            return data == null ? null : new MemoryStream(data);
        }

        /// <summary>
        /// The directory that the pictures are shared in for this database: the configured one, else one in the temp directory.
        /// </summary>
        public string GetSharedPictureDirectory(Guid databaseId)
        {
            string baseDirectory = db.ScalarString("SELECT value FROM tbl_settings WHERE name = @name",
                CommandHelper.Param("@name", SharedPictureDirectorySetting));
            // A null or empty setting falls back to a SingleFeederPictures folder under the user's
            // temp path.
            if (string.IsNullOrEmpty(baseDirectory))
                baseDirectory = Path.Combine(Path.GetTempPath(), "SingleFeederPictures");
            // Each database gets its own subfolder, named by its id in the hyphenated 36-character
            // Guid form, so databases do not mix files.
            string directory = Path.Combine(baseDirectory, databaseId.ToString());
            // CreateDirectory also creates missing parent folders and does nothing when the folder
            // already exists.
            Directory.CreateDirectory(directory);
            return directory;
        }

        public string GetPictureFileCrc32(string fileName)
        {
            return db.ScalarString("SELECT crc32 FROM tbl_picture_file WHERE filename = @file",
                CommandHelper.Param("@file", fileName));
        }

        public bool RegisterPictureFile(string fileName, string crc32)
        {
            int result = 0;
            // The MySQL upsert depends on a unique key over filename: a second call for the same
            // file overwrites its crc32. The connector's success flag is returned, and the
            // affected-row count in result is not checked.
            return db.ExecuteNonQueryWithParams(
                "INSERT INTO tbl_picture_file (filename, crc32) VALUES (@file, @crc) ON DUPLICATE KEY UPDATE crc32 = @crc",
                new[] { CommandHelper.Param("@file", fileName), CommandHelper.Param("@crc", crc32) }, ref result);
        }

        public string GetPictureNameByPictureSet(int pictureSetId)
        {
            return db.ScalarString("SELECT name FROM tbl_picture_set WHERE id_picture_set = @set",
                CommandHelper.Param("@set", pictureSetId));
        }

        /// <summary>
        /// The picture of the set in the language, -1 when there is none.
        /// </summary>
        public int GetPictureId(int pictureSetId, string shortLang)
        {
            object id = db.ExecuteScalar("SELECT id_picture FROM tbl_picture WHERE picture_set_id = @set AND languages_short_id = @lang",
                new[] { CommandHelper.Param("@set", pictureSetId), CommandHelper.Param("@lang", shortLang) });
            // -1 comes back when there is no row, and also when the driver returns the id as
            // something other than a boxed int.
            return id is int ? (int)id : -1;
        }

        public bool GetPictureFormatData(int pictureId, out bool unsupported, out int width, out int height, out string extension, out string crc32)
        {
            using (DataReaderWrapper reader = db.ExecuteReaderWithParams(
                "SELECT unsupported, width, height, extension, crc32 FROM tbl_picture WHERE id_picture = @id",
                new[] { CommandHelper.Param("@id", pictureId) }))
            {
                if (reader.Read())
                {
                    // unsupported is stored as a signed byte, and any nonzero value counts as
                    // true.
                    unsupported = reader.GetSByte(0) != 0;
                    width = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
                    height = reader.IsDBNull(2) ? 0 : reader.GetInt32(2);
                    extension = reader.IsDBNull(3) ? null : reader.GetString(3);
                    crc32 = reader.IsDBNull(4) ? null : reader.GetString(4);
                    return true;
                }
            }
            // The defaults are set after the using block, so the reader is already disposed. False
            // means no picture has this id.
            unsupported = false;
            width = height = 0;
            extension = crc32 = null;
            return false;
        }

        /// <summary>
        /// Picture id by the CRC32 of its content.
        /// </summary>
        public Dictionary<string, int> GetAllPictureIdsAndCRCs()
        {
            var result = new Dictionary<string, int>();
            using (DataReaderWrapper reader = db.ExecuteReaderWithParams("SELECT crc32, id_picture FROM tbl_picture WHERE crc32 IS NOT NULL", null))
            {
                while (reader.Read())
                {
                    string crc32 = reader.GetString(0);
                    // The first picture read for a checksum wins. The query has no ORDER BY, so
                    // which of several pictures with the same CRC is kept depends on the row order
                    // the server returns.
                    if (!result.ContainsKey(crc32))
                        result.Add(crc32, reader.GetInt32(1));
                }
            }
            return result;
        }

        /// <summary>
        /// For each picture set: its pictures' ids and their languages.
        /// </summary>
        public Dictionary<int, Dictionary<int, string>> GetAllPictureIdsAndLanguages()
        {
            var result = new Dictionary<int, Dictionary<int, string>>();
            using (DataReaderWrapper reader = db.ExecuteReaderWithParams("SELECT picture_set_id, id_picture, languages_short_id FROM tbl_picture", null))
            {
                while (reader.Read())
                {
                    int setId = reader.GetInt32(0);
                    Dictionary<int, string> pictures;
                    // The inner dictionary is created with the first picture of a set, and the
                    // assignment inside Add keeps the reference for the line below.
                    if (!result.TryGetValue(setId, out pictures))
                        result.Add(setId, pictures = new Dictionary<int, string>());
                    // The indexer is used, so a repeated picture id overwrites its language
                    // instead of throwing.
                    pictures[reader.GetInt32(1)] = reader.GetString(2);
                }
            }
            return result;
        }
    }
}
