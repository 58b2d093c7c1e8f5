/*
 * Tests NumHelp rounding to fractions of an inch, and parsing text into numbers with fallbacks.
 */
using NumberHelper;
using Xunit;

namespace AcadBlockExtractor.Tests.Libraries
{
    public class NumberHelperTests
    {
        private readonly NumHelp help = new NumHelp();

        [Theory]
        [InlineData(24.1613, 16, 24.1875)]
        [InlineData(92.6, 64, 92.59375)]
        [InlineData(1.03125, 16, 1.0)] // an exact half rounds to even
        [InlineData(2.7, 0, 3.0)] // no denominator rounds to whole numbers
        public void Round2NearestFracInch_RoundsToFractionSteps(double value, double denominator, double expected)
        {
            Assert.Equal(expected, help.Round2NearestFracInch(value, denominator));
        }

        [Fact]
        public void Parsing_ReadsNumbersAndFallsBack()
        {
            // Spaces are trimmed and the value is rounded to four places by default.
            Assert.Equal(12.3457, help.EnsureDoubleOrZero(" 12.345678 "));
            // The third argument is the fallback for text that cannot be parsed.
            Assert.Equal(5, help.EnsureDoubleOrZero("abc", 4, 5));
            Assert.Equal(1.23, help.NumberString2Double("1.23456", 2));
            Assert.Null(help.NumberString2Double("x"));
            // Letters are dropped and the digits kept, giving 123.
            Assert.Equal(123, help.EnsureIntOrZero("a12b3"));
            Assert.Equal(12, help.EnsureIntOrZero("12.5"));
            Assert.Equal(9, help.EnsureIntOrZero("abc", 9));
            // The space is ignored, so "1 16" reads as 116.
            Assert.Equal(116L, help.VBVal("1 16"));
            // Only the first number in the text is returned.
            Assert.Equal(12.0, help.ExtractDoubleFromText("profit 12 this year, up from 6"));
        }
    }
}
