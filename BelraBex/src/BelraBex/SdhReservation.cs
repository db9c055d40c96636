using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// A reservation, as far as its documents need it.
    /// </summary>
    public class SdhReservation
    {
        public int ReservationID { get; set; }
        public int RateNameID { get; set; }
        /// <summary>The reservation's own rate (a rate name of its own) when above 0.</summary>
        public int CustomRateID { get; set; }
        public bool ExcludeLocalPricePDF { get; set; }
        public bool ExcludeForeignPricePDF { get; set; }

        /// <summary>
        /// The foreign currency that amounts are shown in, from the table ExchangeRates.
        /// </summary>
        public static class ApplyExchangeRate
        {
            /// <summary>The reservation's currency and rate; the venue's default (ReservationID -1) when it has none or for -1.</summary>
            public static ExchangeCurrencyInfo GetExchangeCurrencyInfo(int pReservationID)
            {
                // These defaults hold when ExchangeRates has neither the reservation's row nor the
                // -1 row: the venue's own currency at rate 1, so amounts are shown unchanged.
                ExchangeCurrencyInfo info = new ExchangeCurrencyInfo { CurrencyNumber = GarletorCache.ActiveVenue.CurrencyNumber, ExchangeRate = 1 };
                using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Sorting by ReservationID descending puts the reservation's own row ahead of
                    // the -1 default; e.g. with rows for 57 and -1, reservation 57 gets its own.
                    iDB.CreateCommand("SELECT CurrencyNumber, ExchangeRate FROM ExchangeRates WHERE ReservationID IN (@ReservationID, -1) ORDER BY ReservationID DESC LIMIT 1");
                    iDB.AddParameter("@ReservationID", System.Data.DbType.Int32, pReservationID);
                    using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            info.CurrencyNumber = iDB.SQLGetId(reader, 0);
                            info.ExchangeRate = iDB.SQLGetDecimal(reader, 1);
                        }
                    }
                }
                return info;
            }
        }
    }

    /// <summary>
    /// A foreign currency and its rate: how many units of the venue's currency one unit of it costs.
    /// </summary>
    public class ExchangeCurrencyInfo
    {
        public int CurrencyNumber { get; set; }
        /// <summary>
        /// Venue units per foreign unit: at 12.5, an amount of 250 in the venue's currency shows as
        /// 20.
        /// </summary>
        public decimal ExchangeRate { get; set; }
    }
}
