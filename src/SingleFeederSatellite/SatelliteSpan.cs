using SF_Interface;

namespace SingleFeederSatellite
{
    /// <summary>
    /// A piece of text sent to the editor: with its character style, as a Word field when it has a field code, and marked
    /// when it is not translated.
    /// </summary>
    public class SatelliteSpan : HtmlElement
    {
        private const string NotFoundStyle = " style=\"background:yellow\"";
        private readonly string text;
        private readonly bool plainText;

        /// <param name="plainText">Sent without a character style of its own.</param>
        public SatelliteSpan(string text, bool plainText)
        {
            this.text = text;
            this.plainText = plainText;
        }

        public SatelliteSpan(ParagraphSearchResultPart part) : this(part.Text, false)
        {
            ClassName = part.StyleName;
            FieldCode = part.FieldCode;
            FieldValue = part.FieldValue;
            IsNotFound = part.IsNotFound;
        }

        public string ClassName { get; set; }
        public string FieldCode { get; set; }
        public string FieldValue { get; set; }
        public bool IsNotFound { get; set; }

        public override string ToHtml()
        {
            string content = FieldCode == null
                ? Encode(text)
                : "<!--[if supportFields]><span style='mso-element:field-begin'></span>" + Encode(FieldCode)
                    + "<span style='mso-element:field-separator'></span><![endif]-->" + Encode(ToText())
                    + "<!--[if supportFields]><span style='mso-element:field-end'></span><![endif]-->";
            string attributes = (plainText || ClassName == null ? string.Empty : " class=\"" + Encode(ClassName) + "\"")
                + (IsNotFound ? NotFoundStyle : string.Empty);
            return attributes.Length == 0 ? content : "<span" + attributes + ">" + content + "</span>";
        }

        /// <summary>
        /// The text; for a field its value.
        /// </summary>
        public override string ToText()
        {
            return FieldCode == null ? text : FieldValue ?? text;
        }
    }
}
