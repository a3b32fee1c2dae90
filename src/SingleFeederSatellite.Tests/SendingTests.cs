/*
 * Tests what is sent to the editor: the clipboard HTML of HtmlFragmentBuilder with its byte
 * offsets and plain text, and the HTML and text of SatelliteSpan and SatelliteParagraph. It also
 * covers the head taken from a DOCX parent with its link files, and the MIF of a FrameMaker
 * parent. Each static SetDatabaseDelegates call runs before the builder or container that uses it
 * is made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MIFInterface;
using SF_Interface;
using Xunit;

namespace SingleFeederSatellite.Tests
{
    public class SendingTests
    {
        /// <summary>
        /// Reads the decimal value after "name:" in the clipboard header, for example StartHTML.
        /// </summary>
        private static int Offset(string clipboardHtml, string name)
        {
            return int.Parse(Regex.Match(clipboardHtml, name + @":(\d+)").Groups[1].Value);
        }

        /// <summary>
        /// The offsets count UTF-8 bytes, so the slice is taken from the bytes. In the second case
        /// ö, ü, ² and – each take more than one byte, so char indexes would miss.
        /// </summary>
        private static string Bytes(string clipboardHtml, int start, int end)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(clipboardHtml);
            return Encoding.UTF8.GetString(bytes, start, end - start);
        }

        private static ParagraphSearchResult Paragraph(string styleName, params ParagraphSearchResultPart[] parts)
        {
            return new ParagraphSearchResult { StyleName = styleName, Parts = new List<ParagraphSearchResultPart>(parts) };
        }

        [Theory]
        [InlineData("Switch on the pump.")]
        [InlineData("Größe über 5 m² – prüfen")]
        public void ClipboardHtmlOffsetsPointAtTheHtmlAndTheFragment(string text)
        {
            // With no parent document, the plain-text span has no class and no marking, so the
            // fragment is expected to be the bare text.
            var builder = new HtmlFragmentBuilder(null, new HtmlElement[] { new SatelliteSpan(text, true) });

            string html = builder.ClipboardHtml;
            Assert.StartsWith("<html>", Bytes(html, Offset(html, "StartHTML"), Offset(html, "EndHTML")));
            Assert.EndsWith("</html>", Bytes(html, Offset(html, "StartHTML"), Offset(html, "EndHTML")));
            Assert.Equal(Encoding.UTF8.GetByteCount(html), Offset(html, "EndHTML"));
            Assert.Equal(text, Bytes(html, Offset(html, "StartFragment"), Offset(html, "EndFragment")));
            Assert.Equal(text, builder.PlainText);
        }

        [Fact]
        public void ElementsRenderStylesFieldsAndTheMissingTranslation()
        {
            var paragraph = new SatelliteParagraph(Paragraph("MsoNormal",
                new ParagraphSearchResultPart { Text = "Switch", FieldCode = "DOCPROPERTY Verb", FieldValue = "Switch" },
                new ParagraphSearchResultPart { Text = " on <the> " },
                new ParagraphSearchResultPart { Text = "pump", StyleName = "Emphasis", IsNotFound = true }));

            // The field part is wrapped in Word's conditional field markers, with the code first
            // and then the value. The plain part gets no span, and its angle brackets are escaped.
            // The not-found part gets its class and the yellow background.
            Assert.Equal("<p class=\"MsoNormal\"><!--[if supportFields]><span style='mso-element:field-begin'></span>DOCPROPERTY Verb"
                + "<span style='mso-element:field-separator'></span><![endif]-->Switch<!--[if supportFields]><span style='mso-element:field-end'></span><![endif]-->"
                + " on &lt;the&gt; <span class=\"Emphasis\" style=\"background:yellow\">pump</span></p>", paragraph.ToHtml());
            // ToText joins the raw part texts, uses the value for a field, and ends the paragraph
            // with CRLF.
            Assert.Equal("Switch on <the> pump\r\n", paragraph.ToText());
            // Setting plainText to true drops the class even when ClassName is set, so only the
            // not-found style stays.
            Assert.Equal("<span style=\"background:yellow\">Pumpe</span>", new SatelliteSpan("Pumpe", true) { ClassName = "X", IsNotFound = true }.ToHtml());
        }

        [Fact]
        public void DocxParentGivesTheHeadStylesAndItsLinkFiles()
        {
            // The three delegates give document 3's HTML, the names of its link files, and each
            // file's bytes by document id and name.
            HtmlFragmentBuilder.SetDatabaseDelegates(
                id => id == 3 ? "<html><HEAD><style>p.MsoNormal{margin:0}</style><link rel=File-List href=\"filelist.xml\"></HEAD><body>x</body></html>" : null,
                id => new List<string> { "filelist.xml" },
                (id, name) => Encoding.UTF8.GetBytes("<xml id=\"" + id + "\"/>"));

            var builder = new HtmlFragmentBuilder(new DocumentSearchResult { DOCXDocumentId = 3 }, new HtmlElement[] { new SatelliteSpan("Pumpe", true) });

            string head = Regex.Match(builder.ClipboardHtml, "<head>(.*)</head>").Groups[1].Value;
            Assert.Contains("<style>p.MsoNormal{margin:0}</style><link rel=File-List href=\"filelist.xml\">", head);
            // The base href points at the folder where the link files were written, holding the
            // bytes the third delegate gave for id 3.
            string folder = new Uri(Regex.Match(head, "<base href=\"([^\"]+)\">").Groups[1].Value).LocalPath;
            Assert.Equal("<xml id=\"3\"/>", File.ReadAllText(Path.Combine(folder, "filelist.xml")));
        }

        [Fact]
        public void MifOfAParagraphUsesTheDocumentsFormats()
        {
            // Only the second delegate is given. It writes the document's clipboard XML with the
            // catalog escaped, and returns true only for id 5.
            MIFContainerBase.SetDatabaseDelegates(null,
                (id, stream) =>
                {
                    byte[] xml = Encoding.UTF8.GetBytes("<Clipboard><PgfCatalog>&lt;PgfCatalog &lt;Pgf &lt;PgfTag `Body'&gt;&gt;&gt;</PgfCatalog></Clipboard>");
                    stream.Write(xml, 0, xml.Length);
                    return id == 5;
                }, null, null, null, null, null, null, null);
            var paragraph = new SatelliteParagraph(Paragraph("Body",
                new ParagraphSearchResultPart { Text = "Pump's " },
                new ParagraphSearchResultPart { Text = "valve > 5", StyleName = "Emphasis" }));

            var container = new SatelliteMIFContainer(new DocumentSearchResult { FrameMakerDocumentId = 5 }, new HtmlElement[] { paragraph });

            Assert.True(container.HasMIF);
            // The catalog appears unescaped under the header. In strings an apostrophe becomes \q
            // and > becomes \>. A styled part is preceded by its font tag and followed by an empty
            // tag.
            Assert.Equal("<MIFFile 8.00>\n<PgfCatalog <Pgf <PgfTag `Body'>>>\n<TextFlow\n <Para\n  <PgfTag `Body'>\n  <ParaLine\n"
                + "   <String `Pump\\qs '>\n   <Font <FTag `Emphasis'>>\n   <String `valve \\> 5'>\n   <Font <FTag `'>>\n  >\n >\n>\n",
                container.GetMIF());
            // A document with only a DOCX id gives no MIF.
            Assert.False(new SatelliteMIFContainer(new DocumentSearchResult { DOCXDocumentId = 3 }, new HtmlElement[] { paragraph }).HasMIF);
        }
    }
}
