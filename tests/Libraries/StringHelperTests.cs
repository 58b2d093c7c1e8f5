/*
 * Tests StringHelp reading thickness and width from a material description, zero-padding, and
 * Windows file-name checks.
 */
using StringHelper;
using Xunit;

namespace AcadBlockExtractor.Tests.Libraries
{
    public class StringHelperTests
    {
        private readonly StringHelp help = new StringHelp();

        [Theory]
        [InlineData("2x4", 2, 4)]
        [InlineData("18x600 LVL", 18, 600)]
        [InlineData("SPF 1.5 X 3.5", 1.5, 3.5)]
        [InlineData("LVL", 0, 0)]
        [InlineData(null, 0, 0)]
        public void ThickWidthFromMaterialDescription_ReadsThicknessByWidth(string text, double thick, double width)
        {
            var kv = help.ThickWidthFromMaterialDescription(text);
            // The thickness is the Key and the width is the Value; text with no "x" pair, or null,
            // gives (0, 0).
            Assert.Equal((thick, width), (kv.Key, kv.Value));
        }

        [Theory]
        [InlineData("7", 3, "007")]
        [InlineData("1234", 3, "1234")]
        public void PadNumbers_LeftPadsWithZeros(string num, int len, string expected)
        {
            // Padding only lengthens; a longer number is returned as it is.
            Assert.Equal(expected, help.PadNumbers(num, len));
        }

        [Theory]
        [InlineData("plan 2.dex", true)]
        [InlineData("COM10.txt", true)]
        [InlineData("", false)]
        [InlineData("a<b", false)]
        [InlineData("a:b", false)]
        [InlineData("a\\b", false)]
        [InlineData("tab\t", false)]
        [InlineData("con.txt", false)]
        [InlineData("LPT9", false)]
        [InlineData("name.", false)]
        [InlineData("name ", false)]
        public void ValidateWindowsFileName_AppliesWindowsRules(string name, bool valid)
        {
            var (isValid, error) = help.ValidateWindowsFileName(name);
            Assert.Equal(valid, isValid);
            // The error text is empty exactly when the name is valid.
            Assert.Equal(valid, error == string.Empty);
        }

        [Fact]
        public void ValidateWindowsFileName_Allows255Characters()
        {
            // 255 characters is the longest name allowed.
            Assert.True(help.ValidateWindowsFileName(new string('a', 255)).IsValid);
            Assert.False(help.ValidateWindowsFileName(new string('a', 256)).IsValid);
        }
    }
}
