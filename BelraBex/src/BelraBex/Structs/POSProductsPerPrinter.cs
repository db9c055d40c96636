using System.Collections.Generic;

namespace BelraBex.Structs
{
    /// <summary>
    /// The products of an order that print on one printer (e.g. drinks at the bar, food in the kitchen).
    /// </summary>
    public class POSProductsPerPrinter
    {
        public string PrinterName { get; set; }

        /// <summary>
        /// Not initialised here, so it stays null until a caller sets it.
        /// </summary>
        public List<int> ProductIDs { get; set; }
    }
}
