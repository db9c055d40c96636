// Stand-in for the EFRIS offline enabler (TCS: the fiscal device and the URA tax server behind it).
// Answers POST /efristcs/ws/tcsapp/getInformation on 127.0.0.1 for the interface codes EfrisESDInterface sends,
// keeping goods, stock, issued invoices and login signatures in memory; the taxpayer, commodity category,
// measurement unit and currency registry comes from a seed JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EfrisTcs
{
    /// <summary>
    /// The state sits in static fields that Start rebuilds from the seed file: registered goods,
    /// issued invoices, login signatures and the next invoice and reference numbers. One background
    /// thread passes each request body to Handle. Handle base64-decodes the request content, picks
    /// a handler by interfaceCode and wraps the result in a fresh envelope. It gzips content longer
    /// than 4096 bytes, and a TcsException's code, message and content become the returned state.
    /// Calls depend on order: T109 and T110 need a signature from T103, invoices and stock-in need
    /// goods registered through T130, and T110 needs an invoice issued by T109.
    /// </summary>
    public static class TcsServer
    {
        const string cPath = "/efristcs/ws/tcsapp/getInformation";
        const int cMaxPageSize = 99;
        const int cZipAbove = 4096;
        static HttpListener mListener;
        static Thread mThread;
        static JObject mSeed;
        static List<JObject> mGoods;
        static Dictionary<string, string> mSignatures; //signature -> tin it was issued to
        static Dictionary<string, JObject> mInvoices;  //invoiceNo -> uploaded invoice
        static long mNextInvoiceNo;
        static long mNextReferenceNo;

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: EfrisTcs.exe PORT SEEDFILE");
                Environment.Exit(2);
            }
            int vPort = Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("EFRIS TCS stand-in listening on http://127.0.0.1:" + vPort + cPath);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts the service on 127.0.0.1 with a fresh state from the seed file; port 0 picks a free port. Returns the port.</summary>
        public static int Start(int pPort, string pSeedFile)
        {
            Stop();
            mSeed = JObject.Parse(File.ReadAllText(pSeedFile));
            mGoods = new List<JObject>();
            mSignatures = new Dictionary<string, string>();
            mInvoices = new Dictionary<string, JObject>();
            mNextInvoiceNo = (long?)mSeed["nextInvoiceNo"] ?? 320000000001;
            mNextReferenceNo = (long?)mSeed["nextReferenceNo"] ?? 24000000001;
            if (pPort == 0)
            {
                TcpListener vFree = new TcpListener(IPAddress.Loopback, 0);
                vFree.Start();
                pPort = ((IPEndPoint)vFree.LocalEndpoint).Port;
                vFree.Stop();
            }
            mListener = new HttpListener();
            mListener.Prefixes.Add("http://127.0.0.1:" + pPort + "/");
            mListener.Start();
            HttpListener vListener = mListener;
            mThread = new Thread(() => serve(vListener)) { IsBackground = true };
            mThread.Start();
            return pPort;
        }

        public static void Stop()
        {
            if (mListener == null)
            {
                return;
            }
            mListener.Close();
            mThread.Join(2000);
            mListener = null;
        }

        static void serve(HttpListener pListener)
        {
            while (pListener.IsListening)
            {
                HttpListenerContext vCtx;
                try
                {
                    vCtx = pListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    if (vCtx.Request.HttpMethod != "POST" || vCtx.Request.Url.AbsolutePath != cPath)
                    {
                        vCtx.Response.StatusCode = 404;
                    }
                    else
                    {
                        string vBody;
                        using (StreamReader vReader = new StreamReader(vCtx.Request.InputStream, Encoding.UTF8))
                        {
                            vBody = vReader.ReadToEnd();
                        }
                        byte[] vOut = Encoding.UTF8.GetBytes(Handle(vBody));
                        vCtx.Response.ContentType = "application/json";
                        vCtx.Response.OutputStream.Write(vOut, 0, vOut.Length);
                    }
                    vCtx.Response.Close();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
        }

        /// <summary>One request envelope in, one response envelope out (data / globalInfo / returnStateInfo).</summary>
        static string Handle(string pBody)
        {
            JObject vGlobal = new JObject();
            JObject vData = new JObject();
            string vCode = "00", vMessage = "SUCCESS";
            JToken vContent = null;
            try
            {
                JObject vRequest = JObject.Parse(pBody);
                vGlobal = vRequest["globalInfo"] as JObject ?? new JObject();
                JObject vReqData = vRequest["data"] as JObject ?? new JObject();
                JToken vReqContent = null;
                string vB64 = (string)vReqData["content"];
                if (string.IsNullOrEmpty(vB64) == false)
                {
                    vReqContent = JToken.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(vB64)));
                }
                string vTin = (string)vGlobal["tin"] ?? "";
                switch ((string)vGlobal["interfaceCode"])
                {
                    case "T103": vContent = logIn(vTin, vGlobal, vData); break;
                    case "T104": vContent = keyAndSignature(); break;
                    case "T109": vContent = billingUpload((JObject)vReqContent, (string)vReqData["signature"], vGlobal); break;
                    case "T110": vContent = creditApplication((JObject)vReqContent, (string)vReqData["signature"]); break;
                    case "T115": vContent = new JObject { { "rateUnit", mSeed["measurementUnits"] }, { "currencyType", mSeed["currencies"] } }; break;
                    case "T119": vContent = taxpayer((string)vReqContent["tin"]); break;
                    case "T124": vContent = page(((JArray)mSeed["commodityCategories"]).Cast<JObject>().ToList(), (JObject)vReqContent, "commodityCategoryCode"); break;
                    case "T127": vContent = page(mGoods, (JObject)vReqContent, "goodsCode"); break;
                    case "T130": vContent = goodsUpload((JArray)vReqContent); break;
                    case "T131": vContent = stockIn((JObject)vReqContent); break;
                    default: throw new TcsException("99", "Unsupported interfaceCode " + vGlobal["interfaceCode"]);
                }
            }
            catch (TcsException ex)
            {
                vCode = ex.Code;
                vMessage = ex.Message;
                vContent = ex.Content;
            }
            catch (Exception ex)
            {
                vCode = "99";
                vMessage = "Bad request: " + ex.Message;
            }
            string vZip = "0";
            byte[] vBytes = vContent == null ? new byte[0] : Encoding.UTF8.GetBytes(vContent.ToString(Formatting.None));
            if (vBytes.Length > cZipAbove)
            {
                vZip = "1";
                using (MemoryStream vMs = new MemoryStream())
                {
                    using (GZipStream vGz = new GZipStream(vMs, CompressionMode.Compress))
                    {
                        vGz.Write(vBytes, 0, vBytes.Length);
                    }
                    vBytes = vMs.ToArray();
                }
            }
            vData["content"] = Convert.ToBase64String(vBytes);
            vData["dataDescription"] = new JObject { { "codeType", "0" }, { "encryptCode", "0" }, { "zipCode", vZip } };
            vGlobal["requestCode"] = "TA";
            vGlobal["responseCode"] = "TP";
            vGlobal["requestTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return new JObject { { "data", vData }, { "globalInfo", vGlobal },
                { "returnStateInfo", new JObject { { "returnCode", vCode }, { "returnMessage", vMessage } } } }.ToString(Formatting.None);
        }

        static JObject findTaxpayer(string pTin)
        {
            return ((JArray)mSeed["taxpayers"]).Cast<JObject>().FirstOrDefault(T => (string)T["tin"] == pTin);
        }

        /// <summary>T103: a registered taxpayer's device logs in and gets the signature that T109/T110 must carry.</summary>
        static JToken logIn(string pTin, JObject pGlobal, JObject pData)
        {
            JObject vTaxpayer = findTaxpayer(pTin);
            string vDevice = (string)pGlobal["deviceNo"];
            if (vTaxpayer == null || string.IsNullOrEmpty(vDevice))
            {
                throw new TcsException("99", "Taxpayer " + pTin + " or device '" + vDevice + "' is not registered");
            }
            string vSignature = Convert.ToBase64String(sha256(pTin + "|" + vDevice + "|" + pGlobal["userName"] + "|" + pGlobal["dataExchangeId"] + "|" + DateTime.Now.Ticks));
            mSignatures[vSignature] = pTin;
            pData["signature"] = vSignature;
            return new JObject { { "device", new JObject { { "deviceNo", vDevice } } }, { "taxpayer", vTaxpayer } };
        }

        /// <summary>T104: a fresh symmetric key and its signature.</summary>
        static JToken keyAndSignature()
        {
            byte[] vKey = new byte[16];
            using (RandomNumberGenerator vRng = RandomNumberGenerator.Create())
            {
                vRng.GetBytes(vKey);
            }
            return new JObject { { "passowrdDes", Convert.ToBase64String(vKey) }, { "sign", Convert.ToBase64String(sha256(Convert.ToBase64String(vKey))) } };
        }

        static string checkSignature(string pSignature)
        {
            string vTin;
            if (pSignature == null || mSignatures.TryGetValue(pSignature, out vTin) == false)
            {
                throw new TcsException("99", "Invalid signature: log in (T103) first");
            }
            return vTin;
        }

        /// <summary>T109: a signed invoice of registered goods gets the next invoice number, an anti-fake code and a QR code.</summary>
        static JToken billingUpload(JObject pInvoice, string pSignature, JObject pGlobal)
        {
            string vTin = checkSignature(pSignature);
            if ((string)pInvoice["sellerDetails"]?["tin"] != vTin)
            {
                throw new TcsException("99", "sellerDetails.tin is not the taxpayer that logged in");
            }
            JArray vItems = pInvoice["goodsDetails"] as JArray;
            if (vItems == null || vItems.Count == 0)
            {
                throw new TcsException("99", "goodsDetails is empty");
            }
            foreach (JObject vItem in vItems)
            {
                if (findGoods((string)vItem["itemCode"]) == null)
                {
                    throw new TcsException("99", "Goods " + vItem["itemCode"] + " (" + vItem["item"] + ") are not registered");
                }
            }
            JObject vResult = (JObject)pInvoice.DeepClone();
            string vInvoiceNo = (mNextInvoiceNo++).ToString();
            string vGross = (string)pInvoice["summary"]?["grossAmount"];
            string vDate = (string)pInvoice["basicInformation"]?["issuedDate"];
            byte[] vHash = sha256(vInvoiceNo + "|" + vTin + "|" + pGlobal["deviceNo"] + "|" + vGross + "|" + vDate + "|" + pSignature);
            string vAntifake = new string(vHash.Take(20).Select(B => (char)('0' + B % 10)).ToArray());
            vResult["basicInformation"]["invoiceNo"] = vInvoiceNo;
            vResult["basicInformation"]["antifakeCode"] = vAntifake;
            vResult["basicInformation"]["deviceNo"] = pGlobal["deviceNo"];
            vResult["summary"]["qrCode"] = string.Join("~", "EFRIS", vInvoiceNo, vAntifake, vTin, (string)pInvoice["buyerDetails"]?["buyerTin"], vGross, vDate);
            mInvoices[vInvoiceNo] = vResult;
            return vResult;
        }

        /// <summary>T110: a credit note application against an issued invoice gets the next reference number.</summary>
        static JToken creditApplication(JObject pApplication, string pSignature)
        {
            string vTin = checkSignature(pSignature);
            JObject vOriginal;
            if (mInvoices.TryGetValue((string)pApplication["oriInvoiceNo"] ?? "", out vOriginal) == false || (string)vOriginal["sellerDetails"]["tin"] != vTin)
            {
                throw new TcsException("99", "Original invoice " + pApplication["oriInvoiceNo"] + " was not issued to taxpayer " + vTin);
            }
            return new JObject { { "referenceNo", (mNextReferenceNo++).ToString() } };
        }

        /// <summary>T119: the registered taxpayer of a TIN.</summary>
        static JToken taxpayer(string pTin)
        {
            JObject vTaxpayer = findTaxpayer(pTin);
            if (vTaxpayer == null)
            {
                throw new TcsException("99", "TIN " + pTin + " does not exist");
            }
            return new JObject { { "taxpayer", vTaxpayer } };
        }

        /// <summary>T124/T127: one page (pageNo from 1, pageSize up to 99) of the records, or those whose key equals the filter.</summary>
        static JToken page(List<JObject> pRecords, JObject pQuery, string pKey)
        {
            int vPageNo = (int?)pQuery["pageNo"] ?? 1;
            int vPageSize = (int?)pQuery["pageSize"] ?? 10;
            if (vPageNo < 1 || vPageSize < 1 || vPageSize > cMaxPageSize)
            {
                throw new TcsException("99", "pageNo must be >= 1 and pageSize 1 to " + cMaxPageSize);
            }
            string vFilter = (string)pQuery[pKey];
            List<JObject> vFound = string.IsNullOrEmpty(vFilter) ? pRecords : pRecords.Where(R => (string)R[pKey] == vFilter).ToList();
            return new JObject {
                { "page", new JObject { { "pageNo", vPageNo }, { "pageSize", vPageSize }, { "totalSize", vFound.Count }, { "pageCount", (vFound.Count + vPageSize - 1) / vPageSize } } },
                { "records", new JArray(vFound.Skip((vPageNo - 1) * vPageSize).Take(vPageSize)) } };
        }

        static JObject findGoods(string pCode)
        {
            return mGoods.FirstOrDefault(G => (string)G["goodsCode"] == pCode);
        }

        static bool inDictionary(string pList, string pValue)
        {
            return ((JArray)mSeed[pList]).Any(E => (string)E["value"] == pValue);
        }

        static bool isAmount(JToken pValue, out decimal pAmount)
        {
            return decimal.TryParse((string)pValue, NumberStyles.Number, CultureInfo.InvariantCulture, out pAmount);
        }

        /// <summary>T130: adds (101) or modifies (102) goods; all or nothing, the failed items are listed back.</summary>
        static JToken goodsUpload(JArray pItems)
        {
            List<JObject> vGoods = new List<JObject>(mGoods);
            JArray vFailed = new JArray();
            foreach (JObject vItem in pItems)
            {
                string vCode = (string)vItem["goodsCode"], vOp = (string)vItem["operationType"], vCat = (string)vItem["commodityCategoryId"];
                int vAt = vGoods.FindIndex(G => (string)G["goodsCode"] == vCode);
                JObject vCategory = ((JArray)mSeed["commodityCategories"]).Cast<JObject>().FirstOrDefault(C => (string)C["commodityCategoryCode"] == vCat);
                decimal vPrice;
                string vError = null;
                if (string.IsNullOrEmpty(vCode) || string.IsNullOrEmpty((string)vItem["goodsName"])) vError = "goodsCode and goodsName are required";
                else if (vOp == "101" && vAt >= 0) vError = "goodsCode " + vCode + " already exists";
                else if (vOp == "102" && vAt < 0) vError = "goodsCode " + vCode + " does not exist";
                else if (vOp != "101" && vOp != "102") vError = "operationType must be 101 or 102";
                else if (vCategory == null) vError = "commodityCategoryId " + vCat + " does not exist";
                else if (inDictionary("measurementUnits", (string)vItem["measureUnit"]) == false) vError = "measureUnit " + vItem["measureUnit"] + " does not exist";
                else if (inDictionary("currencies", (string)vItem["currency"]) == false) vError = "currency " + vItem["currency"] + " does not exist";
                else if (isAmount(vItem["unitPrice"], out vPrice) == false || vPrice < 0) vError = "unitPrice " + vItem["unitPrice"] + " is not a valid amount";
                if (vError != null)
                {
                    vFailed.Add(new JObject { { "goodsCode", vCode }, { "returnCode", "99" }, { "returnMessage", vCode + ": " + vError } });
                    continue;
                }
                JObject vRecord = (JObject)vItem.DeepClone();
                vRecord.Remove("operationType");
                vRecord.Remove("commodityCategoryId");
                vRecord["commodityCategoryCode"] = vCat;
                vRecord["commodityCategoryName"] = vCategory["commodityCategoryName"];
                if (vAt < 0)
                {
                    vRecord["id"] = (vGoods.Count + 1).ToString();
                    vRecord["stock"] = "0";
                    vGoods.Add(vRecord);
                }
                else
                {
                    vRecord["id"] = vGoods[vAt]["id"];
                    vRecord["stock"] = vGoods[vAt]["stock"];
                    vGoods[vAt] = vRecord;
                }
            }
            if (vFailed.Count > 0)
            {
                throw new TcsException("45", "Partial failure!", vFailed);
            }
            mGoods = vGoods;
            return new JArray();
        }

        /// <summary>T131: stock in (101) raises the quantity of registered goods; all or nothing.</summary>
        static JToken stockIn(JObject pStock)
        {
            if ((string)pStock["goodsStockIn"]?["operationType"] != "101")
            {
                throw new TcsException("99", "goodsStockIn.operationType must be 101 (stock in)");
            }
            List<KeyValuePair<JObject, decimal>> vAdds = new List<KeyValuePair<JObject, decimal>>();
            JArray vFailed = new JArray();
            foreach (JObject vItem in (JArray)pStock["goodsStockInItem"])
            {
                string vId = (string)vItem["commodityGoodsId"];
                JObject vGoods = string.IsNullOrEmpty(vId) ? findGoods((string)vItem["goodsCode"]) : mGoods.FirstOrDefault(G => (string)G["id"] == vId);
                decimal vQty, vPrice;
                string vError = null;
                if (vGoods == null) vError = "goods " + vItem["goodsCode"] + " are not registered";
                else if (string.IsNullOrEmpty((string)vItem["measureUnit"]) == false && (string)vItem["measureUnit"] != (string)vGoods["measureUnit"]) vError = "measureUnit differs from the goods' " + vGoods["measureUnit"];
                else if (isAmount(vItem["quantity"], out vQty) == false || vQty <= 0) vError = "quantity " + vItem["quantity"] + " must be above 0";
                else if (isAmount(vItem["unitPrice"], out vPrice) == false || vPrice < 0) vError = "unitPrice " + vItem["unitPrice"] + " is not a valid amount";
                else vAdds.Add(new KeyValuePair<JObject, decimal>(vGoods, vQty));
                if (vError != null)
                {
                    vFailed.Add(new JObject { { "goodsCode", vItem["goodsCode"] }, { "returnCode", "99" }, { "returnMessage", vItem["goodsCode"] + ": " + vError } });
                }
            }
            if (vFailed.Count > 0 || vAdds.Count == 0)
            {
                throw new TcsException("45", vAdds.Count == 0 && vFailed.Count == 0 ? "goodsStockInItem is empty" : "Partial failure!", vFailed);
            }
            foreach (KeyValuePair<JObject, decimal> vAdd in vAdds)
            {
                vAdd.Key["stock"] = (decimal.Parse((string)vAdd.Key["stock"], CultureInfo.InvariantCulture) + vAdd.Value).ToString(CultureInfo.InvariantCulture);
            }
            return new JArray();
        }

        static byte[] sha256(string pText)
        {
            using (SHA256 vSha = SHA256.Create())
            {
                return vSha.ComputeHash(Encoding.UTF8.GetBytes(pText));
            }
        }

        class TcsException : Exception
        {
            public string Code;
            public JToken Content;
            public TcsException(string pCode, string pMessage, JToken pContent = null) : base(pMessage)
            {
                Code = pCode;
                Content = pContent;
            }
        }
    }
}
