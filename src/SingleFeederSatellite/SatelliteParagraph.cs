/*
 * Wraps a ParagraphSearchResult for sending by turning each of its parts into a SatelliteSpan, and
 * renders the paragraph as HTML or as plain text.
 */
using System.Linq;
using SF_Interface;

namespace SingleFeederSatellite
{
    /// <summary>
    /// A paragraph sent to the editor, with its paragraph style.
    /// </summary>
    public class SatelliteParagraph : HtmlElement
    {
        public SatelliteParagraph(ParagraphSearchResult result)
        {
            StyleName = result.StyleName;
            Spans = result.Parts.Select(part => new SatelliteSpan(part)).ToArray();
        }

        public string StyleName { get; private set; }
        public SatelliteSpan[] Spans { get; private set; }

        public override string ToHtml()
        {
            // A null style gives a bare <p>; the style name is encoded before it goes into the
            // attribute.
            return (StyleName == null ? "<p>" : "<p class=\"" + Encode(StyleName) + "\">")
                + string.Concat(Spans.Select(span => span.ToHtml())) + "</p>";
        }

        public override string ToText()
        {
            // The trailing CRLF keeps paragraphs that are joined one after another on lines of
            // their own.
            return string.Concat(Spans.Select(span => span.ToText())) + "\r\n";
        }
    }
}
