using System.Collections.Generic;
using System.Globalization;

namespace MileLio.Commons.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Formats with the invariant culture, since the result may be SQL text.
        /// </summary>
        public static string FormatString(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static string Flatten(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
