namespace BelraBex
{
    public static partial class GarletorCache
    {
        /// <summary>The guest registration web service, at its current URL setting.</summary>
        public static GuestAPIClient GuestAPI
        {
            // A new client on each read, so a changed DefaultUrl takes effect at once.
            get { return new GuestAPIClient(); }
        }
    }
}
