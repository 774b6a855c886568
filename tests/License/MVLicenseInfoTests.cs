using MVLicense;
using Xunit;

namespace Tests.License
{
    // MVLicenseInfo keeps the decoded key in a static field: all its tests stay in this class so they never overlap.
    public class MVLicenseInfoTests
    {
        [Theory]
        [InlineData("")]
        [InlineData("abcdef-ABCDEF-ABCDEF-ABCDEFGH")]
        [InlineData("ABCDEW-ABCDEF-ABCDEF-ABCDEFGH")]
        [InlineData("ABCDE-ABCDEF-ABCDEF-ABCDEFGHI")]
        [InlineData("ABCDEFABCDEFABCDEFABCDEFGH")]
        [InlineData("ABCDEF-ABCDEF-ABCDEF-ABCDEFGH-1")]
        public void MalformedKey_IsRefusedByItsFormat(string key)
        {
            var info = new MVLicenseInfo(key);

            Assert.False(info.VerifyFormat());
            Assert.False(info.IsValid);
        }

        [Fact]
        public void WellFormedKeyNotIssued_FailsTheEntropyCheck()
        {
            var info = new MVLicenseInfo("ABCDEF-GHIJKL-MNOPQR-STUV0123");

            Assert.True(info.VerifyFormat());
            Assert.False(info.VerifyEntropy());
            Assert.False(info.IsValid);
        }

        // Base-32 with A..V = 0..21 and 0..9 = 22..31, five bits per character, most significant first;
        // the 26th character's five bits are put in the low bits of the 16th byte.
        [Theory]
        [InlineData("9AAAAA-AAAAAA-AAAAAA-AAAAAAAA", "F8000000000000000000000000000000")]
        [InlineData("A9AAAA-AAAAAA-AAAAAA-AAAAAAAA", "07C00000000000000000000000000000")]
        [InlineData("AAAAAA-AAAAAA-AAAAAA-AAAAAAA9", "0000000000000000000000000000001F")]
        public void UnshuffleKey_DecodesFiveBitsPerCharacterInto16Bytes(string key, string expectedHex)
        {
            Assert.Equal(expectedHex, System.Convert.ToHexString(new MVLicenseInfo(key).UnshuffleKey()));
        }
    }
}
