namespace SdlBase
{
    /// <summary>
    /// The desktop client's cache of what it has read from its server.
    /// </summary>
    public static class SdlCache
    {
        public static int ActiveVenueID { get; set; }
    }
}
