// Stand-in for Realm (not served here): the string `Like` match that Realm offers in queries.
using System.Text.RegularExpressions;

namespace Realms
{
    public static class StringExtensions
    {
        /// <summary>
        /// Matches a pattern where `*` stands for any run of characters and `?` for one character.
        /// </summary>
        public static bool Like(this string str, string pattern, bool caseSensitive = true)
        {
            if (str == null || pattern == null) return false;
            var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(str, regex, caseSensitive ? RegexOptions.Singleline : RegexOptions.Singleline | RegexOptions.IgnoreCase);
        }
    }
}
