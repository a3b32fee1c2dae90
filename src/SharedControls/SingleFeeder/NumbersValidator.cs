using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SingleFeeder
{
    /// <summary>
    /// The database's number document: for which server and database it is issued, and whether it is a trial.
    /// </summary>
    public class NumbersDocument
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public bool Tri { get; set; }
    }

    /// <summary>
    /// The licence and trial check. The number is an XML element
    /// &lt;Numbers Server="..." Database="..." Tri="true|false" Signature="base64" /&gt;, valid only when it names this
    /// server and database and its signature verifies with the maker's public key.
    /// </summary>
    public class NumbersValidator
    {
        /// <summary>
        /// The maker's public RSA key (XML form). It is not part of this source, so no number verifies here.
        /// </summary>
        private static readonly string MakerPublicKeyXml = null;

        private readonly Func<string> getNumber;
        private readonly Func<string> getDbServer;
        private readonly Func<string> getDbName;

        public NumbersValidator(Func<string> getNumber, Func<string> getDbServer, Func<string> getDbName)
        {
            this.getNumber = getNumber;
            this.getDbServer = getDbServer;
            this.getDbName = getDbName;
        }

        public bool GetNumbers(out NumbersDocument document)
        {
            document = null;
            string number = getNumber();
            if (string.IsNullOrEmpty(number))
                return false;

            NumbersDocument parsed;
            byte[] signature;
            try
            {
                XElement root = XElement.Parse(number);
                parsed = new NumbersDocument
                {
                    Server = (string)root.Attribute("Server"),
                    Database = (string)root.Attribute("Database"),
                    Tri = (bool?)root.Attribute("Tri") ?? false
                };
                signature = Convert.FromBase64String((string)root.Attribute("Signature") ?? string.Empty);
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException)
            {
                return false;
            }

            if (IsIncomplete(parsed, signature)
                || !string.Equals(parsed.Server, getDbServer(), StringComparison.OrdinalIgnoreCase)
                || !string.Equals(parsed.Database, getDbName(), StringComparison.OrdinalIgnoreCase)
                || !SignatureVerifies(parsed, signature))
            {
                return false;
            }

            document = parsed;
            return true;
        }

        private static bool IsIncomplete(NumbersDocument parsed, byte[] signature)
        {
            return parsed.Server == null || parsed.Database == null || signature.Length == 0;
        }

        private static bool SignatureVerifies(NumbersDocument document, byte[] signature)
        {
            if (string.IsNullOrEmpty(MakerPublicKeyXml))
                return false;
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(MakerPublicKeyXml);
                byte[] signed = Encoding.UTF8.GetBytes(string.Join("|", document.Server, document.Database, document.Tri));
                return rsa.VerifyData(signed, CryptoConfig.MapNameToOID("SHA256"), signature);
            }
        }
    }
}
