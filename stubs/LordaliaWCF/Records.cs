// Stand-in for the data contracts of the desktop client's WCF service reference (LordaliaWCF):
// the records the server hands to the client. A generated proxy exposes them as public properties.
using System;

namespace SdlBase.LordaliaWCF
{
    /// <summary>An expense type (ids 1 to 999 are the fixed system records).</summary>
    public class SdlExpenseType
    {
        public int ExpenseTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsCredit { get; set; }
        public bool IsActive { get; set; }
        public bool RepByEffDate { get; set; }
        public bool ShowAsRefund { get; set; }
        public bool IsTaxable { get; set; }
        public int TaxID { get; set; }
        public string ESDGoodsCode { get; set; }
        public string ESDCategoryCode { get; set; }
        public string ESDMeasureUnit { get; set; }
        public bool ESDIsService { get; set; }
    }

    /// <summary>A user of the desktop client.</summary>
    public class SdlUser
    {
        public int UserID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>The venue's interface settings: its fiscal device (ESD) and its currency, the Zapper currency and the Booking.com review user.</summary>
    public class SdlInterfaces
    {
        public int ESDDeviceID { get; set; }
        public string ESDPosSerialNumber { get; set; }
        public string ESDPosVendor { get; set; }
        public string ESDIP { get; set; }
        public int ESDPort { get; set; }
        public string ESDSerialPort { get; set; }
        public DateTime ESDStartDate { get; set; } = DateTime.Today;
        /// <summary>The code of the ESD's currency (as the ESD's measurement units, a name shows it).</summary>
        public string ESDCurrency { get; set; }
        public string ZapperCurrency { get; set; }
        public int BDCReviewUserID { get; set; }
    }
}

namespace SdlBase.LordaliaWCF.Enums
{
    /// <summary>ESD devices, numbered as the venue form's device list.</summary>
    public enum ESDDevices { ePrinterSpoolDSICSID = 4 }

    /// <summary>Ids of fixed expense type records.</summary>
    public enum ExpenseValues { DefaultPayment = 1, BadDebt = 2 }

    public enum ActivityCategory { Data }
}

namespace SdlBase.LordaliaWCF.Structs
{
    /// <summary>A tax type.</summary>
    public class TaxInfo
    {
        public int mTaxID { get; set; }
        public string mName { get; set; }
        public bool mIsActive { get; set; }
        public bool mIsDefault { get; set; }
    }
}
