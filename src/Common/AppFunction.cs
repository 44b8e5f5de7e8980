/*
 * Converts a hex color string with an optional '#' into a WPF Color, and strips leading and
 * trailing whitespace from a string with a regex.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace midano.Common
{
    public class AppFunction
    {
        public static Color GetHexToColor(string hexValue)
        {
            hexValue = hexValue.Replace("#", "");
            byte baseIndex = 0;
            // Alpha defaults to opaque 255 when only six digits are given.
            byte aValue = Convert.ToByte("ff", 16);

            // Only eight digits carry alpha first; "#80FF0000" gives A=128, R=255, G=0, B=0.
            if (hexValue.Length == 8)
            {
                aValue = Convert.ToByte(hexValue.Substring(baseIndex, 2), 16);
                baseIndex = 2;
            }

            byte rValue = Convert.ToByte(hexValue.Substring(baseIndex, 2), 16);
            baseIndex += 2;
            byte gValue = Convert.ToByte(hexValue.Substring(baseIndex, 2), 16);
            baseIndex += 2;
            byte bValue = Convert.ToByte(hexValue.Substring(baseIndex, 2), 16);

            Color result = Color.FromArgb(aValue, rValue, gValue, bValue);

            return result;
        }

        public static string Trim(string input)
        {
            string output = null;
            // Both alternatives can match empty text, so IsMatch is true for any input.
            Regex regex = new Regex("^\\s*|\\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);

            if (regex.IsMatch(input))
            {
                output = regex.Replace(input, "");
            }

            regex = null;

            return output;
        }
    }
}
