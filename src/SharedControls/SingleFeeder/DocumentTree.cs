namespace SingleFeeder
{
    /// <summary>
    /// The tree that a document (tbl_document.tree) or a category (tbl_category.tree) belongs to.
    /// </summary>
    public enum DocumentTree
    {
        Documents = 1,
        Pictures = 2
    }
}
