using System;
using System.Collections.Generic;
using System.Linq;

namespace SingleFeederSatellite
{
    /// <summary>
    /// A paragraph of a document, in parts.
    /// </summary>
    public class ParagraphSearchResult
    {
        public bool IsMIF { get; set; }
        public DocumentSearchResult Parent { get; set; }
        public string ParagraphUnique { get; set; }
        public List<ParagraphSearchResultPart> Parts { get; set; }
        public bool IsNumberedHeading { get; set; }
        public int ParaNum { get; set; }
        public string StyleName { get; set; }
        public string LatentStyleName { get; set; }
        public string DisplayStyleName { get; set; }
        /// <summary>The number of the paragraph among those that hold the searched text.</summary>
        public int HighlightIndex { get; set; }
    }

    /// <summary>
    /// A piece of a paragraph's text with its character style or field.
    /// </summary>
    public class ParagraphSearchResultPart
    {
        public string Text { get; set; }
        public int Pos { get; set; }
        public bool IsSearchSpan { get; set; }
        public int SpanId { get; set; }
        public bool IsNotFound { get; set; }
        public int TranslationSetId { get; set; }
        public string StyleName { get; set; }
        public string FieldCode { get; set; }
        public string FieldValue { get; set; }

        /// <summary>
        /// Splits the text by the ranges of the styles into styled and unstyled parts, numbered on from pos.
        /// A range that overlaps an earlier one is cut, one outside the text dropped.
        /// </summary>
        public static List<ParagraphSearchResultPart> ListFromSpanStyle(List<SearchResultSpanStyle> spanStyles, string text, ref int pos)
        {
            var parts = new List<ParagraphSearchResultPart>();
            text = text ?? string.Empty;
            int index = 0;
            foreach (var style in spanStyles.OrderBy(style => style.FormatStartIndex ?? 0))
            {
                int styleStart = style.FormatStartIndex ?? 0;
                int start = Math.Min(Math.Max(styleStart, index), text.Length);
                int end = style.FormatLength == null ? text.Length : Math.Min(styleStart + style.FormatLength.Value, text.Length);
                if (end <= start)
                    continue;
                if (start > index)
                    parts.Add(new ParagraphSearchResultPart { Text = text.Substring(index, start - index), Pos = ++pos });
                parts.Add(new ParagraphSearchResultPart
                {
                    Text = text.Substring(start, end - start),
                    Pos = ++pos,
                    TranslationSetId = style.TranslationSetId,
                    StyleName = style.SpanStyleName,
                    FieldCode = style.FieldCode,
                    FieldValue = style.FieldValue
                });
                index = end;
            }
            if (index < text.Length || parts.Count == 0)
                parts.Add(new ParagraphSearchResultPart { Text = text.Substring(index), Pos = ++pos });
            return parts;
        }

        /// <summary>
        /// The parts of the result's output text, by the span styles of one of its translation sets.
        /// </summary>
        public static List<ParagraphSearchResultPart> ListFromSpanStyle(List<SearchResultSpanStyle> spanStyles, SearchResult searchResult)
        {
            bool notFound = false;
            string text = searchResult.GetOutputText(ref notFound);
            int pos = 0;
            var parts = ListFromSpanStyle(spanStyles, text, ref pos);
            foreach (var part in parts)
            {
                part.SpanId = searchResult.SpanId;
                part.TranslationSetId = spanStyles[0].TranslationSetId;
                part.IsNotFound = notFound;
            }
            return parts;
        }
    }

    /// <summary>
    /// Orders paragraphs as they stand in their document.
    /// </summary>
    public class ParagraphSearchResultComparer : IComparer<ParagraphSearchResult>
    {
        public int Compare(ParagraphSearchResult x, ParagraphSearchResult y)
        {
            return x.ParaNum.CompareTo(y.ParaNum);
        }
    }
}
