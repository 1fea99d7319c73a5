/*
 * Checks that EncodeComboUrl removes every '&' from a combo URL and that DecodeComboUrl gives back
 * the plain query. It also checks that CustomComboUrlEncoder encodes spaces as %20 and decodes
 * them.
 */
using Xunit;

namespace IxdeRex.Tests
{
    public class ComboUrlEncoderTests
    {
        [Fact]
        public void EncodedComboUrlDecodesToTheSameQuery()
        {
            string url = ComboHelper.EncodeComboUrl("/combo.axd", "/Scripts/a.js&/Scripts/b.js");

            Assert.DoesNotContain("&", url);
            Assert.Equal("/combo.axd?/Scripts/a.js&/Scripts/b.js", ComboHelper.DecodeComboUrl(url));
        }

        [Fact]
        public void CustomEncoderTurnsSpacesIntoPercent20AndBack()
        {
            CustomComboUrlEncoder encoder = new CustomComboUrlEncoder();

            Assert.Equal("/Scripts/a%20b.js", encoder.EncodeComboUrl("/Scripts/a b.js"));
            Assert.Equal("/Scripts/a b.js", encoder.DecodeComboUrl("/Scripts/a%20b.js"));
            // An existing %20 stays as it is; only the raw space is encoded.
            Assert.Equal("/a%20b c.js", encoder.EncodeComboUrl("/a%20b c.js"));
        }
    }
}
