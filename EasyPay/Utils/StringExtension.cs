/*
 * Reads the first number from display text. It is parsed with the invariant culture, so a dot is
 * the decimal point whatever the system locale.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace EasyPay.Utils
{
    public static class StringExtension
    {
        /// <summary> 文字中的第一个数，例如 "¥19.9/月" 为 19.9；没有数字时为 0 </summary>
        public static double GetDoubleFromString(this string text)
        {
            var match = Regex.Match(text ?? "", @"\d+(\.\d+)?");
            return match.Success ? double.Parse(match.Value, CultureInfo.InvariantCulture) : 0;
        }
    }
}
