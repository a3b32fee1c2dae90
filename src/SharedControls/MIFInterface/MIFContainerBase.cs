using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using SF_Interface;

namespace MIFInterface
{
    /// <summary>
    /// Hands FrameMaker paragraphs as MIF: the formats of the parent FrameMaker document, taken from its stored clipboard XML
    /// (each child element of the root holds MIF statements, such as its PgfCatalog), then a text flow of the paragraphs.
    /// </summary>
    public abstract class MIFContainerBase
    {
        /// <summary>
        /// The clipboard format that the MIF (UTF-8) is put down as.
        /// </summary>
        public const string ClipboardFormat = "MIF";

        private static Func<int, Stream, bool> getFramemakerDocumentClipboardXml;

        private readonly int frameMakerDocumentId;

        /// <summary>
        /// The delegates as SingleFeeder hands them. The satellite passes null for the object arguments, and its paragraphs
        /// hold no pictures, so only the clipboard XML is used.
        /// </summary>
        public static void SetDatabaseDelegates(object unusedDelegate1, Func<int, Stream, bool> getFramemakerDocumentClipboardXml,
            object unusedDelegate3, object unusedDelegate4,
            Func<Dictionary<string, int>> getAllPictureIdsAndCRCs, Func<Dictionary<int, Dictionary<int, string>>> getAllPictureIdsAndLanguages,
            Func<bool, Guid> getDatabaseId, object unusedDelegate8, object unusedDelegate9)
        {
            MIFContainerBase.getFramemakerDocumentClipboardXml = getFramemakerDocumentClipboardXml;
        }

        protected MIFContainerBase(IDocumentParent parent)
        {
            frameMakerDocumentId = parent == null ? -1 : parent.FrameMakerDocumentId;
        }

        /// <summary>
        /// Only paragraphs of a FrameMaker document are handed as MIF.
        /// </summary>
        public bool HasMIF { get { return frameMakerDocumentId > 0; } }

        public string GetMIF()
        {
            var mif = new StringBuilder("<MIFFile 8.00>\n");
            using (var xml = new MemoryStream())
            {
                if (getFramemakerDocumentClipboardXml(frameMakerDocumentId, xml))
                {
                    xml.Position = 0;
                    foreach (XElement statements in XDocument.Load(xml).Root.Elements())
                    {
                        mif.Append(statements.Value).Append('\n');
                    }
                }
            }
            mif.Append("<TextFlow\n");
            WriteParagraphs(mif);
            mif.Append(">\n");
            return mif.ToString();
        }

        protected abstract void WriteParagraphs(StringBuilder mif);

        /// <summary>
        /// One paragraph: its paragraph format (none when null) and its texts, each with its character format (none when null).
        /// </summary>
        protected static void AppendPara(StringBuilder mif, string pgfTag, IEnumerable<KeyValuePair<string, string>> fontTagsAndTexts)
        {
            mif.Append(" <Para\n");
            if (!string.IsNullOrEmpty(pgfTag))
                mif.AppendFormat("  <PgfTag `{0}'>\n", Escape(pgfTag));
            mif.Append("  <ParaLine\n");
            foreach (var run in fontTagsAndTexts)
            {
                if (run.Key != null)
                    mif.AppendFormat("   <Font <FTag `{0}'>>\n", Escape(run.Key));
                mif.AppendFormat("   <String `{0}'>\n", Escape(run.Value));
                if (run.Key != null)
                    mif.Append("   <Font <FTag `'>>\n");
            }
            mif.Append("  >\n");
            mif.Append(" >\n");
        }

        /// <summary>
        /// Escapes a text for a MIF string.
        /// </summary>
        private static string Escape(string text)
        {
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace(">", "\\>").Replace("'", "\\q").Replace("`", "\\Q").Replace("\t", "\\t");
        }
    }
}
