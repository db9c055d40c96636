namespace BelraBex.Structs
{
    /// <summary>A levy of the table Levies.</summary>
    public struct LevyInfo
    {
        /// <summary>
        /// The same kind of id as sTransDispInfo.mLevyID.
        /// </summary>
        public int mLevyID;
        public Enums.LevyAmountTypes mAmountType;
        /// <summary>The percentage or the fixed amount, by mAmountType.</summary>
        public double mAmount;
        /// <summary>The tax category the fiscal device (ESD) knows it by; empty when it is not declared.</summary>
        public string mESDTaxCategoryCode;
    }
}
