/*
 * Holds the data of a document that contains search hits, along with the Highlight and Ignore
 * flags that the result list works with; ToString returns Name so that a list shows it as text.
 */
using SF_Interface;
using SingleFeeder;

namespace SingleFeederSatellite
{
    public enum IgnoreMode
    {
        Ignore,
        Include
    }

    /// <summary>
    /// A document that holds found texts.
    /// </summary>
    public class DocumentSearchResult : IDocumentParent
    {
        public int DocumentId { get; set; }
        public string Name { get; set; }
        public DocumentTree Tree { get; set; }
        public int FrameMakerDocumentId { get; set; }
        public int DOCXDocumentId { get; set; }
        public bool HasExternalDocument { get; set; }
        public int[] ContainedSpanIds { get; set; }
        public bool Highlight { get; set; }
        public bool Ignore { get; set; }

        /// <summary>
        /// Used as the display text when the item has no template.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
