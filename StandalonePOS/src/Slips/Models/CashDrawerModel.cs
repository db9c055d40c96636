/*
 * Plain data holder that pairs a user ID with a POS terminal ID.
 */
namespace StandalonePOS.Slips.Models
{
    public class CashDrawerModel
    {
        public int UserID { get; set; }
        public int POSTerminalID { get; set; }
    }
}
