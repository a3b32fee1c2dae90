namespace SF_Interface
{
    /// <summary>
    /// The document that sent paragraphs or spans come from (an id is 0 or less when the document has no such form).
    /// </summary>
    public interface IDocumentParent
    {
        int DOCXDocumentId { get; }
        int FrameMakerDocumentId { get; }
    }
}
