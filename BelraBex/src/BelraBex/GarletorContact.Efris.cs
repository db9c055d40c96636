namespace BelraBex
{
    /// <summary>
    /// The contact as a buyer on fiscal invoices: the tax register's name, address and kind of taxpayer.
    /// </summary>
    public partial class GarletorContact
    {
        public string BuyerRegName { get; set; }
        public string BuyerAddress { get; set; }
        /// <summary>
        /// Not filled by the GarletorContact(int) constructor; the caller sets it.
        /// </summary>
        public SdhContact.BuyerType BuyerType { get; set; }
    }
}
