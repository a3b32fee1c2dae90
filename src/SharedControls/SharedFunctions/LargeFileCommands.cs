/*
 * Reads large stored originals into a caller's stream: a FrameMaker document's original MIF, or a
 * picture's original or preview. Each read first checks that the connection still reports the
 * database id given at construction.
 */
using System;
using System.IO;

namespace SharedFunctions
{
    /// <summary>
    /// Reads the original files of a database; refuses when the connection now points at another database.
    /// </summary>
    public class LargeFileCommands
    {
        private readonly IDatabaseConnector db;
        private readonly Guid databaseId;

        public LargeFileCommands(IDatabaseConnector db, Guid databaseId)
        {
            this.db = db;
            this.databaseId = databaseId;
        }

        /// <summary>
        /// Returns false and writes nothing when the document has no row or its mif_original is
        /// NULL.
        /// </summary>
        public bool GetFramemakerOriginalMIF(int framemakerDocumentId, Stream stream)
        {
            CheckDatabase();
            return Write(db.ExecuteScalar("SELECT mif_original FROM tbl_framemaker_document WHERE id_framemaker_document = @id",
                new[] { CommandHelper.Param("@id", framemakerDocumentId) }) as byte[], stream);
        }

        /// <summary>
        /// Writes the picture's original, or with fallback its preview when it has no original.
        /// </summary>
        public void GetOriginalPictureData(int pictureId, bool fallback, Stream stream)
        {
            CheckDatabase();
            var values = new object[2];
            using (DataReaderWrapper reader = db.ExecuteReaderWithParams("SELECT original, preview FROM tbl_picture WHERE id_picture = @id",
                new[] { CommandHelper.Param("@id", pictureId) }))
            {
                // Without a row both values stay null, so nothing is written.
                if (reader.Read())
                    reader.GetValues(values);
            }
            // Example: with original NULL and a preview present, the preview is written only when
            // fallback is true; otherwise the stream stays empty, and the method returns nothing
            // to tell the caller.
            Write((values[0] as byte[]) ?? (fallback ? values[1] as byte[] : null), stream);
        }

        private void CheckDatabase()
        {
            // Calls GetDatabaseId with its default argument; on a mismatch nothing is read.
            if (db.GetDatabaseId() != databaseId)
                throw new InvalidOperationException("The connection points at another database than the one the file was asked of.");
        }

        private static bool Write(byte[] data, Stream stream)
        {
            if (data == null)
                return false;
            stream.Write(data, 0, data.Length);
            return true;
        }
    }
}
