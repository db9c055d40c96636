namespace BelraBex.Enums
{
    /// <summary>How a levy's amount is given (Structs.LevyInfo.mAmountType).</summary>
    public enum LevyAmountTypes
    {
        /// <summary>A fixed amount per charge.</summary>
        Fixed = 0,
        /// <summary>A percentage of the amount it is charged on.</summary>
        Percentage = 1
    }
}
