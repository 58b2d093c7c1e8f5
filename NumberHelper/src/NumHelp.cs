using System;
using System.Linq;
using System.Text.RegularExpressions;


namespace NumberHelper
{
    public class NumHelp
    {
        public class SemiNumericComparer : System.Collections.Generic.IComparer<string>
        {
            public static bool IsNumeric(string value)
            {
                return int.TryParse(value, out _);
            }

            public int Compare(string s1, string s2)
            {
                try
                {
                    const int S_LESSER = -1, S_GREATER = 1, S_EQUAL = 0;

                    var s1_IsNumeric = IsNumeric(s1);
                    var s2_IsNumeric = IsNumeric(s2);

                    if (s1_IsNumeric == true && s2_IsNumeric == true)
                    {
                        var s1_val = Convert.ToInt32(s1);
                        var s2_val = Convert.ToInt32(s2);

                        if (s1_val > s2_val) return S_GREATER;
                        if (s1_val < s2_val) return S_LESSER;

                        return S_EQUAL;
                    }

                    if (s1_IsNumeric)
                        return S_LESSER;

                    if (s2_IsNumeric)
                        return S_GREATER;

                    // Both strings are non-numeric here, so they are compared case-insensitively
                    // in the invariant culture. The effect is that integers sort first in numeric
                    // order, followed by text.
                    return string.Compare(s1, s2, true, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                }

                return 0;
            }
        }



        public bool IsNumeric(string text2check)
        {
            var bnumber = false;
            try
            {
                // float.TryParse uses the current culture, so thousands separators and culture
                // decimal marks are accepted; IsNumeric is used as the gate before the Convert
                // calls that follow.
                bnumber = float.TryParse(text2check, out _);
            }
            catch 
            {
            }

            return bnumber;
        }

        /// <summary>
        /// Returns true if 'double2check' is a whole number (ex: returns true for 63.0, returns false for 63.25)
        /// </summary>
        /// <param name="double2check"></param>
        /// <returns></returns>
        public bool IsWholeNumber(double double2check)
        {
            var bwhole = false;
            try
            {
                // NaN and infinities give NaN from % 1, so they are not counted as whole numbers.
                bwhole = (double2check % 1) == 0;
            }
            catch
            {

            }

            return bwhole;
        }

        /// <summary>
        /// Returns an int equal to the nearest even number (ceiling is used to round up before checking if the int is even).
        /// </summary>
        /// <param name="num2round"></param>
        /// <returns></returns>
        public int NearestEven(double num2round)
        {
            int result = 0;
            try
            {
                int nround = (int)Math.Ceiling(num2round);
                // Ceiling happens first, so 3.2 goes to 4 and 4.5 goes to 5 and then 6; the result
                // is never below the input.
                result = nround % 2 == 0 ? nround : nround + 1;
            }
            catch
            {

            }

            return result;
        }

        /// <summary>
        /// Checks an int value to see if it is odd
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsOdd(int value)
        {
            return value % 2 != 0;
        }

        /// <summary>
        /// Checks an int value to see if it is even
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsEven(int value)
        {
            return value % 2 == 0;
        }

