namespace BelraBex
{
    /// <summary>
    /// A product type, a row of the table ProductTypes.
    /// </summary>
    public class SdhProductType
    {
        public int ProductTypeID { get; set; }
        /// <summary>
        /// One of Enums.ProductTypeTypes, giving the kind of the type; it is a different value from
        /// ProductTypeID.
        /// </summary>
        public Enums.ProductTypeTypes ProductTypeType { get; set; }
    }
}
