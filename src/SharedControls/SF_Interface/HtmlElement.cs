namespace SF_Interface
{
    /// <summary>
    /// A piece of what is sent to the editor, which renders itself as HTML and as plain text.
    /// </summary>
    public abstract class HtmlElement
    {
        public abstract string ToHtml();

        public abstract string ToText();

        /// <summary>
        /// Escapes the HTML markup characters; other characters stay as they are (the clipboard HTML is UTF-8).
        /// </summary>
        public static string Encode(string text)
        {
            return (text ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }
}
