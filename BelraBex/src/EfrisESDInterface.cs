/*
 * Connects this program to an ESD service over HTTP using JSON. Every call goes through doRequest,
 * which wraps a payload in a globalInfo envelope tagged with a T-code from getInterfaceCode and
 * posts it to the configured host and port. Outgoing content is Base64-encoded UTF-8 JSON. Replies
 * come back through decryptContent, which decodes the Base64 and gunzips it when zipCode is "1".
 * SignInvoice first calls logIn to get a signature, then hands it to signInvoice for the current
 * invoice and for any unsigned backlog. signInvoice turns an invoice's transactions into goods
 * lines, tax summaries, totals and payments. The mapping flow (DoMapping, doMapping, PostGoods,
 * validateProductMapping) keeps the ESD codes on cached products and expense types in step with
 * the service's goods list.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using SBase;
using BaseClasses;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CurrencyCodes;
using System.Net.NetworkInformation;

namespace BelraBex
{
    /// <summary>
    /// Holds only static members and keeps no state of its own. Everything it shares between calls
    /// lives in GarletorCache, such as the active venue, interface settings, products, expense
    /// types, levies and tax info.
    /// </summary>
    public class EfrisESDInterface
    {
        public enum ConnectionType
        {
            Serial,
            Network
        }
        public enum BuyerType
        {
            /// <summary>
            /// Business
            /// </summary>
            B2B,
            B2C,
            B2Foreigner
        }
        enum SaleType
        {
            Cash,
            Credit
        }
        enum TransactionType
        {
            Normal,
            CreditNote,
            DebitNote
        }
        /// <summary>
        /// Each member is turned into its wire code by the switch in getInterfaceCode, so the order
        /// of members here has no effect on what is sent. A new member also needs a case there, or
        /// it is sent as an empty interfaceCode.
        /// </summary>
        enum InterfaceCode
        {
            GetServerTime,
            ClientInitialize,
            LogIn,
            GetKeyAndSignature,
            ForgetPassword,
            InvoiceReceipt,
            QueryInvoiceReceipt,
            InvoiceDetails,
            BillingUpload,
            CreditApplication,
            CreditNoteAppList,
            CreditNoteAppDetail,
            CreditNoteAppIssueApproval,
            CreditNoteAppCancel,
            SysDictUpdate,
            ZreportUpload,
            InvReconciliation,
            QueryCreditNoteAppDetail,
            QueryTaxInfoByTIN,
            VoidCreditNoteApp,
            AcqExchangeRate,
            QueryCancelCreditNote,
            QueryCommodityCat,
            QueryCommodityCatPag,
            QueryExciseDuty,
            GetAllExchangeRates,
            GoodsEnquiry,
            QueryStockQtyByGoodsID,
            BatchInvUpload,
            GoodsUpload,
            GoodsStockMaintain,
            UplExcLog,
            TCSUpgrSysFileDownl,
            QueryComCatMainBy,
            GetTCSLatestVer,
            CertificatePubKeyUpload,
            CheckTypeOfTaxpayer,
            GetAllBranches,
            GoodsStockTransfer,
            GoodsInqByCode
        }
        /// <summary>
        /// Credit is pinned to 101 and each later member takes the next integer. That makes Cash
        /// 102, Cheque 103, VisaMaster 106 and EFT 107, and these numbers are sent as paymentMode.
        /// Reordering or inserting members changes the values on the wire.
        /// </summary>
        enum PaymentMode
        {
            Credit = 101,
            Cash,
            Cheque,
            DemandDraft,
            MobileMoney,
            VisaMaster,
            EFT,
            POS,
            RTGS,
            SwiftTransfer
        }
        public const bool OAEP_PADDING = true;
        public const bool PKCS1_PADDING = false;
        /// <summary>
        /// Posts new invoices to the ESD
        /// </summary>
        public static void SignInvoice(SdhInvoice pInvoice, int pExpTransID, SdhTransaction pTran, GarletorVenueInfo pActiveVenue, int pActiveUserID, string pReason)
        {
            // An invoice with no transactions has nothing to post, so no login is attempted.
            if (GarletorCache.ListIsNullOrEmpty<SdhTransaction>(pInvoice.Transactions))
            {
                return;
            }
            // Any non-null transaction ends the call here, so only the null case goes on to log in
            // and post.
            if (pTran != null)
            {
                return;
            }
            string vSignature;
            // One login signature is reused for the current invoice and for every backlog invoice
            // and credit note below. If login yields no signature, nothing is posted.
            if (logIn(pActiveVenue, pActiveUserID, out vSignature) == true)
            {
                // The backlog is only worked through after the current invoice has posted
                // successfully. If that fails, older unsigned items wait for a later call.
                if (signInvoice(pInvoice, pExpTransID, pTran, pActiveVenue, pActiveUserID, vSignature, pReason) == true)
                {
                    //sign all unsigned ESD invoices
                    List<SdhInvoice> vInvoices = SdhInvoice.getUnsignedESDInvoices(GarletorCache.Interfaces.ESDStartDate);
                    if (GarletorCache.ListIsNullOrEmpty<SdhInvoice>(vInvoices) == false)
                    {
                        foreach (SdhInvoice I in vInvoices)
                        {
                            // Passing -1 as the credit-note argument makes signInvoice build a
                            // normal billing upload. A failure on one invoice is ignored and the
                            // loop moves on.
                            signInvoice(I, -1, null, pActiveVenue, pActiveUserID, vSignature, pReason);
                        }
                    }
                    //sign unsigned credit notes
                    vInvoices = SdhInvoice.getUnsignedESDCredNotes(GarletorCache.Interfaces.ESDStartDate);
                    if (GarletorCache.ListIsNullOrEmpty<SdhInvoice>(vInvoices) == false)
                    {
                        foreach (SdhInvoice I in vInvoices)
                        {
                            // Any positive value here switches signInvoice to the credit
                            // application request and to the sign flips used for credit notes.
                            signInvoice(I, 1, null, pActiveVenue, pActiveUserID, vSignature, pReason);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends the key request with null content and no signature, using the venue's interface
        /// user. It returns the raw reply text unparsed, or an empty string when doRequest caught
        /// an exception.
        /// </summary>
        public static string GetPrivateKey(GarletorVenueInfo pActiveVenue)
        {
            JObject vDataDescription = new JObject { { "codeType", 0 }, { "zipCode", 0 } };
            return doRequest(
                new JObject { { "content", null }, { "dataDescription", vDataDescription } },
                pActiveVenue, GarletorCache.Interfaces, pActiveVenue.InterfaceUserID, InterfaceCode.GetKeyAndSignature);
        }
        /// <summary>
        /// Pages through the goods enquiry 99 records at a time and collects every record into one
        /// array. For example, 250 goods arrive as pages of 99, 99 and 52, and the short third page
        /// stops the loop. With exactly 198 goods, a third request returns 0 records and ends it. A
        /// failed or unparsable page ends paging, and the goods gathered so far are returned.
        /// </summary>
        public static JArray GetGoods(GarletorVenueInfo pActiveVenue, GarletorInterfaces pInterfaceSettings, string pGoodsCode = "")
        {
            JArray vGoods = new JArray();
            // The same description object is reused for every page. The content it describes is
            // plain Base64 of the JSON text built below.
            JObject vDataDescription = new JObject { { "codeType", 0 }, { "encryptCode", 1 }, { "zipCode", 0 } };
            int vPage = 1;
            int vPageSize = 99;
            bool vContinue = true;
            while (vContinue == true)
            {
                // Cleared at the top of each pass so that any failure further down ends the loop.
                // Only a full page sets it back to true.
                vContinue = false;
                JObject vContent = new JObject { { "pageNo", vPage }, { "pageSize", vPageSize } };
                if (string.IsNullOrEmpty(pGoodsCode) == false)
                {
                    // A non-empty code narrows the enquiry to that goods code. The paging logic is
                    // unchanged, so a single match simply arrives as one short page.
                    vContent["goodsCode"] = pGoodsCode;
                }
                string vResponse = doRequest(
                    new JObject { { "content", Convert.ToBase64String(Encoding.UTF8.GetBytes(vContent.ConvertJsonToString()))}, { "dataDescription", vDataDescription } },
                   pActiveVenue, pInterfaceSettings, pActiveVenue.InterfaceUserID, InterfaceCode.GoodsEnquiry);
                // doRequest returns an empty string when it catches an exception. A reply that
                // does not start with a brace is not parsed and so ends the loop.
                if (String.IsNullOrEmpty(vResponse) == false && vResponse.StartsWith("{"))
                {
                    JObject vJob = JObject.Parse(vResponse);
                    if (vJob.IsNullOrEmpty() == false && (vJob["data"].IsNullOrEmpty() == false && vJob["data"]["content"].IsNullOrEmpty() == false))
                    {
                        bool bZipped = false;
                        // The reply's own dataDescription decides whether the content is gzipped.
                        // zipCode "1" turns decompression on, and any other value or a missing key
                        // leaves it off.
                        if (vJob["data"]["dataDescription"].IsNullOrEmpty() == false && vJob["data"]["dataDescription"]["zipCode"].IsNullOrEmpty() == false)
                        {
                            bZipped = vJob["data"]["dataDescription"]["zipCode"].ToString() == "1";
                        }
                        string vDecompressedContent = decryptContent(vJob["data"]["content"].ToString(), bZipped);
                        if (string.IsNullOrEmpty(vDecompressedContent) == false && vDecompressedContent.StartsWith("{"))
                        {
                            Utils.WriteLog(vDecompressedContent, Utils.LogType.JSon);
                            vJob = JObject.Parse(vDecompressedContent);
                            JArray vGoodsArr = vJob["records"].GetArray();
                            if (vGoodsArr.IsNullOrEmpty() == false)
                            {
                                foreach (JObject item in vGoodsArr)
                                {
                                    vGoods.Add(item);
                                }
                            }
                            // Exactly 99 records means more may follow, so the next page number is
                            // requested. Fewer means this was the last page.
                            if (vGoodsArr.Count == vPageSize)
                            {
                                vContinue = true;
                                vPage++;
                            }
                        }
                    }
                }
            }
            return vGoods;
        }
        /// <summary>
        /// Same paging pattern as GetGoods, 99 records per page, but against the paged
        /// commodity-category query, with an optional commodityCategoryCode filter. It also logs
        /// each page's request content before sending it.
        /// </summary>
        public static JArray GetCommodityCategories(GarletorVenueInfo pActiveVenue, GarletorInterfaces pInterfaceSettings, string pCategoryCode = "")
        {
            JArray vCategories = new JArray();
            JObject vDataDescription = new JObject { { "codeType", 0 }, { "encryptCode", 1 }, { "zipCode", 0 } };
            int vPage = 1;
            int vPageSize = 99;
            bool vContinue = true;
            while (vContinue == true)
            {
                vContinue = false;
                JObject vContent = new JObject { { "pageNo", vPage }, { "pageSize", vPageSize } };
                if (string.IsNullOrEmpty(pCategoryCode) == false)
                {
                    vContent["commodityCategoryCode"] = pCategoryCode;
                }
                Utils.WriteLog("content - " + vContent.ConvertJsonToString(), Utils.LogType.JSon);
                string vResponse = doRequest(
                    new JObject { { "content", Convert.ToBase64String(Encoding.UTF8.GetBytes(vContent.ConvertJsonToString())) }, { "dataDescription", vDataDescription } },
                    pActiveVenue, pInterfaceSettings, pActiveVenue.InterfaceUserID, InterfaceCode.QueryCommodityCatPag);
                if (String.IsNullOrEmpty(vResponse) == false && vResponse.StartsWith("{"))
                {
                    JObject vJob = JObject.Parse(vResponse);
                    if (vJob.IsNullOrEmpty() == false && (vJob["data"].IsNullOrEmpty() == false && vJob["data"]["content"].IsNullOrEmpty() == false))
                    {
                        bool bZipped = false;
                        if (vJob["data"]["dataDescription"].IsNullOrEmpty() == false && vJob["data"]["dataDescription"]["zipCode"].IsNullOrEmpty() == false)
                        {
                            bZipped = vJob["data"]["dataDescription"]["zipCode"].ToString() == "1";
                        }
                        string vDecompressedContent = decryptContent(vJob["data"]["content"].ToString(), bZipped);
                        if (string.IsNullOrEmpty(vDecompressedContent) == false && vDecompressedContent.StartsWith("{"))
                        {
                            Utils.WriteLog(vDecompressedContent, Utils.LogType.JSon);
                            vJob = JObject.Parse(vDecompressedContent);
                            JArray vCatArr = vJob["records"].GetArray();
                            if (vCatArr.IsNullOrEmpty() == false)
                            {
                                foreach (JObject item in vCatArr)
                                {
                                    vCategories.Add(item);
                                }
                            }
                            // A full page of 99 categories asks for the next page. A short page,
                            // or any failure above, returns what has been collected.
                            if (vCatArr.Count == vPageSize)
                            {
                                vContinue = true;
                                vPage++;
                            }
                        }
                    }
                }
            }
            return vCategories;
        }
        /// <summary>
        /// Reports the received goods of one order as a stock-in to the ESD, then stamps the
        /// order's ESD posted date. An order already stamped returns true without sending again. It
        /// returns false when no line qualifies, when the reply is empty, or when the reply's
        /// message is not "success", in which case pMessage holds that message. A JSON reply that
        /// lacks returnStateInfo or its message returns true without stamping the date.
        /// </summary>
        public static bool UpdateStock(string pOrderNumber, out string pMessage)
        {
            pMessage = string.Empty;
            GoodsReceived.GoodsReceivedHeader vGRVHdr = GoodsReceived.GoodsReceivedHeader.GetGRVHeaderDetails(pOrderNumber, false);
            DateTime vPosted = vGRVHdr.ESDDatePosted;
            // A posted date above the SQL minimum date counts as already sent. An unset date at
            // that minimum lets the upload go ahead.
            if (vPosted > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                return true;
            }
            List<Structs.DetailsStruct> vDetails = GoodsReceived.GoodsReceivedDetails.GetGoodsReceivedDetails(pOrderNumber);
            JObject vDataDescription = new JObject { { "codeType", 0 }, { "encryptCode", 1 }, { "zipCode", 0 } };
            JArray vGoods = new JArray();
            for (int i = 0; i < vDetails.Count; i++)
            {
                // Lines with zero or negative received units are not reported.
                if (vDetails[i].TotalUnits <= 0)
                {
                    continue;
                }
                SdhProduct vProd = GarletorCache.GetProduct(vDetails[i].ProductID);
                // Only physical, sold, non-bulk products that are not measured by volume and that
                // already carry an ESD goods code are included. Anything else is left out
                // silently.
                if (vProd != null && vProd.ESDIsService == false &&
                    vProd.NeverSold == false && vProd.IsBulkProduct == false && vProd.MeasurementTypeID != (int)Enums.MeasurementTypes.Volume &&
                    string.IsNullOrEmpty(vProd.ESDGoodsCode) == false)
                {
                    vGoods.Add(new JObject() {
                            { "commodityGoodsId", ""},
                            { "goodsCode", vProd.ESDGoodsCode },
                            { "measureUnit", vProd.ESDMeasureUnit },
                            { "quantity", vDetails[i].TotalUnits.ToString("0.00") },
                            { "unitPrice", Math.Round(vDetails[i].UnitPrice, 2, MidpointRounding.AwayFromZero).ToString("0.00") }
                        });
                }
            }
            // If every line was filtered out, nothing is sent and the date is not stamped.
            if (vGoods.IsNullOrEmpty() == true)
            {
                return false;
            }
            // The supplier's VAT number and name and the delivery date, as yyyy-MM-dd, form the
            // stock-in header. The operation and stock-in type codes are fixed values.
            JObject vContent = new JObject { { "goodsStockIn", new JObject { { "operationType", "101" }, { "suppliertin", vGRVHdr.Supplier.VATRegNumber }, { "supplierName", vGRVHdr.Supplier.name }, { "stockInDate", vGRVHdr.DeliveryDate.ToString("yyyy-MM-dd") }, { "stockInType", "102" } } },
                                            { "goodsStockInItem", vGoods } };
            string vCont = vContent.ConvertJsonToString();
            Utils.WriteLog("content - " + vCont, Utils.LogType.JSon);
            string vResponse = doRequest(
                new JObject { { "content", Convert.ToBase64String(Encoding.UTF8.GetBytes(vCont)) }, { "dataDescription", vDataDescription } },
                  GarletorCache.ActiveVenue, GarletorCache.Interfaces, GarletorCache.ActiveVenue.InterfaceUserID, InterfaceCode.GoodsStockMaintain);
            if (String.IsNullOrEmpty(vResponse) == false && vResponse.StartsWith("{"))
            {
                JObject vJob = JObject.Parse(vResponse);
                if (vJob.IsNullOrEmpty() == false && vJob["returnStateInfo"].IsNullOrEmpty() == false && vJob["returnStateInfo"]["returnMessage"].IsNullOrEmpty() == false)
                {
                    // The success check ignores case, so "Success" and "SUCCESS" both pass.
                    if (vJob["returnStateInfo"]["returnMessage"].ToString().ToLower() != "success")
                    {
                        pMessage = vJob["returnStateInfo"]["returnMessage"].ToString();
                        return false;
                    }
                    else
                    {
                        GoodsReceived.GoodsReceivedHeader.SetESDDatePosted(pOrderNumber, DateTime.Now);
                    }
                }
            }
            else if (String.IsNullOrEmpty(vResponse) == true)
            {
                return false;
            }
            else
            {
                // A non-empty reply that is not JSON is still treated as accepted, and the order
                // is stamped as posted.
                GoodsReceived.GoodsReceivedHeader.SetESDDatePosted(pOrderNumber, DateTime.Now);
            }
            return string.IsNullOrEmpty(pMessage);
        }
        /// <summary>
        /// Uploads products or expense types, passed as a dynamic list, as ESD goods. Items without
        /// an ESD measure unit or category are skipped. An empty goods code is filled from the
        /// item's ProductID and an empty ESD name from its Name, and the item is saved before
        /// sending. Each item is marked "101" when its code is absent from pGoods and "102" when
        /// present. It returns false when nothing qualifies, when the reply is empty, or when the
        /// reply message is not "success".
        /// </summary>
        public static bool PostGoods(dynamic pGoodServices, JArray pGoods, out string pMessage)
        {
            pMessage = string.Empty;
            JObject vDataDescription = new JObject { { "codeType", 0 }, { "encryptCode", 1 }, { "zipCode", 0 } };
            JArray vRequestJSon = new JArray();
            for (int i = 0; i < pGoodServices.Count; i++)
            {
                if (string.IsNullOrEmpty(pGoodServices[i].ESDMeasureUnit) || string.IsNullOrEmpty(pGoodServices[i].ESDCategoryCode))
                {
                    continue;
                }
                //goods not yet known to the ESD are added, known goods are modified
                bool bNew = true;
                // The check against the ESD goods list runs before a missing code is filled in
                // below. An item that arrives with an empty code is therefore always sent with
                // operation "101".
                if (!string.IsNullOrEmpty(pGoodServices[i].ESDGoodsCode) && pGoods.IsNullOrEmpty() == false)
                {
                    foreach (JObject jitem in pGoods)
                    {
                        if (jitem["goodsCode"].ToString() == pGoodServices[i].ESDGoodsCode)
                        {
                            bNew = false;
                            break;
                        }
                    }
                }
                bool bChanged = false;
                if (string.IsNullOrEmpty(pGoodServices[i].ESDGoodsCode))
                {
                    // The default goods code is the item's ProductID as text. It is saved, so
                    // later mapping runs and invoice lines see the same code.
                    pGoodServices[i].ESDGoodsCode = pGoodServices[i].ProductID.ToString();
                    bChanged = true;
                }
                if (string.IsNullOrEmpty(pGoodServices[i].ESDName))
                {
                    pGoodServices[i].ESDName = pGoodServices[i].Name;
                    bChanged = true;
                }
                if (bChanged == true)
                {
                    pGoodServices[i].Save();
                }
                JObject vGoods = new JObject {
                    { "operationType", bNew == true ? "101" : "102" },
                    { "goodsName", (JToken)pGoodServices[i].ESDName },
                    { "commodityCategoryId", (JToken)pGoodServices[i].ESDCategoryCode },
                    { "goodsCode", (JToken)pGoodServices[i].ESDGoodsCode },
                    { "measureUnit", (JToken)pGoodServices[i].ESDMeasureUnit },
                    { "unitPrice", (JToken)(!pGoodServices[i].ESDIsService ? Math.Round(pGoodServices[i].Price, 2, MidpointRounding.AwayFromZero).ToString("0.00") : 1) },
                    { "haveExciseTax", "102" },
                    { "stockPrewarning", "0" },
                    { "havePieceUnit", "102" },
                    { "pieceMeasureUnit", "" },
                    { "pieceUnitPrice", "" },
                    { "packageScaledValue", "" },
                    { "pieceScaledValue", "" },
                    { "exciseDutyCode", "" },
                    { "haveOtherUnit", "102" },
                    { "currency", GarletorCache.Interfaces.ESDCurrency }
                };
                vRequestJSon.Add(vGoods);
            }
            if (vRequestJSon.IsNullOrEmpty() == true)
            {
                return false;
            }
            string vCont = vRequestJSon.ConvertJsonToString();
            Utils.WriteLog("content - " + vCont, Utils.LogType.JSon);
            string vResponse = doRequest(
                new JObject { { "content", Convert.ToBase64String(Encoding.UTF8.GetBytes(vCont)) }, { "dataDescription", vDataDescription } },
                    GarletorCache.ActiveVenue, GarletorCache.Interfaces, GarletorCache.ActiveVenue.InterfaceUserID, InterfaceCode.GoodsUpload);
            if (String.IsNullOrEmpty(vResponse) == false && vResponse.StartsWith("{"))
            {
                JObject vJob = JObject.Parse(vResponse);
                if (vJob.IsNullOrEmpty() == false && vJob["returnStateInfo"].IsNullOrEmpty() == false && vJob["returnStateInfo"]["returnMessage"].IsNullOrEmpty() == false)
                {
                    bool bIsCompressed = false;
                    // The reply's data section is read whenever returnStateInfo carries a message,
                    // both on success and on failure. On success it is only logged.
                    if (vJob["data"]["dataDescription"].IsNullOrEmpty() == false && vJob["data"]["dataDescription"]["zipCode"].IsNullOrEmpty() == false)
                    {
                        bIsCompressed = vJob["data"]["dataDescription"]["zipCode"].ToString() == "1";
                    }
                    string vDecompressedContent = decryptContent(vJob["data"]["content"].ToString(), bIsCompressed);
                    Utils.WriteLog("Response Content - " + vDecompressedContent, Utils.LogType.JSon);

                    if (vJob["returnStateInfo"]["returnMessage"].ToString().ToLower() != "success")
                    {
                        // The top-level message comes first. Each per-item returnMessage from the
                        // decoded array follows on its own line, so one rejected item gives "top
                        // message\nitem message".
                        pMessage = vJob["returnStateInfo"]["returnMessage"].ToString();
                        if (string.IsNullOrEmpty(vDecompressedContent) == false)
                        {
                            JArray vArr = JArray.Parse(vDecompressedContent);
                            if (vArr.IsNullOrEmpty() == false)
                            {
                                foreach (JObject item in vArr)
                                {
                                    if (item["returnMessage"].IsNullOrEmpty() == false)
                                    {
                                        pMessage += "\n" + item["returnMessage"].ToString();
                                    }
                                }
                            }
                        }
                        return false;
                    }
                }
            }
            else if (String.IsNullOrEmpty(vResponse) == true)
            {
                return false;
            }
            // Only a failure message makes this false. A non-empty reply that is not JSON counts
            // as success.
            return string.IsNullOrEmpty(pMessage);
        }

        /// <summary>
        /// Runs the full mapping in order. First, every sold product and every expense type must
        /// have an ESD category. Then the ESD goods list is fetched, and ESD names, units and
        /// categories are copied onto items whose codes match. Then products and expense types are
        /// uploaded. Finally every ESD field is validated. The first failing step returns false
        /// with its message in pMessage.
        /// </summary>
        public static bool DoMapping(GarletorInterfaces pInterfaceSettings, out string pMessage)
        {
            pMessage = "";
            GarletorCache.Products = null;
            if (validateProductMapping(false, out pMessage) == false)
            {
                return false;
            }
            GarletorCache.Products = null;
            JArray vGoods = GetGoods(GarletorCache.ActiveVenue, pInterfaceSettings, "");
            // The cached lists are copied to arrays because doMapping reads Length through dynamic
            // binding. A List exposes Count rather than Length, so passing the list itself would
            // fail at run time.
            SdhProduct[] vArr = new SdhProduct[GarletorCache.Products.Count];
            GarletorCache.Products.CopyTo(vArr);
            doMapping(vArr, null, vGoods);
            GarletorExpenseType[] vArr2 = new GarletorExpenseType[GarletorCache.ExpenseTypes.Count];
            GarletorCache.ExpenseTypes.CopyTo(vArr2);
            doMapping(vArr2, null, vGoods);
            GarletorCache.Products = null;
            // Products are uploaded before expense types. A failure in the first upload stops
            // before the second is tried.
            if (PostGoods(GarletorCache.Products, vGoods, out pMessage) == false)
            {
                return false;
            }
            GarletorCache.ExpenseTypes = null;
            if (PostGoods(GarletorCache.ExpenseTypes, vGoods, out pMessage) == false)
            {
                return false;
            }
            // The final check also requires goods code, measure unit and ESD name, which the
            // upload step may have just filled in.
            return validateProductMapping(true, out pMessage);
        }
        /// <summary>
        /// For each item, the first ESD goods record with an equal goodsCode overwrites the item's
        /// ESD name, measure unit and category code, and the item is saved. Items without a
        /// matching record are left as they are.
        /// </summary>
        private static void doMapping(dynamic pProds, JArray pCategories, JArray pGoods)
        {
            int i = 0;
            while (i < pProds.Length)
            {
                if (pGoods.IsNullOrEmpty() == false)
                {
                    foreach (JObject item in pGoods)
                    {
                        if (item["goodsCode"].ToString() == pProds[i].ESDGoodsCode)
                        {
                            pProds[i].ESDName = item["goodsName"].ToString();
                            pProds[i].ESDMeasureUnit = item["measureUnit"].ToString();
                            pProds[i].ESDCategoryCode = item["commodityCategoryCode"].ToString();
                            pProds[i].Save();
                            break;
                        }
                    }
                }
                i++;
            }
        }
        /// <summary>
        /// Builds a newline-separated list of names of items with missing ESD setup. NeverSold
        /// products are skipped, but every expense type is checked. A missing category is always
        /// reported. When pCheckAllFields is true, a missing goods code, measure unit or ESD name
        /// is also reported. Each item appears at most once, because the checks are an else-if
        /// chain. It returns true only when the list is empty.
        /// </summary>
        private static bool validateProductMapping(bool pCheckAllFields, out string pMessage)
        {
            pMessage = "";
            for (int i = 0; i < GarletorCache.Products.Count; i++)
            {
                if (GarletorCache.Products[i].NeverSold == false)
                {
                    if (string.IsNullOrEmpty(GarletorCache.Products[i].ESDCategoryCode) == true)
                    {
                        // The separator goes in only between names, so two failing products A and
                        // B give "A\nB" before the heading is added.
                        if (string.IsNullOrEmpty(pMessage) == false)
                        {
                            pMessage += "\n";
                        }
                        pMessage += GarletorCache.Products[i].Name;
                    }
                    else if (pCheckAllFields == true)
                    {
                        if (string.IsNullOrEmpty(GarletorCache.Products[i].ESDGoodsCode) == true)
                        {
                            if (string.IsNullOrEmpty(pMessage) == false)
                            {
                                pMessage += "\n";
                            }
                            pMessage += GarletorCache.Products[i].Name;
                        }
                        else if (string.IsNullOrEmpty(GarletorCache.Products[i].ESDMeasureUnit) == true)
                        {
                            if (string.IsNullOrEmpty(pMessage) == false)
                            {
                                pMessage += "\n";
                            }
                            pMessage += GarletorCache.Products[i].Name;
                        }
                        else if (string.IsNullOrEmpty(GarletorCache.Products[i].ESDName) == true)
                        {
                            if (string.IsNullOrEmpty(pMessage) == false)
                            {
                                pMessage += "\n";
                            }
                            pMessage += GarletorCache.Products[i].Name;
                        }
                    }
                }
            }
            for (int i = 0; i < GarletorCache.ExpenseTypes.Count; i++)
            {
                if (string.IsNullOrEmpty(GarletorCache.ExpenseTypes[i].ESDCategoryCode) == true)
                {
                    if (string.IsNullOrEmpty(pMessage) == false)
                    {
                        pMessage += "\n";
                    }
                    pMessage += GarletorCache.ExpenseTypes[i].Name;
                }
                else if (pCheckAllFields == true)
                {
                    if (string.IsNullOrEmpty(GarletorCache.ExpenseTypes[i].ESDName) == true)
                    {
                        if (string.IsNullOrEmpty(pMessage) == false)
                        {
                            pMessage += "\n";
                        }
                        pMessage += GarletorCache.ExpenseTypes[i].Name;
                    }
                    else if (string.IsNullOrEmpty(GarletorCache.ExpenseTypes[i].ESDMeasureUnit) == true)
                    {
                        if (string.IsNullOrEmpty(pMessage) == false)
                        {
                            pMessage += "\n";
                        }
                        pMessage += GarletorCache.ExpenseTypes[i].Name;
                    }
                    else if (string.IsNullOrEmpty(GarletorCache.ExpenseTypes[i].ESDGoodsCode) == true)
                    {
                        if (string.IsNullOrEmpty(pMessage) == false)
                        {
                            pMessage += "\n";
                        }
                        pMessage += GarletorCache.ExpenseTypes[i].Name;
                    }
                }
            }
            if (string.IsNullOrEmpty(pMessage) == false)
            {
                // The heading is only added when at least one name was collected. That keeps an
                // empty message as the success signal.
                pMessage = "The following Products/ExpenseTypes do not have an ESD Code set up:\n" + pMessage;
            }
            return string.IsNullOrEmpty(pMessage);
        }
        /// <summary>
        /// Looks up a TIN on the ESD and returns a contact filled with the legal name, the address
        /// and a buyer type taken from the taxpayer type. A new contact is returned in every case.
        /// When the request or parsing yields no taxpayer block, its fields are left unset.
        /// </summary>
        public static GarletorContact ValidateTaxPayer(string pTIN)
        {
            JObject vDataDescription = new JObject { { "codeType", 0 }, { "encryptCode", 1 }, { "zipCode", 0 } };
            JObject vContent = new JObject { { "tin", pTIN } };
            GarletorVenueInfo vActiveVenue = GarletorCache.ActiveVenue;
            string vResponse = doRequest(
                new JObject { { "content", Convert.ToBase64String(Encoding.UTF8.GetBytes(vContent.ConvertJsonToString())) }, { "dataDescription", vDataDescription } },
                vActiveVenue, GarletorCache.Interfaces, vActiveVenue.InterfaceUserID, InterfaceCode.QueryTaxInfoByTIN);
            GarletorContact vContact = new GarletorContact();
            if (String.IsNullOrEmpty(vResponse) == false && vResponse.StartsWith("{"))
            {
                JObject vJob = JObject.Parse(vResponse);
                if (vJob.IsNullOrEmpty() == false && (vJob["data"].IsNullOrEmpty() == false && vJob["data"]["content"].IsNullOrEmpty() == false))
                {
                    bool bZipped = false;
                    if (vJob["data"]["dataDescription"].IsNullOrEmpty() == false && vJob["data"]["dataDescription"]["zipCode"].IsNullOrEmpty() == false)
                    {
                        bZipped = vJob["data"]["dataDescription"]["zipCode"].ToString() == "1";
                    }
                    string vDecompressedContent = decryptContent(vJob["data"]["content"].ToString(), bZipped);
                    if (string.IsNullOrEmpty(vDecompressedContent) == false && vDecompressedContent.StartsWith("{"))
                    {
                        Utils.WriteLog(vDecompressedContent, Utils.LogType.JSon);
                        vJob = JObject.Parse(vDecompressedContent);
                        //taxpayer
                        if (vJob["taxpayer"].IsNullOrEmpty() == false)
                        {
                            vContact.BuyerRegName = vJob["taxpayer"]["legalName"].GetValue<string>();
                            vContact.BuyerAddress = vJob["taxpayer"]["address"].GetValue<string>();
                            string vStr = vJob["taxpayer"]["taxpayerType"].GetValue<string>();
                            //application: 201 - business, 202 - individual
                            if (vStr == "201")
                            {
                                vContact.BuyerType = SdhContact.BuyerType.Corporate;
                            }
                            if (vStr == "202")
                            {
                                vContact.BuyerType = SdhContact.BuyerType.Individual;
                            }
                        }
                    }
                }
            }
            return vContact;
        }
        /// <summary>
        /// Reads the rateUnit list from a fresh system dictionary request and returns (name, value)
        /// pairs. Entries with an empty name or value are dropped. Each call makes its own network
        /// request.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetMeasurementUnits(GarletorVenueInfo pActiveVenue)
        {
            List<KeyValuePair<string, string>> vList = new List<KeyValuePair<string, string>>();
            JObject vJob = getSystemDictionary(pActiveVenue);
            JArray vJArr = vJob["rateUnit"].GetArray();
            if (vJArr.IsNullOrEmpty() == false)
            {
                foreach (JObject item in vJArr)
                {
                    string vName = item["name"].GetValue<string>();
                    string vValue = item["value"].GetValue<string>();
                    if (string.IsNullOrEmpty(vName) == false && string.IsNullOrEmpty(vValue) == false)
                    {
                        vList.Add(new KeyValuePair<string, string>(vName, vValue));
                    }
                }
            }
            return vList;
        }
        /// <summary>
        /// Same as GetMeasurementUnits, but over the currencyType list of the system dictionary.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetCurrencies(GarletorVenueInfo pActiveVenue)
        {
            List<KeyValuePair<string, string>> vList = new List<KeyValuePair<string, string>>();
            JObject vJob = getSystemDictionary(pActiveVenue);
            JArray vJArr = vJob["currencyType"].GetArray();
            if (vJArr.IsNullOrEmpty() == false)
            {
                foreach (JObject item in vJArr)
                {
                    string vName = item["name"].GetValue<string>();
                    string vValue = item["value"].GetValue<string>();
                    if (string.IsNullOrEmpty(vName) == false && string.IsNullOrEmpty(vValue) == false)
                    {
                        vList.Add(new KeyValuePair<string, string>(vName, vValue));
                    }
                }
            }
            return vList;
        }
        /// <summary>
        /// Fetches the ESD system dictionary and returns its decoded JSON. On any failure it
        /// returns an empty JObject instead of null, so callers can index into it without a null
        /// check.
        /// </summary>
        public static JObject getSystemDictionary(GarletorVenueInfo pActiveVenue)
        {
            JObject vDataDescription = new JObject { { "codeType", 0 }, { "encryptCode", 1 }, { "zipCode", 0 } };
            string vResponse = doRequest(
                new JObject { { "content", null }, { "dataDescription", vDataDescription } },
                  pActiveVenue, GarletorCache.Interfaces, pActiveVenue.InterfaceUserID, InterfaceCode.SysDictUpdate);
            if (String.IsNullOrEmpty(vResponse) == false && vResponse.StartsWith("{"))
            {
                JObject vJob = JObject.Parse(vResponse);
                if (vJob.IsNullOrEmpty() == false && (vJob["data"].IsNullOrEmpty() == false && vJob["data"]["content"].IsNullOrEmpty() == false))
                {
                    bool bZipped = false;
                    if (vJob["data"]["dataDescription"].IsNullOrEmpty() == false && vJob["data"]["dataDescription"]["zipCode"].IsNullOrEmpty() == false)
                    {
                        bZipped = vJob["data"]["dataDescription"]["zipCode"].ToString() == "1";
                    }
                    string vDecompressedContent = decryptContent(vJob["data"]["content"].ToString(), bZipped);
                    if (string.IsNullOrEmpty(vDecompressedContent) == false && vDecompressedContent.StartsWith("{"))
                    {
                        Utils.WriteLog(vDecompressedContent, Utils.LogType.JSon);
                        return JObject.Parse(vDecompressedContent);
                    }
                }
            }
            return new JObject();
        }
        /// <summary>
        /// Undoes the two layers the service may apply: Base64, then gzip when pDecompress is true.
        /// The bytes are then read as UTF-8. No cipher is applied here. A malformed Base64 string
        /// throws FormatException out to the caller.
        /// </summary>
        private static string decryptContent(string pContent, bool pDecompress)
        {
            byte[] vCont = Convert.FromBase64String(pContent);
            if (pDecompress == true)
            {
                vCont = Decompress(vCont);
            }
            return Encoding.UTF8.GetString(vCont);
        }
        /// <summary>
        /// Gunzips a whole buffer in memory and returns the expanded bytes. Data that is not gzip
        /// makes the stream throw.
        /// </summary>
        private static byte[] Decompress(byte[] data)
        {
            using (var input = new MemoryStream(data))
            {
                using (var gzip = new GZipStream(input, CompressionMode.Decompress))
                {
                    using (var output = new MemoryStream())
                    {
                        gzip.CopyTo(output);
                        return output.ToArray();
                    }
                }
            }
        }
        /// <summary>
        /// Decrypts AES ciphertext into a string. An empty array is rejected the same way as a null
        /// one. Mode and padding are left at the .NET Aes defaults, CBC with PKCS7. The key must be
        /// 16, 24 or 32 bytes, or the Key setter throws. StreamReader decodes the plaintext as
        /// UTF-8 unless a byte-order mark says otherwise.
        /// </summary>
        private static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("IV");
            }
            string plaintext = null;

            // Create an Aes object
            // with the specified key and IV.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decryptor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }
        /// <summary>
        /// Sends the login request for the given user with null content. It reads data.signature
        /// from the reply and succeeds only when that value is non-empty. Unlike most calls here,
        /// it uses pActiveUserID rather than the venue's interface user.
        /// </summary>
        private static bool logIn(GarletorVenueInfo pActiveVenue, int pActiveUserID, out string pSignature)
        {
            pSignature = string.Empty;
            JObject vDataDescription = new JObject { { "codeType", 0 }, { "zipCode", 0 } };
            string vResponse = doRequest(
                new JObject { { "content", null }, { "dataDescription", vDataDescription } },
                pActiveVenue, GarletorCache.Interfaces, pActiveUserID, InterfaceCode.LogIn);
            if (String.IsNullOrEmpty(vResponse) == false && vResponse.StartsWith("{"))
            {
                JObject vJob = JObject.Parse(vResponse);
                if (vJob.IsNullOrEmpty() == false && (vJob["data"].IsNullOrEmpty() == false && vJob["data"]["signature"].IsNullOrEmpty() == false))
                {
                    pSignature = vJob["data"]["signature"].ToString();
                }
            }
            return string.IsNullOrEmpty(pSignature) == false;
        }
        /// <summary>
        /// Builds and sends one invoice, or a credit application when pCreditNoteTransID is above
        /// zero. A non-null pWriteOffTran replaces the transaction scan with a single goods line.
        /// Goods lines, per-rate tax summaries, levy summaries, totals and payments are gathered
        /// from the transactions. On a confirmed reply the ESD codes are stored against the
        /// invoice. It returns false when an item can't be mapped, when the service rejects the
        /// request, or when the reply lacks the expected fields. A missing ESD tax code throws.
        /// </summary>
        private static bool signInvoice(SdhInvoice pInvoice, int pCreditNoteTransID, SdhTransaction pWriteOffTran, GarletorVenueInfo pActiveVenue, int pActiveUserID, string pSignature, string pReason)
        {
            //Max length 20
            string vLoggedInUser = GarletorCache.GetUserFirstLastName(pActiveUserID);
            if (string.IsNullOrEmpty(vLoggedInUser) == false)
            {
                // Spaces are removed before the length cut, so a 25-character name without spaces
                // keeps only its first 20 characters.
                vLoggedInUser = vLoggedInUser.Replace(" ", "");
                if (vLoggedInUser.Length > 20)
                {
                    vLoggedInUser = vLoggedInUser.Substring(0, 20);
                }
            }
            string vMacAddress = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(nic => nic.GetPhysicalAddress().ToString())
                    .FirstOrDefault();
            JArray vTaxDetails = new JArray();
            JArray vJaPayments = null;
            // Sorting by ProductID descending puts products with higher IDs first and lines with
            // ProductID 0, such as expense types and payments, after them. This fixes the
            // orderNumber sequence. The sorted list is written back to the invoice itself.
            pInvoice.Transactions = pInvoice.Transactions.OrderByDescending(T => T.ProductID).ToList<SdhTransaction>();
            // Records which tax percentages already have a taxDetails entry, so each rate is
            // summarised once.
            List<double> vUsedTaxPercs = new List<double>();
            decimal vGrossTotal = 0;
            decimal vGrossTax = 0;
            // Counts only the main goods lines. The extra discount lines added below are not
            // counted, and this count is sent as itemCount.
            int vItemsLoaded = 0;
            JArray vGoodsDetails = new JArray();
            CurrencyCode vCurrCd;
            if (pWriteOffTran != null)
            {
                if (pWriteOffTran.Amount > 0)
                {
                    //write-offs cannot be positive
                    return false;
                }
                // The write-off becomes the only goods line. Its tax rate is sent as a fraction,
                // so 18 becomes 0.18.
                vGoodsDetails.Add(new JObject {
                            { "item", pWriteOffTran.Comments },
                            { "total", pWriteOffTran.Amount },
                            { "taxRate", pWriteOffTran.Tax1Perc / 100},
                            { "tax", pWriteOffTran.Tax1 },
                            { "orderNumber", 0},
                            { "discountFlag", 2},
                            { "deemedFlag", 2},
                            { "exciseFlag", 2},
                            { "goodsCategoryId", ""},
                            { "qty", pWriteOffTran.Quantity},
                            { "unitPrice", pWriteOffTran.UnitPrice}
                        });
                vGrossTotal += pWriteOffTran.Amount;
                vGrossTax += pWriteOffTran.Tax1;
                // The tax must have an ESD category code. Otherwise the exception aborts the whole
                // signing call, since nothing here catches it.
                Structs.TaxInfo vTaxInfo = GarletorCache.GetTaxInfo(pWriteOffTran.Tax1ID);
                if (string.IsNullOrEmpty(vTaxInfo.mESDTaxCategoryCode) == true)
                {
                    throw new Exception("ESD Tax Code not set for " + vTaxInfo.mName + " tax");
                }
                vTaxDetails.Add(new JObject {
                                    { "taxRate", vTaxInfo.mPercentage / 100},
                                    { "taxCategoryCode", vTaxInfo.mESDTaxCategoryCode},
                                    { "netAmount", pWriteOffTran.Amount - pWriteOffTran.Tax1},
                                    { "grossAmount", pWriteOffTran.Amount},
                                    { "taxAmount", pWriteOffTran.Tax1 } });
            }
            else
            {
                decimal vDiscount = 0;
                decimal vDiscTot = 0;
                for (int i = 0; i < pInvoice.Transactions.Count; i++)
                {
                    // Lines with ExpenseTypeID 5 are totalled into vDiscount. They are not sent as
                    // items; they are spread over the item lines further down.
                    if (pInvoice.Transactions[i].ExpenseTypeID == 5)
                    {
                        vDiscount += pInvoice.Transactions[i].Amount;
                    }
                    // vDiscTot is the positive, non-payment, non-levy item total. It is the base
                    // for sharing vDiscount out in proportion to each line.
                    if (pInvoice.Transactions[i].PaymentTypeID <= 0 && pInvoice.Transactions[i].LevyID <= 0 &&
                        pInvoice.Transactions[i].ExpenseTypeID != 5 && pInvoice.Transactions[i].Amount > 0)
                    {
                        vDiscTot += pInvoice.Transactions[i].Amount;
                    }
                }
                decimal vSumDiscountUsed = 0;
                int vOrder = 0;
                for (int i = 0; i < pInvoice.Transactions.Count; i++)
                {
                    //payment or credit note
                    if (pInvoice.Transactions[i].PaymentTypeID > 0 ||
                        (pInvoice.Transactions[i].ExpenseTypeID == 13 && pInvoice.Transactions[i].Amount < 0 && pInvoice.Transactions[i].ReservationID > 0))
                    {
                        int vPayType = 0;
                        if (pInvoice.Transactions[i].ExpenseTypeID == 13)
                        {
                            // A negative ExpenseTypeID 13 line tied to a reservation is reported
                            // as a Credit payment, not as an item.
                            vPayType = (int)PaymentMode.Credit;
                        }
                        else
                        {
                            switch (pInvoice.Transactions[i].PaymentTypeID)
                            {
                                case 1: vPayType = (int)PaymentMode.Cash; break;
                                case 3: vPayType = (int)PaymentMode.Cheque; break;
                                case 4:
                                case 8: vPayType = (int)PaymentMode.EFT; break;
                                case 2:
                                case 7:
                                case 12:
                                    vPayType = (int)PaymentMode.VisaMaster; break;
                            }
                        }
                        // A payment type the switch doesn't map is reported as Cash.
                        if (vPayType <= 0)
                        {
                            vPayType = (int)PaymentMode.Cash;
                        }
                        if (vJaPayments == null)
                        {
                            vJaPayments = new JArray();
                        }
                        // Payment transactions are negative, so the sign is flipped and -500 is
                        // sent as 500. The label comes from the number of payments already listed:
                        // the first is "a", the second "b". Past 26, the enum prints a number
                        // instead of a letter.
                        vJaPayments.Add(new JObject{
                            {"paymentMode", vPayType },
                            {"paymentAmount", -1 * pInvoice.Transactions[i].Amount },
                            {"orderNumber", ((Alphabet)vJaPayments.Count).ToString().ToLower()}
                        });
                        continue;

                    }
                    if (pInvoice.Transactions[i].ExpenseTypeID == 5)
                    {
                        continue;
                    }
                    // Normal invoices leave out negative lines. Credit notes keep them.
                    if (pCreditNoteTransID <= 0 && pInvoice.Transactions[i].Amount < 0)
                    {
                        continue;
                    }
                    // The levy-inclusive amount is used when it is positive. The tax is backed out
                    // of that inclusive figure, so 118 at 18% gives 118 × 18 / 118 = 18.
                    decimal vAmount = pInvoice.Transactions[i].AmountInclLevies > 0 ? pInvoice.Transactions[i].AmountInclLevies : pInvoice.Transactions[i].Amount;
                    decimal vTax = vAmount * (decimal)pInvoice.Transactions[i].Tax1Perc / (decimal)(pInvoice.Transactions[i].Tax1Perc + 100);
                    double vTaxPerc = pInvoice.Transactions[i].Tax1Perc / 100;
                    JObject vProdOrExp = null;
                    // A levy line is sent under the name and codes of the transaction it was
                    // charged on, found through LevySource_TransactionID. It is skipped when no
                    // levies are cached, when the levy has no ESD tax code, or when the source
                    // can't be found or mapped.
                    if (pInvoice.Transactions[i].LevyID > 0)
                    {
                        if (GarletorCache.ListIsNullOrEmpty<Structs.LevyInfo>(GarletorCache.Levies) == true)
                        {
                            continue;
                        }
                        Structs.LevyInfo vLevy = GarletorCache.Levies.Find((Structs.LevyInfo L) => { return L.mLevyID == pInvoice.Transactions[i].LevyID; });
                        if (string.IsNullOrEmpty(vLevy.mESDTaxCategoryCode) == true)
                        {
                            continue;
                        }
                        for (int j = 0; j < pInvoice.Transactions.Count; j++)
                        {
                            if (pInvoice.Transactions[j].TransactionID == pInvoice.Transactions[i].LevySource_TransactionID)
                            {
                                if (pInvoice.Transactions[j].ProductID > 0)
                                {
                                    SdhProduct vProd = GarletorCache.GetProduct(pInvoice.Transactions[j].ProductID);
                                    if (vProd != null)
                                    {
                                        vProdOrExp = new JObject {
                                        {"itemCode", vProd.ESDGoodsCode},
                                        {"commodityCategoryCode", vProd.ESDCategoryCode},
                                        {"measureUnit", vProd.ESDMeasureUnit},
                                        {"Name", vProd.ESDName}};
                                    }
                                }
                                else if (pInvoice.Transactions[j].ExpenseTypeID > 0)
                                {
                                    GarletorExpenseType vExp = GarletorCache.ExpenseTypes.Find(E => { return E.ExpenseTypeID == pInvoice.Transactions[j].ExpenseTypeID; });
                                    if (vExp != null)
                                    {
                                        vProdOrExp = new JObject {
                                        {"itemCode", vExp.ESDGoodsCode},
                                        {"commodityCategoryCode", vExp.ESDCategoryCode},
                                        {"measureUnit", vExp.ESDMeasureUnit},
                                        {"Name", vExp.ESDName}};
                                    }
                                }
                                // For a percentage levy the base becomes the source line's amount,
                                // not the levy line's own amount.
                                if (vLevy.mAmountType == Enums.LevyAmountTypes.Percentage)
                                {
                                    vAmount = pInvoice.Transactions[j].AmountInclLevies > 0 ? pInvoice.Transactions[j].AmountInclLevies : pInvoice.Transactions[j].Amount;
                                }
                                break;
                            }
                        }
                        if (vProdOrExp == null)
                        {
                            continue;
                        }
                        // A percentage levy of 12 gives a rate of 0.12, rounded to 8 places. Its
                        // tax is backed out of the source amount, so 112 gives 12. A fixed levy
                        // has rate 1 and uses its own amount as the tax.
                        vTaxPerc = vLevy.mAmountType == Enums.LevyAmountTypes.Percentage ? vLevy.mAmount / 100 : 1;
                        vTaxPerc = Math.Round(vTaxPerc, 8, MidpointRounding.AwayFromZero);
                        vTax = Math.Round(vLevy.mAmountType == Enums.LevyAmountTypes.Percentage ? vAmount * (decimal)vLevy.mAmount / (decimal)(vLevy.mAmount + 100) : pInvoice.Transactions[i].Amount, 2, MidpointRounding.AwayFromZero);
                    }
                    // This runs for levy lines too. A levy line that carries its own product or
                    // expense type is described by that item instead of by its source.
                    if (pInvoice.Transactions[i].ProductID > 0)
                    {
                        SdhProduct vProd = GarletorCache.GetProduct(pInvoice.Transactions[i].ProductID);
                        if (vProd != null)
                        {
                            vProdOrExp = new JObject {
                                {"itemCode", vProd.ESDGoodsCode},
                                {"commodityCategoryCode", vProd.ESDCategoryCode},
                                {"measureUnit", vProd.ESDMeasureUnit},
                                {"Name", vProd.ESDName}};
                        }
                    }
                    else if (pInvoice.Transactions[i].ExpenseTypeID > 0)
                    {
                        GarletorExpenseType vExp = GarletorCache.ExpenseTypes.Find(E => { return E.ExpenseTypeID == pInvoice.Transactions[i].ExpenseTypeID; });
                        if (vExp != null)
                        {
                            vProdOrExp = new JObject {
                                {"itemCode", vExp.ESDGoodsCode},
                                {"commodityCategoryCode", vExp.ESDCategoryCode},
                                {"measureUnit", vExp.ESDMeasureUnit},
                                {"Name", vExp.ESDName}};
                        }
                    }
                    // A line whose product or expense type can't be found, or that has neither,
                    // stops the whole invoice with false before anything is sent.
                    if (vProdOrExp == null)
                    {
                        return false;
                    }

                    //ESD requesting to round this to 2DP
                    vAmount = Math.Round(vAmount, 2, MidpointRounding.AwayFromZero);
                    vTax = Math.Round(vTax, 2, MidpointRounding.AwayFromZero);


                    // Totals build up before the credit-note sign flip below. The totals
                    // themselves are flipped once, after the loop.
                    vGrossTotal += vAmount;
                    vGrossTax += vTax;
                    int vUnits = pInvoice.Transactions[i].Quantity;
                    // The unit price is the rounded line total over the quantity, so 100 for 3
                    // units gives 33.33. A quantity of 0 divides by 1 instead.
                    decimal vUnitPrice = Math.Round(vAmount / (vUnits != 0 ? vUnits : 1), 2, MidpointRounding.AwayFromZero);
                    // On credit notes the total, tax and quantity are made negative. The unit
                    // price is kept positive.
                    if (pCreditNoteTransID > 0)
                    {
                        if (vAmount > 0)
                        {
                            vAmount *= -1;
                            vTax *= -1;
                        }
                        if (vUnits > 0)
                        {
                            vUnits *= -1;
                        }
                        if (vUnitPrice < 0)
                        {
                            vUnitPrice *= -1;
                        }
                    }
                    // discountFlag is 1 on every line once the invoice has any discount, and 2
                    // otherwise. orderNumber rises by one for each line added, discount lines
                    // included.
                    JObject vGoodsDetail = new JObject {
                            { "item", vProdOrExp["Name"].ToString()},
                            { "itemCode", vProdOrExp["itemCode"].ToString()},
                            { "total", vAmount },
                            { "taxRate", vTaxPerc},
                            { "tax", vTax },
                            { "orderNumber", vOrder},
                            { "discountFlag", vDiscount != 0 ? 1 : 2},
                            { "deemedFlag", 2},
                            { "exciseFlag", 2},
                            { "goodsCategoryId", vProdOrExp["commodityCategoryCode"].ToString()},
                            { "qty", vUnits },
                            { "unitPrice", vUnitPrice}
                        };

                    vGoodsDetail["unitOfMeasure"] = vProdOrExp["measureUnit"].ToString();
                    if (vProdOrExp["measureUnit"].IsNullOrEmpty() == false)
                    {
                        vGoodsDetail["unitOfMeasure"] = vProdOrExp["measureUnit"].ToString();
                    }
                    vItemsLoaded++;
                    // vDiscount is a negative sum. Lines keep taking a share while some of it is
                    // left, except levy lines. The share is vDiscount / vDiscTot × line amount,
                    // rounded to a whole number with the default midpoint rule. For example, -50
                    // over a 200 base gives -25 for a 100 line.
                    if (vDiscount - vSumDiscountUsed < 0 && pInvoice.Transactions[i].LevyID <= 0)
                    {
                        decimal vUsedDisc = Math.Round(vDiscount / vDiscTot * vAmount);
                        // Caps the share at what is left. If -10 remains and the computed share is
                        // -25, then -25 is below -10, so -10 is used and the discount is never
                        // over-spent.
                        if (vUsedDisc < vDiscount - vSumDiscountUsed)
                        {
                            vUsedDisc = vDiscount - vSumDiscountUsed;
                        }
                        vSumDiscountUsed += vUsedDisc;
                        decimal vSubTax = SdhTransaction.CalcTax(vUsedDisc, (decimal)pInvoice.Transactions[i].Tax1Perc);
                        vUsedDisc = Math.Round(vUsedDisc, 2, MidpointRounding.AwayFromZero);
                        vSubTax = Math.Round(vSubTax, 2, MidpointRounding.AwayFromZero);
                        if (vDiscount != 0)
                        {
                            vGoodsDetail["discountTotal"] = vUsedDisc;
                        }
                        vGoodsDetails.Add(vGoodsDetail);
                        vOrder++;
                        // The negative discount and its tax reduce the summary totals. The item
                        // line itself keeps its full amount.
                        vGrossTotal += vUsedDisc;
                        vGrossTax += vSubTax;
                        if (pCreditNoteTransID > 0)
                        {
                            // On credit notes the discount line's sign is inverted, so a negative
                            // discount is sent as a positive amount.
                            vUsedDisc *= -1;
                            vSubTax *= -1;
                        }
                        // The discount line follows its item with the next orderNumber and
                        // discountFlag 0. It has no qty or unitPrice.
                        vGoodsDetails.Add(new JObject {
                                    { "item", vProdOrExp["Name"].ToString() + " (Discount)"},
                                    { "itemCode", vProdOrExp["itemCode"].ToString()},
                                    { "total", vUsedDisc },
                                    { "taxRate", vTaxPerc},
                                    { "tax", vSubTax },
                                    { "orderNumber", vOrder},
                                    { "discountFlag", 0},
                                    { "deemedFlag", 2},
                                    { "exciseFlag", 2},
                                    { "goodsCategoryId", vProdOrExp["commodityCategoryCode"].ToString()}
                                });
                        vOrder++;
                    }
                    else
                    {
                        vGoodsDetails.Add(vGoodsDetail);
                        vOrder++;
                    }
                    // One tax summary per percentage, and never for levy lines. A 0% rate uses
                    // category "02" without a tax lookup, while other rates need an ESD tax code
                    // or the call throws.
                    if (vUsedTaxPercs.Contains(pInvoice.Transactions[i].Tax1Perc) == false && pInvoice.Transactions[i].LevyID <= 0)
                    {
                        JObject vTaxDetail;
                        if (pInvoice.Transactions[i].Tax1Perc == 0)
                        {
                            vTaxDetail = new JObject {
                                { "taxRate", 0},
                                { "taxCategoryCode", "02"}
                            };
                        }
                        else
                        {
                            Structs.TaxInfo vTaxInfo = GarletorCache.GetTaxInfo(pInvoice.Transactions[i].Tax1ID);
                            if (string.IsNullOrEmpty(vTaxInfo.mESDTaxCategoryCode) == true)
                            {
                                throw new Exception("ESD Tax Code not set for " + vTaxInfo.mName + " tax");
                            }
                            vTaxDetail = new JObject {
                                { "taxRate", pInvoice.Transactions[i].Tax1Perc / 100},
                                { "taxCategoryCode", vTaxInfo.mESDTaxCategoryCode}
                            };
                        }
                        decimal vGross = 0;
                        decimal vTaxSum = 0;
                        // Adds up every non-levy transaction that shares this line's Tax1ID,
                        // rounding each tax to two places before adding. For example, two 59 lines
                        // at 18% give gross 118, tax 9 + 9 = 18 and net 100.
                        for (int j = 0; j < pInvoice.Transactions.Count; j++)
                        {
                            if (pInvoice.Transactions[i].Tax1ID == pInvoice.Transactions[j].Tax1ID && pInvoice.Transactions[j].LevyID <= 0)
                            {
                                decimal vUnit_Amount = pInvoice.Transactions[j].AmountInclLevies > 0 ? pInvoice.Transactions[j].AmountInclLevies : pInvoice.Transactions[j].Amount;
                                vGross += vUnit_Amount;
                                decimal vUnit_Tax = vUnit_Amount * (decimal)pInvoice.Transactions[j].Tax1Perc / (decimal)(pInvoice.Transactions[j].Tax1Perc + 100);
                                vTaxSum += Math.Round(vUnit_Tax, 2, MidpointRounding.AwayFromZero);
                            }
                        }
                        // A summary is kept only when it holds some tax or is the zero-rate "02"
                        // category. If it is dropped, the percentage is not recorded, so a later
                        // line at the same rate tries again.
                        if (vTaxSum != 0 || vTaxDetail["taxCategoryCode"].GetValue<string>() == "02")
                        {
                            vGross = Math.Round(vGross, 2, MidpointRounding.AwayFromZero);
                            vTaxSum = Math.Round(vTaxSum, 2, MidpointRounding.AwayFromZero);
                            if (pCreditNoteTransID > 0 && vGross > 0)
                            {
                                vGross *= -1;
                                vTaxSum *= -1;
                            }
                            vTaxDetail["netAmount"] = vGross - vTaxSum;
                            vTaxDetail["grossAmount"] = vGross;
                            vTaxDetail["taxAmount"] = vTaxSum;
                            vTaxDetails.Add(vTaxDetail);
                            vUsedTaxPercs.Add(pInvoice.Transactions[i].Tax1Perc);
                        }
                    }
                }
                if (vGoodsDetails.IsNullOrEmpty() == false)
                {
                    // After the items, each cached levy with an ESD code gets its own tax summary.
                    // The levy amounts on the invoice are summed, and a levy whose total is zero
                    // or less is left out.
                    foreach (Structs.LevyInfo item in GarletorCache.Levies)
                    {
                        if (string.IsNullOrEmpty(item.mESDTaxCategoryCode) == false)
                        {
                            decimal vGross = 0;
                            decimal vTaxSum = 0;
                            decimal vAmount;
                            for (int j = 0; j < pInvoice.Transactions.Count; j++)
                            {
                                if (item.mLevyID == pInvoice.Transactions[j].LevyID)
                                {
                                    vAmount = pInvoice.Transactions[j].Amount;
                                    vTaxSum += vAmount;
                                    // For percentage levies the gross is the sum of the source
                                    // lines' levy-inclusive amounts. For fixed levies the gross is
                                    // the levy amounts themselves.
                                    if (item.mAmountType == Enums.LevyAmountTypes.Percentage)
                                    {
                                        for (int k = 0; k < pInvoice.Transactions.Count; k++)
                                        {
                                            if (pInvoice.Transactions[k].TransactionID == pInvoice.Transactions[j].LevySource_TransactionID)
                                            {
                                                vGross += pInvoice.Transactions[k].AmountInclLevies;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        vGross += vAmount;
                                    }
                                }
                            }
                            if (vTaxSum <= 0)
                            {
                                continue;
                            }
                            // Here the rate is rounded to two places, so a 12.5 levy is sent as
                            // 0.13. The goods lines carry the same levy at 8 places, 0.125.
                            JObject vJob = new JObject
                            {
                                { "taxRate", item.mAmountType == Enums.LevyAmountTypes.Percentage ? Math.Round(item.mAmount / 100, 2, MidpointRounding.AwayFromZero) : 1 },
                                { "taxCategoryCode", item.mESDTaxCategoryCode}
                            };

                            vGross = Math.Round(vGross, 2, MidpointRounding.AwayFromZero);
                            // For a percentage levy the tax is recomputed from the rounded gross,
                            // so 112 at 12 gives 12. A fixed levy keeps its summed amount.
                            vTaxSum = Math.Round(item.mAmountType == Enums.LevyAmountTypes.Percentage ? vGross * (decimal)item.mAmount / (decimal)(item.mAmount + 100) : vTaxSum, 2, MidpointRounding.AwayFromZero);
                            if (pCreditNoteTransID > 0 && vGross > 0)
                            {
                                vGross *= -1;
                                vTaxSum *= -1;
                            }
                            vJob["netAmount"] = vGross - vTaxSum;
                            vJob["grossAmount"] = vGross;
                            vJob["taxAmount"] = vTaxSum;
                            vTaxDetails.Add(vJob);
                        }
                    }
                }
            }
            // When nothing produced a goods line, the invoice is marked ESD printed and saved
            // without contacting the service. The save result becomes the return value.
            if (vGoodsDetails.IsNullOrEmpty() == true)
            {
                pInvoice.ESDPrinted = true;
                string vMsg;
                return pInvoice.SaveInvoice(pInvoice.UserID, out vMsg);
            }
            CurrencyCodes.CurrencyCodes vCodes = new CurrencyCodes.CurrencyCodes();
            // The currency code is chosen by matching the venue's currency number in the
            // CurrencyCodes table.
            vCurrCd = vCodes.CurrCodes.Find((CurrencyCode C) => { return C.Number == pActiveVenue.CurrencyNumber; });
            vGrossTotal = Math.Round(vGrossTotal, 2, MidpointRounding.AwayFromZero);
            vGrossTax = Math.Round(vGrossTax, 2, MidpointRounding.AwayFromZero);

            // The totals are forced negative for credit notes. A total that is already negative is
            // left as it is.
            if (pCreditNoteTransID > 0 && vGrossTotal > 0)
            {
                vGrossTotal *= -1;
                vGrossTax *= -1;
            }
            JObject vContent;
            if (pCreditNoteTransID > 0)
            {
                // The credit application points back to the original invoice's ESD code and number
                // and is stamped with the current time. The buyer name is cut to 256 characters
                // and the address to 500.
                vContent = new JObject {
                    {"oriInvoiceId", pInvoice.ESDInvoiceCode},
                    {"oriInvoiceNo", pInvoice.ESDInvoiceNumber},
                    {"applicationTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")},
                    {"invoiceApplyCategoryCode", "101"},
                    {"currency", vCurrCd.Code},
                    {"dataSource", 106},
                    {"basicInformation", new JObject {
                        {"operator", vLoggedInUser},
                        {"invoiceKind", 1} } },
                    {"buyerDetails", new JObject {
                        { "buyerTin", pInvoice.BuyerTPIN},
                        { "buyerLegalName", !string.IsNullOrEmpty(pInvoice.BuyerRegName) && pInvoice.BuyerRegName.Length > 256 ? pInvoice.BuyerRegName.Substring(0,256) : pInvoice.BuyerRegName },
                        { "buyerAddress", !string.IsNullOrEmpty(pInvoice.BuyerAddress) && pInvoice.BuyerAddress.Length > 500 ? pInvoice.BuyerAddress.Substring(0,500) : pInvoice.BuyerAddress },
                        { "buyerType", pInvoice.BuyerType} }},
                    {"goodsDetails", vGoodsDetails },
                    {"taxDetails", vTaxDetails },
                    {"summary", new JObject {
                        { "modeCode", 0},

                        { "netAmount", vGrossTotal - vGrossTax },
                        { "grossAmount", vGrossTotal },
                        { "taxAmount", vGrossTax },
                        { "itemCount", vItemsLoaded }
                    }}
                };
                // Reason code "105" is sent together with the supplied reason text. Without text,
                // "104" is sent on its own.
                if (string.IsNullOrEmpty(pReason) == false)
                {
                    vContent["reasonCode"] = "105";
                    vContent["reason"] = pReason;
                }
                else
                {
                    vContent["reasonCode"] = "104";

                }
            }
            else
            {
                // For a normal invoice, the venue's VAT number, name and manager email are sent as
                // seller details. The local InvoiceID is the reference number and the configured
                // POS serial is the device number.
                vContent = new JObject { { "sellerDetails", new JObject {
                    { "tin", pActiveVenue.VATRegNo},
                    { "legalName", pActiveVenue.Name},
                    { "emailAddress", pActiveVenue.EmailManager},
                    { "referenceNo", pInvoice.InvoiceID.ToString()},
                    { "branchName",pActiveVenue.Name} } },
                { "basicInformation", new JObject {
                    { "deviceNo", GarletorCache.Interfaces.ESDPosSerialNumber},
                    { "issuedDate", pInvoice.IssueDate.ToString("yyyy-MM-dd HH:mm:ss")},
                    { "operator", vLoggedInUser},
                    { "currency", vCurrCd.Code},
                    { "invoiceType", 1},
                    { "invoiceKind", 1},
                    { "dataSource", 106}
                    }},
                { "buyerDetails", new JObject {
                        { "buyerTin", pInvoice.BuyerTPIN},
                        { "buyerLegalName", !string.IsNullOrEmpty(pInvoice.BuyerRegName) && pInvoice.BuyerRegName.Length > 256 ? pInvoice.BuyerRegName.Substring(0,256) : pInvoice.BuyerRegName},
                        { "buyerAddress", !string.IsNullOrEmpty(pInvoice.BuyerAddress) && pInvoice.BuyerAddress.Length > 500 ? pInvoice.BuyerAddress.Substring(0,500) : pInvoice.BuyerAddress },
                        { "buyerType", pInvoice.BuyerType } }},
                { "goodsDetails", vGoodsDetails } ,
                        { "taxDetails", vTaxDetails } ,
                        { "summary", new JObject {
                            { "modeCode", 0},
                            { "netAmount", vGrossTotal - vGrossTax },
                            { "grossAmount", vGrossTotal },
                            { "taxAmount", vGrossTax },
                            { "itemCount", vItemsLoaded }
                        }
                 }};
            }
            JObject vDataDescription = new JObject { { "codeType", 0 }, { "encryptCode", 1 }, { "zipCode", 0 } };

            // The signature from logIn travels in the request itself, next to the encoded content.
            JObject vRequestJObj = new JObject { { "content", Convert.ToBase64String(Encoding.UTF8.GetBytes(vContent.ConvertJsonToString())) },
                    { "DataDescription", vDataDescription },
                    { "signature", pSignature } };
            // Payments are attached only to normal invoices, and only when at least one payment
            // line was found.
            if (vJaPayments != null && pCreditNoteTransID <= 0)
            {
                vRequestJObj["PayWay"] = vJaPayments;
            }
            Utils.WriteLog("content - " + vContent.ConvertJsonToString(), Utils.LogType.JSon);
            string vResponse = doRequest(
                    vRequestJObj,
                    pActiveVenue, GarletorCache.Interfaces, pActiveUserID, (pCreditNoteTransID > 0 ? InterfaceCode.CreditApplication : InterfaceCode.BillingUpload));
            if (String.IsNullOrEmpty(vResponse) == false && vResponse.StartsWith("{"))
            {
                JObject vJob = JObject.Parse(vResponse);
                // Success needs a message equal to "SUCCESS" in any case and a non-empty
                // data.content. Anything else falls through to false.
                if (vJob["returnStateInfo"].IsNullOrEmpty() == false && vJob["returnStateInfo"]["returnMessage"].IsNullOrEmpty() == false &&
                    vJob["returnStateInfo"]["returnMessage"].ToString().ToUpper() == "SUCCESS" &&
                    vJob.IsNullOrEmpty() == false && (vJob["data"].IsNullOrEmpty() == false && vJob["data"]["content"].IsNullOrEmpty() == false))
                {
                    bool bZipped = false;
                    if (vJob["data"]["dataDescription"].IsNullOrEmpty() == false && vJob["data"]["dataDescription"]["zipCode"].IsNullOrEmpty() == false)
                    {
                        bZipped = vJob["data"]["dataDescription"]["zipCode"].ToString() == "1";
                    }
                    string vDecompressedContent = decryptContent(vJob["data"]["content"].ToString(), bZipped);
                    if (string.IsNullOrEmpty(vDecompressedContent) == false && vDecompressedContent.StartsWith("{"))
                    {
                        Utils.WriteLog("Response content - " + vDecompressedContent, Utils.LogType.JSon);
                        JObject vJResponse = JObject.Parse(vDecompressedContent);
                        if (pCreditNoteTransID > 0)
                        {
                            // For a credit note, a reply without referenceNo still returns true.
                            // When referenceNo is present, the result of storing it as the
                            // confirmation is returned.
                            return vJResponse["referenceNo"].IsNullOrEmpty() == true ||
                                   SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, vJResponse["referenceNo"].ToString(), "", "", "", true, -1);
                        }
                        // An invoice is confirmed only when both the antifake code and the invoice
                        // number came back. The QR code, both of those values, and the write-off
                        // transaction ID (or -1) are stored.
                        if (vJResponse["basicInformation"]["antifakeCode"].IsNullOrEmpty() == false && vJResponse["basicInformation"]["invoiceNo"].IsNullOrEmpty() == false)
                        {
                            return SdhInvoice.UpdateESDConfirmation(pInvoice.InvoiceID, vJResponse["summary"]["qrCode"].ToString(), vJResponse["basicInformation"]["antifakeCode"].ToString(), vJResponse["basicInformation"]["invoiceNo"].ToString(), "", false, pWriteOffTran == null ? -1 : pWriteOffTran.TransactionID);
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Rounds to two places, half away from zero, so 2.125 gives 2.13 and -2.125 gives -2.13.
        /// </summary>
        private static decimal roundDecimal(decimal pAmount)
        {
            return decimal.Round(pAmount, 2, MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// Wraps a payload in the globalInfo envelope and POSTs it to the getInformation path over
        /// plain http on the configured host and port. The user name is stripped of spaces and cut
        /// to 20 characters, as in signInvoice. Each request gets a new 32-character GUID as
        /// dataExchangeId. Any exception is logged and an empty string is returned, which every
        /// caller here treats as failure.
        /// </summary>
        private static string doRequest(JObject pData, GarletorVenueInfo pActiveVenue, GarletorInterfaces pInterfaceSettings, int pActiveUserID, InterfaceCode pInterfaceCode)
        {
            string vResult = string.Empty;
            try
            {
                string vLoggedInUser = GarletorCache.GetUserFirstLastName(pActiveUserID);
                if (string.IsNullOrEmpty(vLoggedInUser) == false)
                {
                    vLoggedInUser = vLoggedInUser.Replace(" ", "");
                    if (vLoggedInUser.Length > 20)
                    {
                        vLoggedInUser = vLoggedInUser.Substring(0, 20);
                    }
                }
                // Takes the physical address of the first adapter that is up and not loopback.
                // With no such adapter, deviceMAC is sent as null.
                string vMacAddress = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(nic => nic.GetPhysicalAddress().ToString())
                    .FirstOrDefault();
                JObject vGlobalInfo = new JObject {
                    { "data", pData },
                    {"globalInfo", new JObject {
                            { "appId", "AP01"},
                            { "version", "1.1.20191201"},
                            { "dataExchangeId", Guid.NewGuid().ToString().Replace("-", string.Empty)},
                            { "interfaceCode", getInterfaceCode(pInterfaceCode)},
                            { "requestCode", "TP"},
                            { "requestTime", (DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss")},
                            { "responseCode", "TA"},
                            { "userName", vLoggedInUser},
                            { "deviceMAC", vMacAddress},
                            { "deviceNo", pInterfaceSettings.ESDPosSerialNumber},
                            { "tin", pActiveVenue.VATRegNo},
                            { "taxpayerID", "1"},
                            { "longitude", pActiveVenue.Longitude},
                            { "latitude", pActiveVenue.Latitude}} },
                            { "returnStateInfo", new JObject {
                                { "returnCode",""},
                                { "returnMessage",""}}}};
                vResult = WebRequests.DoWebRequest(new WebRequests.RequestStruct
                {
                    URL = string.Format("http://{0}:{1}/efristcs/ws/tcsapp/getInformation", pInterfaceSettings.ESDHostName, pInterfaceSettings.ESDPort),
                    Data = GarletorCache.ConvertJsonToString(vGlobalInfo),
                    Method = "POST",
                    ContentType = "application/json",
                    LogType = Utils.LogType.JSon
                });
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.JSon);
            }
            return vResult;
        }
        private static string getInterfaceCode(InterfaceCode pCode)
        {
            // Most codes follow the enum order from T101 to T139, but GoodsInqByCode maps to T144.
            // A member without a case returns an empty string.
            switch (pCode)
            {
                case InterfaceCode.GetServerTime: return "T101";
                case InterfaceCode.ClientInitialize: return "T102";
                case InterfaceCode.LogIn: return "T103";
                case InterfaceCode.GetKeyAndSignature: return "T104";
                case InterfaceCode.ForgetPassword: return "T105";
                case InterfaceCode.InvoiceReceipt: return "T106";
                case InterfaceCode.QueryInvoiceReceipt: return "T107";
                case InterfaceCode.InvoiceDetails: return "T108";
                case InterfaceCode.BillingUpload: return "T109";
                case InterfaceCode.CreditApplication: return "T110";
                case InterfaceCode.CreditNoteAppList: return "T111";
                case InterfaceCode.CreditNoteAppDetail: return "T112";
                case InterfaceCode.CreditNoteAppIssueApproval: return "T113";
                case InterfaceCode.CreditNoteAppCancel: return "T114";
                case InterfaceCode.SysDictUpdate: return "T115";
                case InterfaceCode.ZreportUpload: return "T116";
                case InterfaceCode.InvReconciliation: return "T117";
                case InterfaceCode.QueryCreditNoteAppDetail: return "T118";
                case InterfaceCode.QueryTaxInfoByTIN: return "T119";
                case InterfaceCode.VoidCreditNoteApp: return "T120";
                case InterfaceCode.AcqExchangeRate: return "T121";
                case InterfaceCode.QueryCancelCreditNote: return "T122";
                case InterfaceCode.QueryCommodityCat: return "T123";
                case InterfaceCode.QueryCommodityCatPag: return "T124";
                case InterfaceCode.QueryExciseDuty: return "T125";
                case InterfaceCode.GetAllExchangeRates: return "T126";
                case InterfaceCode.GoodsEnquiry: return "T127";
                case InterfaceCode.QueryStockQtyByGoodsID: return "T128";
                case InterfaceCode.BatchInvUpload: return "T129";
                case InterfaceCode.GoodsUpload: return "T130";
                case InterfaceCode.GoodsStockMaintain: return "T131";
                case InterfaceCode.UplExcLog: return "T132";
                case InterfaceCode.TCSUpgrSysFileDownl: return "T133";
                case InterfaceCode.QueryComCatMainBy: return "T134";
                case InterfaceCode.GetTCSLatestVer: return "T135";
                case InterfaceCode.CertificatePubKeyUpload: return "T136";
                case InterfaceCode.CheckTypeOfTaxpayer: return "T137";
                case InterfaceCode.GetAllBranches: return "T138";
                case InterfaceCode.GoodsStockTransfer: return "T139";
                case InterfaceCode.GoodsInqByCode: return "T144";
            }
            return "";
        }
        /// <summary>
        /// Gives payment lines their order labels. A value's name is lowercased, so 0 becomes "a"
        /// and 1 becomes "b".
        /// </summary>
        enum Alphabet
        {
            A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
        }
    }
}
