using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using SingleFeeder;

namespace SingleFeederSatellite
{
    public enum SearchCombination
    {
        Exact,
        And,
        Or
    }

    public class SearchArguments
    {
        public string Text { get; set; }
        public SearchCombination Combination { get; set; }
    }

    /// <summary>
    /// A text of the search language with its translation in the output language, as buffered in Texts.txt.
    /// </summary>
    public class SearchResult
    {
        private static readonly Regex WhiteSpace = new Regex(@"\s+");

        /// <summary>
        /// The last search text, the separators it was normalised with, and its normalised form: Search runs once per buffered text.
        /// </summary>
        private static Tuple<string, List<string>, string> lastSearch = Tuple.Create<string, List<string>, string>(null, null, null);

        /// <summary>
        /// The entry shown when a search finds nothing.
        /// </summary>
        public static readonly SearchResult Empty = new SearchResult { SpanId = 0, Text = SharedTextResources.Satellite_NoResults };

        /// <summary>
        /// True when the output language is not the search language.
        /// </summary>
        public static bool OtherOutputLanguage { get; set; }

        public int SpanId { get; set; }
        public string Text { get; set; }
        /// <summary>The normalised text that is searched.</summary>
        public string SearchText { get; set; }
        public List<int> TranslationSetIds { get; set; } = new List<int>();
        public List<int> StatusIds { get; set; } = new List<int>();
        public int SpanIdOutputLanguage { get; set; }
        public string TextOutputLanguage { get; set; }
        public List<SearchResultParagraphStyle> ParagraphStyles { get; set; } = new List<SearchResultParagraphStyle>();

        /// <summary>The span styles by translation set.</summary>
        [XmlIgnore]
        public Dictionary<int, List<SearchResultSpanStyle>> SpanStyles { get; set; } = new Dictionary<int, List<SearchResultSpanStyle>>();

        /// <summary>The span styles as Texts.txt holds them.</summary>
        [XmlArray("SpanStyles")]
        public SearchResultSpanStyle[] SpanStyleList
        {
            get { return SpanStyles.SelectMany(pair => pair.Value).ToArray(); }
            set { SpanStyles = value.GroupBy(style => style.TranslationSetId).ToDictionary(group => group.Key, group => group.ToList()); }
        }

        [XmlIgnore]
        public List<DocumentSearchResult> Documents { get; set; }

        /// <summary>
        /// The result has documents, and all of them are ignored.
        /// </summary>
        public bool Ignore
        {
            get { return Documents != null && Documents.Count > 0 && Documents.All(doc => doc.Ignore); }
        }

        public string OutputText
        {
            get
            {
                bool notFound = false;
                return GetOutputText(ref notFound);
            }
        }

        /// <summary>
        /// The text in the output language; without a translation the text of the search language, with notFound set.
        /// </summary>
        public string GetOutputText(ref bool notFound)
        {
            if (!OtherOutputLanguage)
                return Text;
            if (TextOutputLanguage == null)
            {
                notFound = true;
                return Text;
            }
            return TextOutputLanguage;
        }

        /// <summary>
        /// Lower case, the search language's separators dropped, white space collapsed.
        /// </summary>
        public static string NormalizeText(string text)
        {
            var normalized = new StringBuilder((text ?? string.Empty).ToLowerInvariant());
            foreach (string seperator in SeperationTester.Seperators)
            {
                normalized.Replace(seperator, " ");
            }
            return WhiteSpace.Replace(normalized.ToString(), " ").Trim();
        }

        /// <summary>
        /// Exact: the normalised search text as a whole; And: each of its words; Or: any of its words.
        /// </summary>
        public bool Search(string search, SearchCombination combination)
        {
            var last = lastSearch;
            var seperators = SeperationTester.Seperators;
            if (last.Item1 != search || last.Item2 != seperators)
                lastSearch = last = Tuple.Create(search, seperators, NormalizeText(search));
            string normalized = last.Item3;
            if (normalized.Length == 0)
                return false;
            if (combination == SearchCombination.Exact)
                return SearchText.Contains(normalized);
            string[] words = normalized.Split(' ');
            return combination == SearchCombination.And ? words.All(SearchText.Contains) : words.Any(SearchText.Contains);
        }
    }

    /// <summary>
    /// Puts a text equal to the search first, then the texts closest to it in length.
    /// </summary>
    public class SearchResultComparer : IComparer<SearchResult>
    {
        private readonly string search;

        public SearchResultComparer(string search)
        {
            this.search = SearchResult.NormalizeText(search);
        }

        public int Compare(SearchResult x, SearchResult y)
        {
            bool xEqual = x.SearchText == search;
            if (xEqual != (y.SearchText == search))
                return xEqual ? -1 : 1;
            int byLength = Math.Abs(x.SearchText.Length - search.Length).CompareTo(Math.Abs(y.SearchText.Length - search.Length));
            return byLength != 0 ? byLength : x.SpanId.CompareTo(y.SpanId);
        }
    }
}
