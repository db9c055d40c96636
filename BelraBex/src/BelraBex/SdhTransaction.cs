using System;

namespace BelraBex
{
    /// <summary>
    /// A transaction of a folio or account.
    /// </summary>
    public partial class SdhTransaction
    {
        /// <summary>
        /// A transaction as a document shows it: a sale (mProductID), an expense (mExpenseTypeID) or a payment
        /// (mPaymentTypeID). Amounts include tax; mLevies is the levy charged on it (mLevyID), incl. its tax mLevyTaxes.
        /// </summary>
        public struct sTransDispInfo
        {
            /// <summary>
            /// Which of mProductID, mExpenseTypeID or mPaymentTypeID is filled tells whether the
            /// transaction is a sale, an expense or a payment.
            /// </summary>
            public int mProductID;
            public int mExpenseTypeID;
            public int mPaymentTypeID;
            /// <summary>The rate name of the package the transaction belongs to; below 0 when none.</summary>
            public int mPackageID;
            public int mRateNameID;
            public int mLevyID;
            public DateTime mDateEffective;
            public DateTime mBankDate;
            public string mDescription;
            public int mQuantity;
            public decimal mAmount;
            public decimal mTax;
            public decimal mLevies;
            public decimal mLevyTaxes;

            /// <summary>
            /// Two-digit day, abbreviated month name and two-digit year; month names follow the
            /// current culture.
            /// </summary>
            public string mDateEffectiveShort { get { return mDateEffective.ToString("dd-MMM-yy"); } }

            /// <summary>
            /// Same format as mDateEffectiveShort, so both date columns read alike.
            /// </summary>
            public string mBankDateShort { get { return mBankDate.ToString("dd-MMM-yy"); } }
        }
    }
}
