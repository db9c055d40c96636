using System.Configuration;
using System.Net;

namespace BelraBex
{
    /// <summary>
    /// Client of the guest registration web service: it keeps each venue's guest registration setup as bytes.
    /// </summary>
    public class GuestAPIClient
    {
        /// <summary>The service used when none is named: the appSetting "GuestAPIUrl" of the program's config.</summary>
        public static string DefaultUrl { get; set; } = ConfigurationManager.AppSettings["GuestAPIUrl"] ?? "http://127.0.0.1:8095/";

        /// <summary>
        /// Copied from DefaultUrl when the client is made; later changes to DefaultUrl do not reach
        /// it.
        /// </summary>
        public string Url { get; set; } = DefaultUrl;

        /// <summary>False when the venue has no setup saved.</summary>
        public bool DownloadGuestRegistrationSetupInfo(int pVenueID, out byte[] pBytes)
        {
            pBytes = null;
            // Any other failure, other HTTP errors included, is thrown to the caller.
            try
            {
                using (WebClient client = newClient())
                    pBytes = client.DownloadData(setupUrl(pVenueID));
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                // 404 means no setup is saved; pBytes stays null.
                return false;
            }
            return true;
        }

        /// <summary>Saves the setup of the active venue.</summary>
        public bool SaveGuestRegistrationSetupInfo(byte[] pBytes)
        {
            // Always returns true; a failed upload throws instead.
            using (WebClient client = newClient())
                client.UploadData(setupUrl(GarletorCache.ActiveVenue.VenueID), "PUT", pBytes);
            return true;
        }

        string setupUrl(int pVenueID)
        {
            return Url.TrimEnd('/') + "/GuestRegistrationSetup/" + pVenueID;
        }

        static WebClient newClient()
        {
            // With Proxy null, requests go direct and skip the system proxy lookup.
            return new WebClient { Proxy = null };
        }
    }
}
