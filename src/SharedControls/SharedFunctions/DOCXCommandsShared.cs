/*
 * Reads what is stored with a DOCX document: its clipboard HTML, and its link files by name and by
 * content.
 */
using System.Collections.Generic;

namespace SharedFunctions
{
    public class DOCXCommandsShared
    {
        private readonly IDatabaseConnector db;

        public DOCXCommandsShared(IDatabaseConnector db)
        {
            this.db = db;
        }

        /// <summary>
        /// The clipboard HTML stored with the document (its head holds the styles).
        /// </summary>
        public string GetDOCXClipboardHTML(int docxDocumentId)
        {
            // Null when the document has no row or its ClipboardHTML is NULL.
            return db.ScalarString("SELECT ClipboardHTML FROM tbl_docx_document WHERE id_docx_document = @id",
                CommandHelper.Param("@id", docxDocumentId));
        }

        /// <summary>
        /// The files that the clipboard HTML's head links to.
        /// </summary>
        public List<string> GetLinkFilenamesOfDOCXDocument(int docxDocumentId)
        {
            var filenames = new List<string>();
            // The connection stays taken by this reader until the using block disposes it.
            using (DataReaderWrapper reader = db.ExecuteReaderWithParams("SELECT filename FROM tbl_docx_linkfile WHERE docx_document_id = @id",
                new[] { CommandHelper.Param("@id", docxDocumentId) }))
            {
                while (reader.Read())
                    filenames.Add(reader.GetString(0));
            }
            return filenames;
        }

        public byte[] GetDOCXLinkFileData(int docxDocumentId, string filename)
        {
            // Null when the document has no link file of that name or its data is NULL.
            return db.ExecuteScalar("SELECT data FROM tbl_docx_linkfile WHERE docx_document_id = @id AND filename = @file",
                new[] { CommandHelper.Param("@id", docxDocumentId), CommandHelper.Param("@file", filename) }) as byte[];
        }
    }
}
