using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SBase
{
    /// <summary>
    /// Reading and writing JSON tokens that may be missing.
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>True when the token is missing, null, an empty string or an empty array or object.</summary>
        public static bool IsNullOrEmpty(this JToken pToken)
        {
            // Undefined counts as empty. An array or object holding only nulls has values, so it
            // is not empty.
            return pToken == null || pToken.Type == JTokenType.Null || pToken.Type == JTokenType.Undefined ||
                   (pToken.Type == JTokenType.String && (string)pToken == string.Empty) ||
                   ((pToken.Type == JTokenType.Array || pToken.Type == JTokenType.Object) && pToken.HasValues == false);
        }

        /// <summary>The token as an array; an empty one when it is not an array.</summary>
        public static JArray GetArray(this JToken pToken)
        {
            // A null token also yields a new, unattached empty array.
            return pToken as JArray ?? new JArray();
        }

        /// <summary>The token as JSON text on one line.</summary>
        public static string ConvertJsonToString(this JToken pToken)
        {
            return pToken.ToString(Formatting.None);
        }

        /// <summary>The token's value as T; the default of T when it is missing or null.</summary>
        public static T GetValue<T>(this JToken pToken)
        {
            // Only a missing token or a JSON null gives default. Every other token goes to
            // ToObject.
            return pToken == null || pToken.Type == JTokenType.Null ? default(T) : pToken.ToObject<T>();
        }
    }
}
