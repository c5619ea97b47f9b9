using System.Collections.Specialized;
using System.Web;

namespace SymeVan.Core.Utility.Http
{
    /// <summary>
    /// The keys and values of a query string such as "?a=1&amp;b=2".
    /// </summary>
    public class UrlEncodingParser : NameValueCollection
    {
        public UrlEncodingParser(string query)
        {
            this.Add(HttpUtility.ParseQueryString(query ?? string.Empty));
        }
    }
}
