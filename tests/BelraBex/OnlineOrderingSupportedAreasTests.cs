/*
 * Saves supported countries, provinces, cities and suburbs, loads them into a new object and
 * checks that all four lists come back equal, once with values and once with every list empty.
 */
using System.Collections.Generic;
using BelraBex;
using Xunit;

namespace Tests.BelraBex
{
    [Collection("Database")]
    public class OnlineOrderingSupportedAreasTests : DatabaseTest
    {
        [Theory]
        [InlineData("South Africa,Namibia", "Gauteng,Western Cape", "Pretoria,Cape Town", "Hatfield")]
        [InlineData("", "", "", "")]
        public void SavedAreasLoadBack(string pCountries, string pProvinces, string pCities, string pSuburbs)
        {
            OnlineOrderingSupportedAreas areas = new OnlineOrderingSupportedAreas
            {
                Countries = list(pCountries), Provinces = list(pProvinces), Cities = list(pCities), Suburbs = list(pSuburbs)
            };
            Assert.True(new OnlineOrderingSupportedAreas().Save());   // a second save replaces the first
            Assert.True(areas.Save());

            OnlineOrderingSupportedAreas loaded = new OnlineOrderingSupportedAreas();
            loaded.Load();
            Assert.Equal(new[] { areas.Countries, areas.Provinces, areas.Cities, areas.Suburbs },
                new[] { loaded.Countries, loaded.Provinces, loaded.Cities, loaded.Suburbs });
        }

        static List<string> list(string pItems)
        {
            // Splitting "" would give a list holding one empty string, so the empty case becomes
            // an empty list; "Pretoria,Cape Town" gives two items.
            return pItems == "" ? new List<string>() : new List<string>(pItems.Split(','));
        }
    }
}
