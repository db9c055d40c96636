// Stands in for the back-end REST API (ClubSystemApi): the two POSApp/Slips actions a terminal's print queue
// calls, handed on to StandalonePOS.SlipQueue over the database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using DatabaseHandlers;
using Newtonsoft.Json;
using POSSlipBuilder.Models;
using StandalonePOS.Slips;
using StandalonePOS.Slips.Models;

namespace ClubSystemApi
{
    /// <summary>
    /// Main takes a port and a database file, and Start points DatabaseHandler at that file before
    /// it starts one background thread that takes requests one at a time until Stop closes the
    /// listener. Each POST body is read as JSON and handed on to SlipQueue. An unknown path or
    /// method gets 404 with a JSON null body, and any exception gets 500 with the exception's
    /// message and type.
    /// </summary>
    public static class Program
    {
        static HttpListener mListener;

        /// <summary>ClubSystemApi.exe PORT DATABASE-FILE: serves until Enter is pressed.</summary>
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine($"ClubSystemApi stand-in on http://127.0.0.1:{args[0]}/ over {args[1]}; Enter stops it.");
            Console.ReadLine();
            Stop();
        }

        public static void Start(int pPort, string pDatabaseFile)
        {
            DatabaseHandler.DefaultConnection = "Data Source=" + pDatabaseFile;
            mListener = new HttpListener();
            mListener.Prefixes.Add($"http://127.0.0.1:{pPort}/");
            mListener.Start();
            new Thread(Serve) { IsBackground = true }.Start(mListener);
        }

        public static void Stop()
        {
            mListener.Close();
        }

        static void Serve(object pListener)
        {
            HttpListener listener = (HttpListener)pListener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // stopped

                int status = 200;
                object answer;
                try
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    answer = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body);
                    if (answer == null)
                        status = 404;
                }
                catch (Exception e)
                {
                    status = 500;
                    answer = new { Message = "An error has occurred.", ExceptionMessage = e.Message, ExceptionType = e.GetType().FullName };
                }
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>The action's result, or null when there is no such action (pVenueID picks nothing: one database).</summary>
        static object Answer(string pMethod, string pPath, string pBody)
        {
            if (pMethod != "POST")
                return null;
            if (pPath.EndsWith("/POSApp/Slips/GetPOSPrintingData", StringComparison.OrdinalIgnoreCase))
            {
                List<string> printers = JsonConvert.DeserializeObject<List<string>>(pBody) ?? new List<string>();
                return new PrintingData()
                {
                    SlipData = SlipQueue.GetSlipsToPrint(printers),
                    DocketData = SlipQueue.GetFormattedDocketSlipsToPrint(),
                    CashDrawerData = SlipQueue.GetCashDrawerItemsToOpen()
                };
            }
            if (pPath.EndsWith("/POSApp/Slips/UpdatePrinterQueue", StringComparison.OrdinalIgnoreCase))
                return SlipQueue.UpdatePOSPrinterQueue(new List<UpdateQueueModel>() { JsonConvert.DeserializeObject<UpdateQueueModel>(pBody) });
            return null;
        }
    }
}