        /// <summary>
        /// Determines a median value within an array of floats
        /// </summary>
        /// <param name="numbers"></param>
        /// <returns></returns>
        public float? GetMedianFloatVal(float[] numbers)
        {
            try
            {
                // The ordering is lazy, so each Count and ElementAt call below walks the sort
                // again. A null or empty array reaches the catch and returns null.
                var ordered = numbers.OrderBy(n => n);
                float val;
                if (ordered.Count() % 2 == 0)
                {
                    var ind2 = ordered.Count() / 2;
                    // With an even count, the result is the mean of the two middle values; {1, 3,
                    // 5, 7} gives (3 + 5) / 2 = 4.
                    val = (ordered.ElementAt(ind2 - 1) + ordered.ElementAt(ind2)) / 2;
                }
                else
                {
                    var ind2 = ordered.Count() / 2;
                    val = ordered.ElementAt(ind2);
                }
                return val;
            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Returns an int or 0 if val is not numeric
        /// </summary>
        public int EnsureIntOrZero(string strVal, int alternatetozero = 0)
        {
            var nFinalVal = 0;
            try
            {
                if (string.IsNullOrEmpty(strVal)) return alternatetozero;

                strVal = strVal.Trim();
                nFinalVal = alternatetozero;

                // VBVal joins all digit runs before any decimal point in the text, so "a12b3"
                // becomes 123 here rather than 12, and "12.5" becomes 12.
                var retval = VBVal(strVal);
                // A long outside int range makes this checked cast throw an OverflowException, and
                // the catch returns alternatetozero.
                var retint = retval != null ? checked((int?)retval) : null;
                nFinalVal = retint != null ? retint.Value : alternatetozero;


            }
            catch
            {
            }

            return nFinalVal;
        }

        /// <summary>
        /// Returns 'double' or 0 if val is not numeric
        /// </summary>
        public double EnsureDoubleOrZero(string strVal, int? precision = 4, int alternatetozero = 0)
        {
            try
            {
                if (string.IsNullOrEmpty(strVal)) return alternatetozero;

                strVal = strVal?.Trim();
                // A value that passes the float check but is outside double range cannot occur; a
                // value IsNumeric rejects becomes alternatetozero.
                double nFinalVal = IsNumeric(strVal) ? Convert.ToDouble(strVal) : alternatetozero;

                if (precision != null && precision > 0)
                {
                    try
                    {
                        nFinalVal = Math.Round(nFinalVal, (int)precision, MidpointRounding.AwayFromZero);
                    }
                    catch { }
                }

                return nFinalVal;
            }
            catch
            {
            }

            return 0.0;
        }

        /// <summary>
        /// Returns 'float' or 0 if val is not numeric
        /// </summary>
        public float EnsureFloatOrZero(string strVal, int? precision = 4)
        {
            try
            {
                if (string.IsNullOrEmpty(strVal)) return 0F;

                strVal = strVal.Trim();
                float nFinalVal = (float)(IsNumeric(strVal) ? Convert.ToDouble(strVal) : 0.0);

                if (precision != null && precision > 0)
                {
                    try
                    {
                        nFinalVal = (float)Math.Round(nFinalVal, (int)precision, MidpointRounding.AwayFromZero);
                    }
                    catch { }
                }

                return nFinalVal;
            }
            catch
            {
            }

            return 0F;
        }

        /// <summary>
        /// Returns a nullable double based on a string value (only returned if IsNumeric deems it as such)
        /// </summary>
        public double? NumberString2Double(string strVal, int? precision = 4)
        {
            try
            {
                strVal = strVal.Trim();
                double? retVal = IsNumeric(strVal) ? Convert.ToDouble(strVal) : (double?)null;
                if (retVal == null) return null;


                if (precision != null && precision > 0)
                {
                    try
                    {
                        retVal = Math.Round((double)retVal, (int)precision, MidpointRounding.AwayFromZero);
                    }
                    catch { }
                }

                return retVal;
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Returns a nullable double if text contains a digit (ex: parses '12' from the string 'profit 12 this year, up from 6 last year' and returns 12.0)
        /// </summary>
        public double? ExtractDoubleFromText(string text)
        {
            string result;
            try
            {
                result = Regex.Match(text, @"\d+").Value;
                if (string.IsNullOrEmpty(result)) return null;

                var isnum = IsNumeric(result);
                if (isnum == false) return null;

                // Only the first digit run is taken and no sign is read; a run longer than int
                // range makes Parse throw, and the catch returns null.
                return int.Parse(result);
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Converts the num into a string with a suffix at the end such as th, rd, st. Example 1st, 2nd, 220th, 223rd
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public string AddOrdinal(int num)
        {
            try
            {
                // Zero and negative numbers are returned without any suffix.
                if (num <= 0) return num.ToString();

                // 11, 12 and 13 (and 111, 212, and so on) take "th" even though their last digit
                // is 1, 2 or 3, so this check has to come before the last-digit switch.
                switch (num % 100)
                {
                    case 11:
                    case 12:
                    case 13:
                        return num.ToString() + "th";
                }

                switch (num % 10)
                {
                    case 1:
                        return num.ToString() + "st";
                    case 2:
                        return num.ToString() + "nd";
                    case 3:
                        return num.ToString() + "rd";
                    default:
                        return num.ToString() + "th";
                }

            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns a string equivalent to an alphabet letter based on the 'num' value (ex: 0=A, 1=B, ...25=Z, 26=AA, 27=AB)
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public string NumToLetters(int num)
        {
            try
            {

                var letter_value = string.Empty;
                do
                {
                    // For C and C# start 'upchar' at 65 instead of 'A'.
                    var upchar = (char)('A' + num % 26);
                    letter_value = upchar + letter_value;
                    num /= 26;
                    // The decrement after the divide makes this bijective base 26: 26 / 26 = 1,
                    // minus 1 = 0, giving "A" before "A", so 26 maps to "AA" and 27 to "AB".
                    num--;
                } while (num >= 0);

                return letter_value;
            }
            catch
            {
            }

            return string.Empty;
        }


        /// <summary>
        ///  Checks a string to see if it is a double value
        /// </summary>
        /// <param name="str2check"></param>
        /// <returns></returns>
        public bool IsDouble(string str2check)
        {
            try
            {
                if (double.TryParse(str2check, out _))
                    return true;

                return false;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        ///  Checks a string value to see if it is an int value
        /// </summary>
        /// <param name="str2check"></param>
        /// <returns></returns>
        public bool IsInt(string str2check)
        {
            try
            {
                if (int.TryParse(str2check, out _))
                    return true;

                return false;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        ///  Forces an int to a multiple
        /// </summary>
        public int ForceInt2Multiple(int numToRound, int multiple)
        {
            try
            {
                if (multiple == 0) return numToRound;

                int remainder = numToRound % multiple;
                if (remainder == 0) return numToRound;

                // Rounds up to the next multiple, so 17 with multiple 5 gives 20; for a negative
                // numToRound the remainder is negative, so -17 gives -17 + 5 + 2 = -10.
                return numToRound + multiple - remainder;
            }
            catch
            {
            }

            return numToRound;
        }

        /// <summary>
        ///  Rounds to the nearest fraction; example usage 24.1613 with denominator 16
        /// </summary>
        public double Round2NearestFracInch(double val2round, double denominator)
        {
            try
            {
                // A zero or negative denominator falls back to 1, so the result rounds to a whole
                // number.
                denominator = denominator > 0 ? denominator : 1.0;

                // Scaling by the denominator makes each step 1/denominator; 24.1613 x 16 = 386.58,
                // which rounds to 387, and 387 / 16 = 24.1875. Math.Round uses banker's rounding
                // at exact halves.
                return Math.Round(val2round * denominator, 0) / denominator;
            }
            catch
            {
            }

            return val2round;
        }

        /// <summary>
        ///  Rounds double based on a max to cap off the decimal portions. Example: "1.45946542" with a dec length of 6 returns the value 1.459465
        /// </summary>
        public double CutMyDoubleByDecimalLength(double MyDouble, int DecCutoff)
        {
            try
            {
                // Splits on '.' only; under a culture that uses ',' as its decimal separator, or
                // in exponent output such as "1E-07", there are not two parts and the value is
                // returned as it was.
                string[] cut = MyDouble.ToString("R").Split('.');
                if (cut.Length == 2)
                {
                    string strDecimal = cut[0];
                    string strFraction = cut[1];
                    // Truncates rather than rounds, so 1.4594659 cut to 6 places gives 1.459465.
                    if (strFraction.Length > DecCutoff) strFraction = strFraction.Substring(0, DecCutoff);

                    string strFinalNumber = strDecimal + "." + strFraction;

                    if (IsNumeric(strFinalNumber))
                        MyDouble = Convert.ToDouble(strFinalNumber);
                }

                return MyDouble;
            }
            catch
            {
            }

            return MyDouble;
        }
        /// <summary>
        ///  Compares 2 doubles and determines if they are equal based on a 'tolerance' basically the max precision for comparison. <br/>
        ///  2 nanometers are the same if their difference is at or lower than delta (ex: delta of .50 = consider nanoX equal to nanoY if they are within .5 of each other).
        /// </summary>
        public bool AreEqualWithinTolerance(double a, double b, double delta)
        {
            try
            {
                //this is the easy part, if a == b, return 'true'
                if (a == b)
                    return true;


                double diff = 0.0;
                if (a > b)
                {
                    diff = a - b;
                }
                else
                {
                    diff = b - a;
                }

                // Because of <= a difference exactly equal to delta counts as equal; if either
                // value is NaN this returns false.
                if (diff <= delta)
                    return true;

                return false;
            }
            catch
            {
            }

            return false;
        }
        /// <summary>
        ///  Gets the length of the decimal part of the double. Example .12345 returns 5
        /// </summary>
        public int GetDecimalCount(double val)
        {
            try
            {
                var ndecount = 0;
                // Counts the characters after '.' in the current culture's default formatting,
                // which can be fewer than the stored digits and returns 0 for exponent forms.
                string[] split = val.ToString().Split('.');
                if (split.Length == 2)
                {
                    ndecount = split[1].Length;
                }

                return ndecount;
            }
            catch
            {

            }

            return 0;
        }

        /// <summary>
        ///  Computes the board feet based on length, width, thickness (in inches)
        /// </summary>
        public double GetBoardFeet(double thick_inches, double width_inches, double length_inches)
        {
            try
            {
                if (length_inches <= 0) return 0.0;

                // Thickness and width are rounded up to whole inches before multiplying, so 0.75 x
                // 3.5 is treated as 1 x 4; length is not rounded.
                var dthick = Convert.ToInt32(Math.Ceiling((decimal)thick_inches));
                var dwidth = Convert.ToInt32(Math.Ceiling((decimal)width_inches));
                double dlength_ft = length_inches / 12.0;

                // Board feet = thick(in) x width(in) x length(ft) / 12; for example 1 x 12 x 96
                // inches gives 1 x 12 x 8 / 12 = 8.
                return (dthick * dwidth * dlength_ft) / 12.0;
            }
            catch
            {
            }

            return 0.0;
        }


        /// <summary>
        ///  Extracts int value from string (example "1-16" equals 116)
        /// </summary>
        public long? VBVal(string sInput)
        {
            string result = string.Empty;
            // Concatenates every digit run before any decimal point in order, so "1-16" yields "1"
            // then "-16", giving "1-16", which fails IsNumeric and returns null rather than 116;
            // "1 16" yields "116" and "12.5" yields "12".
            foreach (Match match in Regex.Matches(sInput.Split('.')[0], @"-?[0-9]\d*"))
            {
                result = result + match;
            }

            try
            {
                return IsNumeric(result) ? Convert.ToInt64(result) : (long?)null;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        ///  Cleans a float to a certain precision value (example 5.6999999 that has decimal count of 7, in 5 precision = 5.7)
        /// </summary>
        public float CleanFloat(float numval, int precision = 5)
        {
            try
            {
                var sprecisionPerRound = "0.";
                for (var npr = 0; npr < precision; npr++)
                {
                    sprecisionPerRound = $"{sprecisionPerRound}#";
                }

                // The "0.###" format rounds to the given number of places and drops trailing
                // zeros; decimal.Parse then reads that text back, for example 5.6999999 becomes
                // "5.7".
                return (float)decimal.Parse(numval.ToString(sprecisionPerRound), System.Globalization.NumberStyles.Float);
            }
            catch
            {
            }

            return numval;
        }

        /// <summary>
        ///  Wrapper for 'AreEqualWithinTolerance'
        /// </summary>
        public bool EqualWithinDecimalTolerance(double val1, double val2, int dectolerance)
        {
            try
            {
                // The int tolerance is used as an absolute delta, so 2 means the two values are
                // equal when within 2.0 of each other.
                return AreEqualWithinTolerance(val1, val2, dectolerance);
            }
            catch (Exception ex)
            {
            }

            return false;
        }

        /// <summary>
        ///  Returns the first value in the list that 'value' divides evenly into
        /// </summary>
        public double DividesEvenlyInto(System.Collections.Generic.List<double> doubles, double value)
        {
            var outval = value;

            try
            {
                if (doubles == null) return outval;
                if (doubles.Count <= 0) return outval;

                foreach(var nval in doubles)
                {
                    // Passes value as the divisor, so the result is the first list entry that is
                    // an exact multiple of value; if none is, value itself is returned.
                    var bval = DividesEvenly(value, nval);
                    if (bval == true)
                        return nval;
                }
            }
            catch (Exception ex)
            {
            }

            return outval;
        }

        /// <summary>
        ///  Returns true if 'num' divides evenly into 'into'
        /// </summary>
        public bool DividesEvenly(double num, double into)
        {
            try
            {
                // The first argument is the divisor, so DividesEvenly(3, 9) is true.
                // Floating-point % can leave a small remainder, for example 0.3 % 0.1, and then
                // this returns false.
                return into % num == 0;
            }
            catch
            {

            }

            return false;
        }
    }
}
