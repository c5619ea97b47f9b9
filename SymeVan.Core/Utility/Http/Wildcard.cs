using System.Text.RegularExpressions;

namespace SymeVan.Core.Utility.Http
{
    /// <summary>
    /// A pattern in which * stands for any text and ? for one character, matched whole.
    /// </summary>
    public class Wildcard : Regex
    {
        public Wildcard(string pattern, RegexOptions options)
            : base("^" + Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", options)
        {
        }
    }
}
