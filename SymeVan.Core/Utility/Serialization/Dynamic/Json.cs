using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SymeVan.Core.Utility.Serialization.Dynamic
{
    public static class Json
    {
        /// <summary>
        /// Parses JSON text into a node read dynamically, e.g. json["event"].ToString(); null where
        /// the text is no JSON. The text is already decoded, so the encoding is not needed.
        /// </summary>
        public static dynamic Parse(string text, Encoding encoding)
        {
            try
            {
                return JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
