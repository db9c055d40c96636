using System.Globalization;

namespace SBase
{
    /// <summary>
    /// How amounts are written on documents.
    /// </summary>
    public static class FormatExtensions
    {
        /// <summary>An amount with thousands separators and two decimals, e.g. 1,234.50.</summary>
        public static string CurrenceyFormat(this decimal pValue)
        {
            // Invariant culture keeps the comma and point whatever the machine's locale.
            return pValue.ToString("#,##0.00", CultureInfo.InvariantCulture);
        }
    }
}
