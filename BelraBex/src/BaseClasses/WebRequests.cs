using System.IO;
using System.Net;
using System.Text;
using SBase;

namespace BaseClasses
{
    /// <summary>
    /// HTTP requests to outside services.
    /// </summary>
    public static class WebRequests
    {
        public struct RequestStruct
        {
            public string URL;
            /// <summary>The body sent (UTF-8); none when empty.</summary>
            public string Data;
            public string Method;
            public string ContentType;
            /// <summary>The log the request and its answer are written to.</summary>
            public Utils.LogType LogType;
        }

        /// <summary>Sends the request and returns the body of the answer; throws when there is no answer or it is an HTTP error.</summary>
        public static string DoWebRequest(RequestStruct pRequest)
        {
            // A new request is made on each call. The cast holds only for http and https URLs; any
            // other scheme throws InvalidCastException.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(pRequest.URL);
            request.Method = pRequest.Method;
            request.ContentType = pRequest.ContentType;
            // The request is logged before it is sent, so one that then fails still appears in the
            // log.
            Utils.WriteLog(pRequest.Method + " " + pRequest.URL + " - " + pRequest.Data, pRequest.LogType);
            if (string.IsNullOrEmpty(pRequest.Data) == false)
            {
                byte[] data = Encoding.UTF8.GetBytes(pRequest.Data);
                // ContentLength has to be set before the request stream is opened. With empty Data
                // no body is written at all.
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            }
            // GetResponse throws WebException for HTTP error statuses, so only successful answers
            // reach the log.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string body = reader.ReadToEnd();
                Utils.WriteLog("Response - " + body, pRequest.LogType);
                return body;
            }
        }
    }
}
