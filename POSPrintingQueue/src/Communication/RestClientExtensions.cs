/*
 * Treats a response as successful only when its status is 200–299 and RestSharp completed the
 * transfer.
 */
using RestSharp;

namespace POSPrintingQueue.Communication
{
    static class RestClientExtensions
    {
        public static bool IsSuccessful(this IRestResponse pResponse)
        {

            return ((int)pResponse.StatusCode >= 200 && (int)pResponse.StatusCode <= 299 && pResponse.ResponseStatus == ResponseStatus.Completed);
        }
    }
}
