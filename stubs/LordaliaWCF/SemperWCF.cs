// Stand-in for the data contracts of the desktop client's WCF service reference under its old name (SemperWCF):
// the venue record that the venue settings form edits.
using SdlBase.LordaliaWCF;

namespace SdlBase.SemperWCF.Structs
{
    public struct ComboStruct
    {
        public string Text { get; set; }
    }

    /// <summary>The venue's settings.</summary>
    public class SdlVenueInfo
    {
        /// <summary>Bit flags of the replicated data, per server.</summary>
        public int ReplicateOptionsMaster { get; set; }
        public int ReplicateOptionsSlave1 { get; set; }
        public int ReplicateOptionsSlave2 { get; set; }
        /// <summary>Comma list of report server names.</summary>
        public string ReportServers { get; set; }
        /// <summary>Format (1 based) and template (0 based) of the pro forma, invoice, deposit, quotation and waitlist documents.</summary>
        public int[] DocumentFormats { get; set; } = { 1, 1, 1, 1, 1 };
        public int[] DocumentTemplates { get; set; } = { 0, 0, 0, 0, 0 };
        public bool ConvertCustDocPDF { get; set; }
        public string LevyHeading { get; set; }
        public string POSRemoteResIPAddr { get; set; }
        public int POSRemoteResIPPort { get; set; }
        public string NightsBridgeBBID { get; set; }
        public bool POSRemoteResPostCasualSales { get; set; }
        public bool ManageRESGratuities { get; set; }
        public bool ManagePOSGratuities { get; set; }
        public SdlInterfaces Interfaces { get; set; } = new SdlInterfaces();
    }
}
