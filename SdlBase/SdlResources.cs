using System.Collections.Generic;

namespace SdlBase
{
    /// <summary>
    /// The desktop client's texts.
    /// </summary>
    public static class SdlResources
    {
        private static readonly Dictionary<string, string> mValues = new Dictionary<string, string>
        {
            { "strHExpType", "Expense Type" },
            { "strMayNotEmpty", "The name may not be empty." },
            { "strDescNotEmpty", "The description may not be empty." },
        };

        /// <summary>The text of a key; the key itself when it has none.</summary>
        public static string getValue(string pKey)
        {
            return mValues.TryGetValue(pKey, out string lValue) ? lValue : pKey;
        }
    }
}
