/*
 * Converts colors between System.Drawing.Color and text forms (#RRGGBB, #AARRGGBB, rgb(...),
 * rgba(...), CSS names), and maps numbers such as percentages, heat, board feet and sizes onto
 * display colors. The methods are independent instance calls. The parsers lean on
 * IsHexColorString, and the hex writers use RgbColorToHexString or the hexDigits table. The only
 * shared state is the static Random used by GenerateRandomHtmlColor. Every method catches all
 * exceptions inside itself and returns a fixed fallback such as Color.Transparent, "transparent",
 * "white" or TransparentColorHtml, so callers never see an error.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace ColorHelper
{
    public class ColorHelp
    {
        /// <summary>
        /// Upper-case hex digit lookup for ColorToHexString, indexed by a nibble 0..15; the byte
        /// 0xC8 yields 'C' from its high nibble and '8' from its low one.
        /// </summary>
        private char[] hexDigits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        public const string CompletedColorHtml = "#32CD32";
        /// <summary>
        /// Written in AARRGGBB order as alpha 00 white. It is the failure value of
        /// GenerateRandomHtmlColor, Size2dToColor and ColorToHexString.
        /// </summary>
        public const string TransparentColorHtml = "#00FFFFFF";

        private static Random rd = new Random();

        /// <summary>
        /// Picks each RGB channel from min..max-1 and formats it with ColorTranslator.ToHtml, which
        /// writes #RRGGBB for such unnamed colors and leaves alpha out of the text. With the
        /// defaults the channels stay in 120..229, giving mid to light colors. If min exceeds max
        /// or alpha is outside 0..255, the call throws and TransparentColorHtml is returned.
        /// </summary>
        public string GenerateRandomHtmlColor(int alpha = 50,int min=120,int max=230)
        {
            try
            {
                // One Random is shared by all calls, so calls made in quick succession still
                // differ. Next excludes max, so channels fall in min..max-1.
                int r = rd.Next(min, max);
                int g = rd.Next(min, max);
                int b = rd.Next(min, max);
                string retStr = System.Drawing.ColorTranslator.ToHtml(Color.FromArgb(alpha, r,g,b));
                
                retStr.Replace("#", "");

                return retStr;
            }
            catch (Exception)
            {
            }
            return TransparentColorHtml;
        }

        /// <summary>
        /// Matches only fully transparent white, the ARGB of TransparentColorHtml, and not other
        /// colors with zero alpha.
        /// </summary>
        public bool IsRgbColorTransparent(Color color)
        {
            try
            {
                return color.A == 0 && color.R == 255 && color.G == 255 && color.B == 255;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Bands a percentage. Zero or less, or NaN, gives Color.Transparent. Above 0 up to 50
        /// gives Violet, above 50 and below 100 DodgerBlue, and 100 or more #7CE5B4. The chosen RGB
        /// is then paired with the given alpha, so percent 75 with alpha 128 gives DodgerBlue at
        /// half opacity.
        /// </summary>
        public Color GetStatusColor(double percent,int alpha=255)
        {
            try
            {
                Color rgb = Color.Transparent;
                if (percent > 0)
                {
                    rgb = Color.Violet;
                    // The checks run in rising order and later ones overwrite earlier ones, so the
                    // last threshold passed decides the color.
                    if (percent > 50)
                    {
                        rgb = Color.DodgerBlue;
                    }
                    if (percent >= 100)
                    {
                        rgb = ColorTranslator.FromHtml("#7CE5B4");
                    }
                }
                else
                {
                    return Color.Transparent;
                }
                rgb = Color.FromArgb(alpha,rgb);
                return rgb;
            }
            catch (Exception)
            {
            }
            return Color.Transparent;
        }

        /// <summary>
        /// Scales heat against max to a percentage and picks a color in steps of 10. For example,
        /// heat 45 of max 100 is 45%, which is above 40, so Orange. From just above 0 up to 10, no
        /// step applies and the RGB of Color.Transparent (white) is kept. The string comes from
        /// RgbColorToHexString without transparency, so alpha never appears in it.
        /// </summary>
        public string Get10HeatColor(double heat,double max,int alpha=0)
        {
            try
            {
                // A max of zero or less becomes 1 to avoid dividing by zero; heat 0.5 with max 0
                // then reads as 50%.
                if(max <= 0)
                {
                    max = 1;
                }
                double percent = (heat / max);
                percent = percent * 100;
                Color rgb = Color.Transparent;
                // Zero or negative heat returns the CSS keyword instead of a hex string.
                if (percent <= 0)
                {
                    return "transparent";
                }
                else
                {
                    if (percent > 10)
                    {
                        rgb = Color.LightBlue;
                    }
                    if (percent > 20)
                    {
                        rgb = Color.LightCyan;
                    }
                    if (percent > 30)
                    {
                        rgb = Color.LightYellow;
                    }
                    if (percent > 40)
                    {
                        rgb = Color.Orange;
                    }
                    if (percent > 50)
                    {
                        rgb = Color.OrangeRed;
                    }
                    // Values from above 50 up to just under 100 stay OrangeRed; only 100 or more
                    // becomes Red.
                    if (percent >= 100)
                    {
                        rgb = Color.Red;
                    }
                }

                rgb = Color.FromArgb(alpha, rgb);

                return RgbColorToHexString(rgb);
            }
            catch (Exception)
            {
            }
            return "transparent";
        }

        /// <summary>
        /// Writes each channel as two upper-case hex digits. Color.FromArgb(128,255,0,0) gives
        /// #FF0000, or #80FF0000 with dotransparency, where alpha comes first.
        /// </summary>
        public string RgbColorToHexString(Color clr,bool dotransparency=false)
        {
            string strclr = "transparent";
            try
            {
                if (!dotransparency)
                {
                    strclr = String.Format("#{0:X2}{1:X2}{2:X2}", clr.R, clr.G, clr.B);
                }
                else
                {
                    strclr = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}",clr.A, clr.R, clr.G, clr.B);
                }

                return strclr;
            }
            catch (Exception)
            {
            }
            return strclr;
        }

        /// <summary>
        /// Strings that IsHexColorString rejects, such as color names, go to
        /// ColorTranslator.FromHtml. Strings that pass have every '#' removed and are parsed as a
        /// hex integer, so "#1E90FF" gives R 30, G 144, B 255. Letters past F make the parse throw
        /// and return Color.Transparent.
        /// </summary>
        public Color HexStringToRgbColor(string str)
        {
            Color ret = Color.Transparent;
            try
            {
                if (!IsHexColorString(str))
                {
                    ret = ColorTranslator.FromHtml(str);
                    return ret;
                }
                int colorValue = Int32.Parse(str.Replace("#", ""), System.Globalization.NumberStyles.HexNumber);
                // Only the low 24 bits are used, so any alpha byte in an eight-digit value is
                // masked off and the result is always opaque. For example, (0x1E90FF & 0xFF0000)
                // >> 16 is 0x1E, which is 30.
                return Color.FromArgb((colorValue & 0xFF0000) >> 16, (colorValue & 0x00FF00) >> 8, (colorValue & 0x0000FF));
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Turns "rgb(r,g,b)" into #RRGGBB through ColorTranslator.ToHtml. Spaces are removed
        /// first, so "rgb(30, 144, 255)" becomes "#1E90FF". Null, empty or unmatched input gives
        /// "white".
        /// </summary>
        public string RgbString2HexColor(string rgb)
        {
            string ret = "white";
            if (string.IsNullOrEmpty(rgb))
            {
                return ret;
            }
            rgb = rgb.Replace(" ", "");
            if (string.IsNullOrEmpty(rgb))
            {
                return ret;
            }
            try
            {
                // Hex input is returned as given, minus its spaces.
                if (IsHexColorString(rgb))
                {
                    return rgb;
                }

                // [rgb(]+ accepts any run of the letters r, g, b and '(' as the prefix. IsMatch
                // finds the pattern anywhere in the string, not only as a whole.
                var regex = new Regex(@"[rgb(]+\d{1,3},\d{1,3},\d{1,3}[)]");
                if (!regex.IsMatch(rgb))
                {
                    return ret;
                }
                var regex1 = new Regex(@"\d{1,3}");
                var ms = regex1.Matches(rgb);
                if (ms.Count <= 0)
                {
                    return ret;
                }
                // Exactly three digit runs are needed; any other count returns white.
                if (ms.Count != 3)
                {
                    return ret;
                }
                // A channel above 255 makes Color.FromArgb throw, and the catch leaves the result
                // as white.
                var r = Convert.ToInt32(ms[0].Value);
                var g = Convert.ToInt32(ms[1].Value);
                var b = Convert.ToInt32(ms[2].Value);

                ret = System.Drawing.ColorTranslator.ToHtml(Color.FromArgb(r, g, b));

            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Accepts a '#' plus six characters unchanged, rgba(r,g,b,a), or rgb(r%,g%,b%). It returns
        /// ColorTranslator.ToHtml of the color built from the first three numbers, so alpha never
        /// shows in the output. Failures give "transparent".
        /// </summary>
        public string RgbaString2HexColor(string rgb)
        {
            string ret = "transparent";
            if (string.IsNullOrEmpty(rgb))
            {
                return ret;
            }
            rgb = rgb.Replace(" ", "");
            if (string.IsNullOrEmpty(rgb))
            {
                return ret;
            }
            try
            {
                var regex0 = new Regex(@"[#][A-Za-z0-9][A-Za-z0-9][A-Za-z0-9][A-Za-z0-9][A-Za-z0-9][A-Za-z0-9]");
                if (regex0.IsMatch(rgb))
                {
                    return rgb;
                }
                bool ispercent = false;

                // The alpha part must be digits followed by ",dd" or ".dd", so
                // "rgba(10,20,30,0.5)" matches through "0" and ".5".
                var regex = new Regex(@"[rgba(]+\d{1,3},\d{1,3},\d{1,3},(\d+)(,\d{1,2}|\.\d{1,2})[)]");
                if (!regex.IsMatch(rgb))
                {
                    var regex2 = new Regex(@"[rgb(]+\d{1,3}[%][,]\d{1,3}[%][,]\d{1,3}[%][)]");
                    if (!regex2.IsMatch(rgb))
                    {
                        return ret;
                    }
                    ispercent = true;
                }
                var regex1 = new Regex(@"\d{1,3}");
                var ms = regex1.Matches(rgb);
                if (ms.Count <= 0)
                {
                    return ret;
                }
                // Only the first three matches are read. For "rgba(10,20,30,0.5)" the matches are
                // 10, 20, 30, 0 and 5, and the last two are ignored.
                if (ms.Count < 3)
                {
                    return ret;
                }
                var r = Convert.ToInt32(ms[0].Value);
                var g = Convert.ToInt32(ms[1].Value);
                var b = Convert.ToInt32(ms[2].Value);
                var a = 1;
                if (ispercent)
                {
                    // Percentages scale to 0..255 with truncating integer division; 50% gives
                    // 255*50/100 = 127.
                    r = 255 * r / 100;
                    g = 255 * g / 100;
                    b = 255 * b / 100;
                }

                ret = System.Drawing.ColorTranslator.ToHtml(Color.FromArgb(a, r, g, b));

            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Steps every 1000 board feet, each strictly greater than its threshold. Exactly 1000
        /// stays DarkOrange, 1000.5 is Purple and anything above 10000 is Black. Zero, negative and
        /// NaN inputs all give DarkOrange.
        /// </summary>
        public Color GetProductivityColor(double BoardFeet)
        {
            try
            {
                Color ret = System.Drawing.Color.DarkOrange;
                if (BoardFeet > 1000)
                {
                    ret = System.Drawing.Color.Purple;
                }
                if (BoardFeet > 2000)
                {
                    ret = System.Drawing.Color.Blue;
                }
                if (BoardFeet > 3000)
                {
                    ret = System.Drawing.Color.SpringGreen;
                }
                if (BoardFeet > 4000)
                {
                    ret = System.Drawing.Color.Lime;
                }
                if (BoardFeet > 5000)
                {
                    ret = System.Drawing.Color.Brown;
                }
                if (BoardFeet > 6000)
                {
                    ret = System.Drawing.Color.Red;
                }
                if (BoardFeet > 7000)
                {
                    ret = System.Drawing.Color.DarkRed;
                }
                if (BoardFeet > 8000)
                {
                    ret = System.Drawing.Color.Magenta;
                }
                if (BoardFeet > 9000)
                {
                    ret = System.Drawing.Color.DimGray;
                }
                if (BoardFeet > 10000)
                {
                    ret = System.Drawing.Color.Black;
                }

                return ret;
            }
            catch (Exception)
            {

            }
            return Color.Transparent; 
        }
        /// <summary>
        /// Turns a width and length into a grey or magenta tint. For w 0.5 and l 10, w becomes 1.0,
        /// max = 1*10 = 10, red = 255-10 = 245 and g = 255-100 = 155, giving #F59BF5.
        /// </summary>
        public string Size2dToColor(double w, double l)
        {

            try
            {
                w = w <= 0 ? 1 : w;
                l = l <= 0 ? 1 : l;
                // A width larger than the length is replaced by 1, not swapped with it.
                w = w > l ? 1 : w;

                w = w * 2.0;

                int max = (int)Math.Ceiling(w) * (int)Math.Ceiling(l);

                int red = 255 - ((int)Math.Ceiling(w) * max);
                int g = 255 - ((int)Math.Ceiling(l) * max);
                // A channel at zero or below is reset to 255 rather than held at 0. For w 1 and l
                // 20, max is 40 and g is 255-800, which becomes 255.
                red = red <= 0 ? 255 : red;
                g = g <= 0 ? 255 : g;
                // Blue copies red, so only green differs from the other two channels.
                int b = red;

                return ColorTranslator.ToHtml(Color.FromArgb(red, g, b));
            }
            catch (Exception)
            {
            }
            return TransparentColorHtml;
        }

        /// <summary>
        /// Writes R, G and B as six upper-case hex digits, high nibble first, with no '#' and no
        /// alpha. DodgerBlue gives "1E90FF", unlike the #-prefixed output of RgbColorToHexString.
        /// </summary>
        public string ColorToHexString(Color color)
        {
            try
            {
                byte[] bytes = new byte[3];
                bytes[0] = color.R;
                bytes[1] = color.G;
                bytes[2] = color.B;
                char[] chars = new char[bytes.Length * 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    int b = bytes[i];
                    chars[i * 2] = hexDigits[b >> 4];
                    chars[i * 2 + 1] = hexDigits[b & 0xF];
                }
                return new string(chars);
            }
            catch (Exception)
            {
            }
            return TransparentColorHtml;
        }

        /// <summary>
        /// Returns true for a matching rgba(...) string. It also returns true for any spaceless
        /// input with at least three digit runs, so "rgb(1,2,3)" and "1,2,3" count too.
        /// </summary>
        public bool IsRgbaString(string rgb)
        {
            if (string.IsNullOrEmpty(rgb))
            {
                return false;
            }
            rgb = rgb.Replace(" ", "");
            if (string.IsNullOrEmpty(rgb))
            {
                return false;
            }
            try
            {
                var regex = new Regex(@"[rgba(]+\d{1,3},\d{1,3},\d{1,3},(\d+)(,\d{1,2}|\.\d{1,2})[)]");
                if (regex.IsMatch(rgb))
                {
                    return true;
                }
                var regex1 = new Regex(@"\d{1,3}");
                var ms = regex1.Matches(rgb);
                if (ms.Count <= 0)
                {
                    return false;
                }
                if (ms.Count < 3)
                {
                    return false;
                }
                return true;

            }
            catch (Exception)
            {
            }
            return false;

        }
        public bool IsHexColorString(string rgb)
        {
            if (string.IsNullOrEmpty(rgb))
            {
                return false;
            }
            rgb = rgb.Replace(" ", "");
            if (string.IsNullOrEmpty(rgb))
            {
                return false;
            }
            try
            {
                // The pattern can sit anywhere in the spaceless string and takes any six letters
                // or digits. "#1E90FF", "#80FF0000" and "#GGGGGG" all pass.
                var regex = new Regex(@"[#][A-Za-z0-9][A-Za-z0-9][A-Za-z0-9][A-Za-z0-9][A-Za-z0-9][A-Za-z0-9]");
                if (regex.IsMatch(rgb))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
