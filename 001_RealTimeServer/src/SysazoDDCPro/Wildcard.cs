using System.Text.RegularExpressions;

namespace SysazoDDCPro
{
    /// <summary>
    /// A regular expression made from a wildcard pattern in which * stands for any run of
    /// characters and ? for one character; it matches the whole text.
    /// </summary>
    public class Wildcard : Regex
    {
        public Wildcard(string pattern, RegexOptions options) : base(WildcardToRegex(pattern), options)
        {
        }

        private static string WildcardToRegex(string pattern)
        {
            return "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        }
    }
}
