// Stand-in for the desktop client's WCF proxy (SdlDB.DBServer) and the server behind it:
// the server's records are kept in memory, and every record crosses the "wire" as a copy, as with a service call.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Xml.Serialization;
using SdlBase.LordaliaWCF.Enums;
using SdlBase.SemperWCF.Structs;

namespace SdlBase.LordaliaWCF
{
    public class DBServerClient
    {
        private readonly List<SdlExpenseType> mExpenseTypes = new List<SdlExpenseType>();
        private readonly List<SdlUser> mUsers = new List<SdlUser>();
        private SdlVenueInfo mVenue = new SdlVenueInfo();

        /// <summary>The ESD's measurement units (name, code).</summary>
        public List<KeyValuePair<string, string>> MeasurementUnits { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>The ESD's currencies (name, code).</summary>
        public List<KeyValuePair<string, string>> ESDCurrencies { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>The currencies Zapper takes.</summary>
        public List<ComboStruct> ZapperCurrencies { get; } = new List<ComboStruct>();

        public string SupervisorPassword { get; set; }

        /// <summary>The activity log.</summary>
        public List<string> Activities { get; } = new List<string>();

        public SdlExpenseType LoadExpenseType()
        {
            return new SdlExpenseType { Name = "", Description = "", IsActive = true, TaxID = -1 };
        }

        public List<SdlExpenseType> LoadAllExpenseTypes()
        {
            return mExpenseTypes.Select(copy).ToList();
        }

        /// <summary>Stores the expense type; a new one (id 0) gets the next id above the fixed records.</summary>
        public bool SaveExpenseType(ref SdlExpenseType pExpenseType)
        {
            if (pExpenseType.ExpenseTypeID <= 0)
                pExpenseType.ExpenseTypeID = Math.Max(1000, mExpenseTypes.Select(E => E.ExpenseTypeID + 1).DefaultIfEmpty(1000).Max());
            int lID = pExpenseType.ExpenseTypeID;
            mExpenseTypes.RemoveAll(E => E.ExpenseTypeID == lID);
            mExpenseTypes.Add(copy(pExpenseType));
            return true;
        }

        public List<SdlUser> LoadAllUsers()
        {
            return mUsers.Select(copy).ToList();
        }

        public void SaveUser(SdlUser pUser)
        {
            mUsers.RemoveAll(U => U.UserID == pUser.UserID);
            mUsers.Add(copy(pUser));
        }

        public void AddActivity(string pDescription, ActivityCategory pCategory, int pReferenceID, int pUserID)
        {
            Activities.Add($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {pCategory} ref {pReferenceID} user {pUserID}: {pDescription}");
        }

        public List<KeyValuePair<string, string>> GetESDMeasurementUnits()
        {
            return new List<KeyValuePair<string, string>>(MeasurementUnits);
        }

        public List<KeyValuePair<string, string>> GetESDCurrencies()
        {
            return new List<KeyValuePair<string, string>>(ESDCurrencies);
        }

        public List<ComboStruct> GetZapperCurrencies()
        {
            return new List<ComboStruct>(ZapperCurrencies);
        }

        /// <summary>Booking.com cannot be reached here: the retrieval only checks that the venue names a user to file the reviews under.</summary>
        public bool RetrieveBDCGuestReviews(out string pResult)
        {
            pResult = mVenue.Interfaces.BDCReviewUserID > 0 ? "" : "No user is set to receive the reviews";
            return pResult == "";
        }

        /// <summary>Asks the venue's ESD at its address whether it answers.</summary>
        public bool CheckESDStatus(ref string pMessage)
        {
            SdlInterfaces lESD = mVenue.Interfaces;
            try
            {
                using (TcpClient lClient = new TcpClient())
                {
                    if (lClient.ConnectAsync(lESD.ESDIP, lESD.ESDPort).Wait(3000)) return true;
                    pMessage = $"The device at {lESD.ESDIP}:{lESD.ESDPort} does not answer";
                }
            }
            catch (Exception lEx)
            {
                pMessage = (lEx.InnerException ?? lEx).Message;
            }
            return false;
        }

        public List<string> GetSerialPortNames()
        {
            return SerialPort.GetPortNames().ToList();
        }

        public SdlVenueInfo LoadVenue()
        {
            return copy(mVenue);
        }

        public void SaveVenue(SdlVenueInfo pVenue)
        {
            mVenue = copy(pVenue);
        }

        public bool CheckSupervisorPassword(string pPassword)
        {
            return !string.IsNullOrEmpty(SupervisorPassword) && pPassword == SupervisorPassword;
        }

        private static T copy<T>(T pRecord)
        {
            XmlSerializer lSerializer = new XmlSerializer(typeof(T));
            using (MemoryStream lStream = new MemoryStream())
            {
                lSerializer.Serialize(lStream, pRecord);
                lStream.Position = 0;
                return (T)lSerializer.Deserialize(lStream);
            }
        }
    }
}
