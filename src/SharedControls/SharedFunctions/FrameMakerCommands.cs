using System.IO;

namespace SharedFunctions
{
    public class FrameMakerCommands
    {
        private readonly IDatabaseConnector db;

        public FrameMakerCommands(IDatabaseConnector db)
        {
            this.db = db;
        }

        /// <summary>
        /// Writes the clipboard XML stored with the FrameMaker document into the stream; false when it has none.
        /// </summary>
        public bool GetFramemakerDocumentClipboardXml(int framemakerDocumentId, Stream data)
        {
            var xml = db.ExecuteScalar("SELECT mif_clipboard_xml FROM tbl_framemaker_document WHERE id_framemaker_document = @id",
                new[] { CommandHelper.Param("@id", framemakerDocumentId) }) as byte[];
            if (xml == null)
                return false;
            data.Write(xml, 0, xml.Length);
            return true;
        }
    }
}
