/*
 * Tests SearchResult's normalisation, the three search combinations, the ranking comparer, the
 * output-language fallback and the ignore rule. The separators are static shared state that
 * NormalizeText reads, so the constructor sets them before each test.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SingleFeederSatellite.Tests
{
    public class SearchTests
    {
        private static SearchResult Result(int spanId, string text)
        {
            return new SearchResult { SpanId = spanId, Text = text, SearchText = SearchResult.NormalizeText(text) };
        }

        public SearchTests()
        {
            // Each test gets a new list, and Search keys its cached normalised text on the list's
            // reference, so it normalises again.
            SeperationTester.Seperators = new List<string> { ",", "." };
        }

        [Fact]
        public void NormalizeLowerCasesDropsSeparatorsAndCollapsesWhiteSpace()
        {
            // Trace: the text is lower-cased, the comma and the period become spaces, each run of
            // tabs and spaces collapses to one space, and the ends are trimmed.
            Assert.Equal("die pumpe einschalten", SearchResult.NormalizeText("  Die\tPumpe,einschalten. "));
        }

        [Theory]
        [InlineData("Pumpe einschalten", SearchCombination.Exact, true)]
        [InlineData("einschalten Pumpe", SearchCombination.Exact, false)]
        [InlineData("einschalten, PUMPE", SearchCombination.And, true)]
        [InlineData("einschalten Filter", SearchCombination.And, false)]
        [InlineData("einschalten Filter", SearchCombination.Or, true)]
        [InlineData("Ventil Filter", SearchCombination.Or, false)]
        [InlineData(" . ", SearchCombination.Or, false)]
        public void SearchMatchesByCombination(string search, SearchCombination combination, bool matches)
        {
            // The text normalises to "die pumpe einschalten". Matching is a substring Contains, so
            // Exact needs the words in order, And needs each word and Or needs any word. " . "
            // normalises to empty and never matches.
            Assert.Equal(matches, Result(1, "Die Pumpe einschalten.").Search(search, combination));
        }

        [Fact]
        public void RankingPutsTheEqualTextFirstThenTheClosestInLength()
        {
            var results = new List<SearchResult>
            {
                Result(1, "Die Pumpe einschalten und warten."),
                Result(2, "Pumpe einschalten!"),
                Result(3, "Pumpe einschalten."),
                Result(4, "Die Pumpe einschalten.")
            };

            results.Sort(new SearchResultComparer("pumpe einschalten"));

            // The search has length 17. Result 3 equals it and comes first. Result 2 keeps its "!"
            // because "!" is not a separator, giving length 18, off by 1. Result 4 is 21, off by
            // 4, and result 1 is 32, off by 15.
            Assert.Equal(new[] { 3, 2, 4, 1 }, results.Select(result => result.SpanId));
        }

        [Fact]
        public void OutputTextFallsBackToTheSearchLanguageWhenNotTranslated()
        {
            // The flag is static and stays set after this test. GetOutputText only ever sets
            // notFound and never clears it.
            SearchResult.OtherOutputLanguage = true;
            bool notFound = false;
            Assert.Equal("Switch on", new SearchResult { Text = "Einschalten", TextOutputLanguage = "Switch on" }.GetOutputText(ref notFound));
            Assert.False(notFound);
            Assert.Equal("Einschalten", new SearchResult { Text = "Einschalten" }.GetOutputText(ref notFound));
            Assert.True(notFound);
        }

        [Fact]
        public void IgnoredOnlyWhenAllItsDocumentsAreIgnored()
        {
            // A result with null documents, or with any document that is not ignored, is not
            // ignored.
            var result = Result(1, "Text");
            Assert.False(result.Ignore);
            result.Documents = new List<DocumentSearchResult> { new DocumentSearchResult { Ignore = true }, new DocumentSearchResult() };
            Assert.False(result.Ignore);
            result.Documents[1].Ignore = true;
            Assert.True(result.Ignore);
        }
    }
}
