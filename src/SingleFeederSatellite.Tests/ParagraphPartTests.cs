/*
 * Checks how ListFromSpanStyle cuts a paragraph's text into parts by its span styles and fields.
 * It also checks that a SearchResult keeps its paragraph and span styles through an XmlSerializer
 * round trip.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace SingleFeederSatellite.Tests
{
    public class ParagraphPartTests
    {
        /// <summary>
        /// Two styles of translation set 7, listed out of text order: a character format over
        /// "pump" (start 14, length 4) and a field over "Switch" (start 0, length 6).
        /// </summary>
        private static List<SearchResultSpanStyle> Styles()
        {
            return new List<SearchResultSpanStyle>
            {
                new SearchResultSpanStyle { TranslationSetId = 7, FormatStartIndex = 14, FormatLength = 4, SpanStyleName = "Emphasis", DocxDocumentId = 3 },
                new SearchResultSpanStyle { TranslationSetId = 7, FormatStartIndex = 0, FormatLength = 6, FieldCode = "DOCPROPERTY Verb", FieldValue = "Switch", DocxDocumentId = 3 }
            };
        }

        [Fact]
        public void SplitsTheTextByItsFormatsAndFields()
        {
            int pos = 2;
            // pos is the running part number: starting from 2, the four parts get 3 to 6, and pos
            // is left at the last one given.
            var parts = ParagraphSearchResultPart.ListFromSpanStyle(Styles(), "Switch on the pump.", ref pos);

            // The text between and after the styled ranges becomes parts of its own with no style
            // name.
            Assert.Equal(new[] { "Switch", " on the ", "pump", "." }, parts.Select(part => part.Text));
            Assert.Equal(new[] { 3, 4, 5, 6 }, parts.Select(part => part.Pos));
            Assert.Equal(new[] { null, null, "Emphasis", null }, parts.Select(part => part.StyleName));
            Assert.Equal("DOCPROPERTY Verb", parts[0].FieldCode);
            Assert.Equal("Switch", parts[0].FieldValue);
            Assert.Equal(6, pos);
        }

        [Fact]
        public void CutsOverlappingRangesAndDropsThoseOutsideTheText()
        {
            int pos = 0;
            var styles = new List<SearchResultSpanStyle>
            {
                new SearchResultSpanStyle { FormatStartIndex = 0, FormatLength = 4, SpanStyleName = "A" },
                new SearchResultSpanStyle { FormatStartIndex = 2, FormatLength = 4, SpanStyleName = "B" },
                new SearchResultSpanStyle { FormatStartIndex = 40, FormatLength = 2, SpanStyleName = "C" }
            };

            var parts = ParagraphSearchResultPart.ListFromSpanStyle(styles, "abcdefgh", ref pos);

            // B overlaps A from index 2, so it keeps only "ef", from where A ends at 4. C starts
            // past the eight characters and yields nothing, and the rest, "gh", is unstyled.
            Assert.Equal(new[] { "abcd", "ef", "gh" }, parts.Select(part => part.Text));
            Assert.Equal(new[] { "A", "B", null }, parts.Select(part => part.StyleName));
        }

        [Fact]
        public void BufferedResultKeepsItsSpanStylesAndStaysSendable()
        {
            // This is static, so it holds for the restored result too. It makes OutputText give
            // TextOutputLanguage rather than Text, as the assert below expects.
            SearchResult.OtherOutputLanguage = true;
            var result = new SearchResult
            {
                SpanId = 1,
                Text = "Die Pumpe einschalten.",
                SearchText = "die pumpe einschalten",
                TranslationSetIds = new List<int> { 7 },
                TextOutputLanguage = "Switch on the pump.",
                ParagraphStyles = new List<SearchResultParagraphStyle> { new SearchResultParagraphStyle { TranslationSetId = 7, ParagraphStyleName = "MsoNormal", DocxDocumentId = 3 } },
                SpanStyles = new Dictionary<int, List<SearchResultSpanStyle>> { { 7, Styles() } }
            };
            var serializer = new XmlSerializer(typeof(List<SearchResult>));
            var buffer = new StringWriter();
            serializer.Serialize(buffer, new List<SearchResult> { result });

            var restored = ((List<SearchResult>)serializer.Deserialize(new StringReader(buffer.ToString()))).Single();

            Assert.Equal("Switch on the pump.", restored.OutputText);
            Assert.Equal("MsoNormal", restored.ParagraphStyles.Single().ParagraphStyleName);
            // The overload taking the result is expected to split its output text and to stamp
            // each part with translation set 7 and span id 1.
            var parts = ParagraphSearchResultPart.ListFromSpanStyle(restored.SpanStyles[7], restored);
            Assert.Equal(new[] { "Switch", " on the ", "pump", "." }, parts.Select(part => part.Text));
            Assert.All(parts, part => Assert.Equal(7, part.TranslationSetId));
            Assert.All(parts, part => Assert.Equal(1, part.SpanId));
            Assert.Equal(3, restored.SpanStyles[7][0].DocxDocumentId);
        }
    }
}
