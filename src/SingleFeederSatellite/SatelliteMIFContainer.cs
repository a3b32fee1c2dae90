/*
 * Turns the sent elements into MIF paragraphs for the base class to write. Loose spans go first,
 * joined into one paragraph without a paragraph style, and each paragraph follows with its own
 * style. Each run is a pair of a character style and plain text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MIFInterface;
using SF_Interface;

namespace SingleFeederSatellite
{
    /// <summary>
    /// The sent paragraphs (or spans, as one paragraph) as MIF for a FrameMaker document.
    /// </summary>
    public class SatelliteMIFContainer : MIFContainerBase
    {
        private readonly HtmlElement[] elements;

        public SatelliteMIFContainer(IDocumentParent parent, HtmlElement[] elements) : base(parent)
        {
            this.elements = elements;
        }

        protected override void WriteParagraphs(StringBuilder mif)
        {
            // Spans come first whatever their place in elements; for [paragraph, span], the span's
            // paragraph is written before the paragraph.
            var spans = elements.OfType<SatelliteSpan>().ToList();
            if (spans.Count > 0)
                AppendPara(mif, null, Runs(spans));
            foreach (var paragraph in elements.OfType<SatelliteParagraph>())
            {
                AppendPara(mif, paragraph.StyleName, Runs(paragraph.Spans));
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> Runs(IEnumerable<SatelliteSpan> spans)
        {
            // The key may be null when a span has no character style; the value is ToText, so a
            // field is written as its value.
            return spans.Select(span => new KeyValuePair<string, string>(span.ClassName, span.ToText()));
        }
    }
}
