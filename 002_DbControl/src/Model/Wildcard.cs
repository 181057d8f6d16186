using System.Text.RegularExpressions;

namespace DbControl.Model
{
    /// <summary>
    /// Implements a search string pattern by searching with wildcards
    /// </summary>
    public class Wildcard : Regex
    {
        /// <summary>
        /// Calls the overload with default options
        /// </summary>
        /// <param name="pattern"></param>
        public Wildcard(string pattern)
            : base(WildcardToRegex(pattern))
        {            
        }

        /// <summary>
        /// Initializes a new instance of the Wildcard class when specifying custom options
        /// </summary>
        /// <param name="pattern">Wildcard pattern to be converted into a regular expression</param>
        /// <param name="options">Optional options for this regular expression</param>
        public Wildcard(string pattern, RegexOptions options)
            : base(WildcardToRegex(pattern), options)
        {
        }

        /// <summary>
        /// Returns the parsed regular expression string for an input wildcard pattern
        /// </summary>
        /// <param name="pattern">Wildcard pattern to be converted into a regular expression</param>
        public static string WildcardToRegex(string pattern)
        {
            // After escaping, only * and ? remain as wildcards; anchors force a whole-string
            // match. For example "ab*.t?t" becomes "^ab.*\.t.t$".
            return "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        }
    }
}
