namespace BelraBex.Structs
{
    /// <summary>A tax of the table Taxes.</summary>
    public struct TaxInfo
    {
        public string mName;
        /// <summary>
        /// A double, unlike the decimal amounts the tax applies to, so convert before multiplying.
        /// </summary>
        public double mPercentage;
        /// <summary>The tax category the fiscal device (ESD) knows it by, e.g. 01 standard.</summary>
        public string mESDTaxCategoryCode;
    }
}
