using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SingleFeeder;

namespace SF_Interface
{
    /// <summary>
    /// Builds the clipboard's HTML format (CF_HTML) and the plain text of the elements. With a DOCX parent, the head of
    /// the document's stored clipboard HTML gives the styles, and its link files are written to a temp folder that the head points at.
    /// </summary>
    public class HtmlFragmentBuilder
    {
        private const string HeaderFormat = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
        private static readonly Regex HeadPattern = new Regex("<head[^>]*>(.*?)</head>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static Func<int, string> getDocxClipboardHtml;
        private static Func<int, List<string>> getLinkFilenames;
        private static Func<int, string, byte[]> getLinkFileData;

        private readonly string text;

        public static void SetDatabaseDelegates(Func<int, string> getDocxClipboardHtml, Func<int, List<string>> getLinkFilenames,
            Func<int, string, byte[]> getLinkFileData)
        {
            HtmlFragmentBuilder.getDocxClipboardHtml = getDocxClipboardHtml;
            HtmlFragmentBuilder.getLinkFilenames = getLinkFilenames;
            HtmlFragmentBuilder.getLinkFileData = getLinkFileData;
        }

        public HtmlFragmentBuilder(IDocumentParent parent, HtmlElement[] elements)
        {
            text = string.Concat(elements.Select(element => element.ToText()));
            ClipboardHtml = BuildClipboardHtml(BuildHead(parent), string.Concat(elements.Select(element => element.ToHtml())));
        }

        /// <summary>
        /// A picture is sent as HTML only, with no plain text.
        /// </summary>
        public bool ImageMode { get; set; }

        /// <summary>
        /// The CF_HTML text: the header with the UTF-8 byte offsets of the HTML and of the fragment, then the HTML.
        /// </summary>
        public string ClipboardHtml { get; private set; }

        public string PlainText { get { return ImageMode ? null : text; } }

        private static string BuildHead(IDocumentParent parent)
        {
            var head = new StringBuilder("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");
            string stored = parent != null && parent.DOCXDocumentId > 0 ? getDocxClipboardHtml(parent.DOCXDocumentId) : null;
            Match match = stored == null ? Match.Empty : HeadPattern.Match(stored);
            if (match.Success)
            {
                List<string> linkFiles = getLinkFilenames(parent.DOCXDocumentId);
                if (linkFiles.Count > 0)
                {
                    string folder = TempFileManager.GetTempPath();
                    foreach (string linkFile in linkFiles)
                    {
                        File.WriteAllBytes(Path.Combine(folder, linkFile), getLinkFileData(parent.DOCXDocumentId, linkFile));
                    }
                    head.AppendFormat("<base href=\"{0}\">", new Uri(folder + Path.DirectorySeparatorChar).AbsoluteUri);
                }
                head.Append(match.Groups[1].Value);
            }
            return head.ToString();
        }

        private static string BuildClipboardHtml(string head, string fragment)
        {
            string beforeFragment = "<html><head>" + head + "</head><body><!--StartFragment-->";
            const string afterFragment = "<!--EndFragment--></body></html>";
            int startHtml = string.Format(HeaderFormat, 0, 0, 0, 0).Length;
            int startFragment = startHtml + Encoding.UTF8.GetByteCount(beforeFragment);
            int endFragment = startFragment + Encoding.UTF8.GetByteCount(fragment);
            int endHtml = endFragment + Encoding.UTF8.GetByteCount(afterFragment);
            return string.Format(HeaderFormat, startHtml, endHtml, startFragment, endFragment) + beforeFragment + fragment + afterFragment;
        }
    }
}
