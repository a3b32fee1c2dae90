namespace SingleFeederSatellite
{
    /// <summary>
    /// A paragraph style that a translation set has in a DOCX or FrameMaker document.
    /// </summary>
    public class SearchResultParagraphStyle
    {
        public int TranslationSetId { get; set; }
        public string ParagraphUnique { get; set; }
        public string ParagraphStyleName { get; set; }
        public string ParagraphLatentStyleName { get; set; }
        public string ParagraphDisplayStyleName { get; set; }
        public int DocxDocumentId { get; set; }
        public int FrameMakerDocumentId { get; set; }
        public bool IsNumberedHeading { get; set; }

        /// <summary>
        /// The name that the user knows the style by.
        /// </summary>
        public string GetUserLabel()
        {
            return string.Format("Absatzformat: {0}", ParagraphDisplayStyleName ?? ParagraphLatentStyleName ?? ParagraphStyleName);
        }
    }

    /// <summary>
    /// A character style or a field on a range of a translation's text (the whole text when it has no start).
    /// </summary>
    public class SearchResultSpanStyle
    {
        public int TranslationSetId { get; set; }
        public int? FormatStartIndex { get; set; }
        public int? FormatLength { get; set; }
        public string SpanStyleName { get; set; }
        public string FieldCode { get; set; }
        public string FieldValue { get; set; }
        public int DocxDocumentId { get; set; }
    }
}
