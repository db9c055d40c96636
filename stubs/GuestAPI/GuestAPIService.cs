// Stand-in for the guest registration web service: keeps each venue's guest registration setup (bytes) in memory,
// over HTTP on 127.0.0.1: GET / PUT GuestRegistrationSetup/<venueID>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace GuestAPI
{
    public static class GuestAPIService
    {
        static readonly Dictionary<int, byte[]> mSetups = new Dictionary<int, byte[]>();
        static HttpListener mListener;

        /// <summary>GuestAPI.exe [port]: serves until Enter is pressed (or the process is stopped).</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8095;
            Start(port);
            Console.WriteLine("GuestAPI on http://127.0.0.1:" + port + "/");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            Stop();
        }

        /// <summary>Starts an empty service, as a new process of it would be.</summary>
        public static void Start(int pPort)
        {
            lock (mSetups)
                mSetups.Clear();
            mListener = new HttpListener();
            mListener.Prefixes.Add("http://127.0.0.1:" + pPort + "/");
            mListener.Start();
            HttpListener listener = mListener;
            new Thread(() => serve(listener)) { IsBackground = true }.Start();
        }

        public static void Stop()
        {
            mListener?.Close();
            mListener = null;
        }

        static void serve(HttpListener pListener)
        {
            while (pListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = pListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                    answer(context.Request, response);
            }
        }

        static void answer(HttpListenerRequest pRequest, HttpListenerResponse pResponse)
        {
            string[] parts = pRequest.Url.AbsolutePath.Trim('/').Split('/');
            int venueID;
            if (parts.Length != 2 || parts[0] != "GuestRegistrationSetup" || !int.TryParse(parts[1], out venueID))
            {
                pResponse.StatusCode = 404;
                return;
            }
            lock (mSetups)
            {
                byte[] bytes;
                if (pRequest.HttpMethod == "PUT")
                {
                    MemoryStream body = new MemoryStream();
                    pRequest.InputStream.CopyTo(body);
                    mSetups[venueID] = body.ToArray();
                }
                else if (mSetups.TryGetValue(venueID, out bytes))
                    pResponse.OutputStream.Write(bytes, 0, bytes.Length);
                else
                    pResponse.StatusCode = 404;
            }
        }
    }
}
