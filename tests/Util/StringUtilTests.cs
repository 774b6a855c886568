/*
 * Pins down the string helpers of Util: tokenizing input into words with their start indexes,
 * finding word starts, parsing enum labels case-insensitively, and splitting locale codes into
 * language and country.
 */
using System;
using System.Linq;
using Shared;
using Util;
using Xunit;

namespace Tests.UtilTests
{
    public class StringUtilTests
    {
        /// <summary>
        /// Renders tokens as start:text joined by "|", so one string comparison checks both the
        /// words and their offsets.
        /// </summary>
        private static string Show(System.Collections.Generic.List<TextItem> items)
        {
            return string.Join("|", items.Select(i => i.Start + ":" + i.Text));
        }

        [Fact]
        public void TokenizeInputText_SplitsAtEverySpaceKeepingStartIndexes()
        {
            Assert.Equal("0:He|3:is|6:here.", Show(StringUtil.TokenizeInputText("He is here.")));
            // Two spaces yield an empty token at index 2 between them, so this tokenizer keeps
            // empty words.
            Assert.Equal("0:a|2:|3:b", Show(StringUtil.TokenizeInputText("a  b")));
            Assert.Empty(StringUtil.TokenizeInputText(""));
        }

        [Theory]
        [InlineData("He is, I think, here.", "0:He|3:is|5:,|7:I|9:think|14:,|16:here|20:.")]
        [InlineData("Go  on", "0:Go|4:on")]
        public void TokenizeInputTextCorrection_SplitsTrailingPunctuationAndSkipsEmptyWords(string text, string expected)
        {
            // In the first row, "is," becomes "is" at 3 and "," at 5, the comma keeping its own
            // offset. In the second row, the empty word between the two spaces is dropped.
            Assert.Equal(expected, Show(StringUtil.TokenizeInputTextCorrection(text)));
        }

        [Fact]
        public void FindSpaceIndexes_GivesTheStartOfEveryWord()
        {
            Assert.Equal(new[] { 0, 2, 6 }, StringUtil.FindSpaceIndexes("a big dog"));
            Assert.Empty(StringUtil.FindSpaceIndexes(null));
        }

        [Theory]
        [InlineData("PRES", TenseForms.Pres)]
        [InlineData("future", TenseForms.NotSet)]
        public void EnumTryParse_IgnoresCaseAndFallsBackOnDefault(string label, TenseForms expected)
        {
            // An unmatched label such as "future" returns TenseForms.NotSet instead of throwing.
            Assert.Equal(expected, StringUtil.EnumTryParse<TenseForms>(label));
        }

        [Theory]
        [InlineData("nb-NO", "nb", "NO")]
        [InlineData("en_GB", "en", "")]
        [InlineData("dan", "da", "")]
        [InlineData("", "", "")]
        public void LanguageAndCountryCode_AreTheFirstAndSecondPartOfALocale(string locale, string language, string country)
        {
            Assert.Equal(language, locale.ExtractLanguageCode());
            // With '-' as the separator, "en_GB" has no country part, and an empty locale gives
            // empty codes for both parts.
            Assert.Equal(country, StringUtil.ExtractCountryCode(locale, '-'));
        }
    }
}
