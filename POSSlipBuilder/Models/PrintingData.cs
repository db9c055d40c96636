using System.Collections.Generic;

namespace POSSlipBuilder.Models
{
    /// <summary>
    /// Everything a POS terminal's print queue is given to print in one round.
    /// </summary>
    public class PrintingData
    {
        public List<SlipData> SlipData { get; set; }

        public List<DocketConstructionData> DocketData { get; set; }

        public List<CashDrawerConstructionData> CashDrawerData { get; set; }
    }
}
