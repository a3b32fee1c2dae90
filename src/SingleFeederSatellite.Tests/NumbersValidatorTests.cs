/*
 * Feeds the validator numbers that fail at each stage of its check, from a null number to one that
 * names this server and database with a well-formed signature. It expects false and a null
 * document for each.
 */
using SingleFeeder;
using Xunit;

namespace SingleFeederSatellite.Tests
{
    public class NumbersValidatorTests
    {
        private const string Server = "db.example";
        private const string Database = "singlefeeder";

        [Theory]
        [InlineData(null)]
        [InlineData("not a number document")]
        [InlineData("<Numbers Server=\"db.example\" Database=\"singlefeeder\" Tri=\"false\" Signature=\"%%%\" />")]
        [InlineData("<Numbers Server=\"db.example\" Database=\"singlefeeder\" Tri=\"false\" />")]
        [InlineData("<Numbers Server=\"other.example\" Database=\"singlefeeder\" Tri=\"false\" Signature=\"AAAA\" />")]
        [InlineData("<Numbers Server=\"db.example\" Database=\"other\" Tri=\"false\" Signature=\"AAAA\" />")]
        [InlineData("<Numbers Server=\"db.example\" Database=\"singlefeeder\" Tri=\"false\" Signature=\"AAAA\" />")]
        public void RefusesEveryNumberWithoutTheMakersKey(string number)
        {
            // The last case passes every check but the signature, which fails because no maker key
            // is set.
            var validator = new NumbersValidator(() => number, () => Server, () => Database);

            NumbersDocument document;
            Assert.False(validator.GetNumbers(out document));
            Assert.Null(document);
        }
    }
}
