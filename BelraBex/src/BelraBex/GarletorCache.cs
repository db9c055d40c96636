using System.Collections.Generic;

namespace BelraBex
{
    /// <summary>
    /// What the server keeps of the database between calls. A list set to null is read again when next asked for.
    /// </summary>
    public static partial class GarletorCache
    {
        static GarletorVenueInfo mActiveVenue;
        static GarletorInterfaces mInterfaces;

        public static GarletorVenueInfo ActiveVenue
        {
            // Loaded once. ActiveVenueFromDB or setting null forces a reload.
            get { return mActiveVenue ?? (mActiveVenue = GarletorVenueInfo.Load()); }
            set { mActiveVenue = value; }
        }

        public static GarletorVenueInfo ActiveVenueFromDB
        {
            // Reads the database and replaces the cached venue, so later ActiveVenue reads see it
            // too.
            get { return ActiveVenue = GarletorVenueInfo.Load(); }
        }

        public static GarletorInterfaces Interfaces
        {
            get { return mInterfaces ?? (mInterfaces = GarletorInterfaces.Load()); }
            set { mInterfaces = value; }
        }

        public static bool ListIsNullOrEmpty<T>(List<T> pList)
        {
            return pList == null || pList.Count == 0;
        }
    }
}
