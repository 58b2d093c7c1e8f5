/*
 * Checks ColorHelp conversions between Color values, hex text and CSS-style rgb/rgba text. It
 * covers the fallbacks: white for rgb text it cannot read, and transparent for rgba text. Hex
 * input passes through unchanged.
 */
using System.Drawing;
using ColorHelper;
using Xunit;

namespace AcadBlockExtractor.Tests.Libraries
{
    public class ColorHelperTests
    {
        /// <summary>
        /// One shared instance; the tests use no state kept between calls.
        /// </summary>
        private readonly ColorHelp help = new ColorHelp();

        [Fact]
        public void Conversions_BetweenColorHexAndRgbText()
        {
            // Colors are compared by ToArgb, because Color equality also compares how the color
            // was made, such as named colors.
            Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), help.HexStringToRgbColor("#FF8000").ToArgb());
            var half = Color.FromArgb(128, 255, 128, 0);
            // Alpha 128 is dropped by default, so only the RGB bytes FF, 80 and 00 remain.
            Assert.Equal("#FF8000", help.RgbColorToHexString(half));
            // With the flag set, alpha comes first: 128 is 80, giving #80FF8000.
            Assert.Equal("#80FF8000", help.RgbColorToHexString(half, true));
            // ColorToHexString returns the same RGB digits without the leading '#'.
            Assert.Equal("FF8000", help.ColorToHexString(half));
            Assert.Equal("#FF8000", help.RgbString2HexColor("rgb(255, 128, 0)"));
            // The rgba alpha of 0.5 does not appear in the six-digit result.
            Assert.Equal("#FF8000", help.RgbaString2HexColor("rgba(255, 128, 0, 0.5)"));
        }

        [Theory]
        [InlineData("", "white")]
        [InlineData("rgb(1,2,3,4)", "white")] // a fourth number is refused
        [InlineData("blue", "white")]
        [InlineData("#00FF00", "#00FF00")] // hex text is passed through
        public void RgbString2HexColor_FallsBackToWhite(string text, string expected)
        {
            // Empty text, a named color and four-number rgb all give the word "white" rather than
            // a hex string.
            Assert.Equal(expected, help.RgbString2HexColor(text));
        }

        [Theory]
        [InlineData("rgb(50%,100%,0%)", "#7FFF00")] // percents scale by 255*p/100
        [InlineData("#123456", "#123456")]
        [InlineData("rgba(1,2,3)", "transparent")]
        [InlineData(" ", "transparent")]
        public void RgbaString2HexColor_ReadsPercentsElseTransparent(string text, string expected)
        {
            // 50% gives 255*50/100 = 127.5, which ends up as 7F (127), so the fraction is dropped.
            Assert.Equal(expected, help.RgbaString2HexColor(text));
        }

        [Fact]
        public void HexStringToRgbColor_DropsAlphaAndReadsNames()
        {
            // An eight-digit input is read as alpha first, and the result is compared without that
            // 80 alpha.
            Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), help.HexStringToRgbColor("#80FF8000").ToArgb());
            Assert.Equal(Color.Red.ToArgb(), help.HexStringToRgbColor("Red").ToArgb());
            // Text that is neither hex nor a known color name gives Color.Transparent, not an
            // exception.
            Assert.Equal(Color.Transparent, help.HexStringToRgbColor("not a colour"));
        }

        [Fact]
        public void GetStatusColor_IsOpaqueByDefault()
        {
            // ToArgb includes alpha, so this match proves status 60 gives a fully opaque
            // DodgerBlue.
            Assert.Equal(Color.DodgerBlue.ToArgb(), help.GetStatusColor(60).ToArgb());
        }
    }
}
