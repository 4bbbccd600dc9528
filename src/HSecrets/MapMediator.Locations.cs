using System.Collections.Generic;

namespace HSecrets
{
    /// <summary>
    /// The map's fixed route: every location in map order and the countries they belong to. Kept
    /// static so that code outside the map scene (achievements, border points, challenge results)
    /// can ask about it without a map being loaded.
    /// </summary>
    public partial class MapMediator
    {
        /// <summary>
        /// Location names in map order (the settings' list). The index of a name is the index used
        /// by the save game's location statuses and by the L field of challenge request data.
        /// </summary>
        private static readonly List<string> LocationList = new List<string>(SettingData.LocationNames);

        /// <summary>
        /// Country identifiers in the order the train visits them.
        /// </summary>
        private static readonly string[] Countries = new string[]
        {
            "ENG",
            "FRA",
            "SPA",
            "MOR",
            "EGY",
            "ITA"
        };

        public static List<string> Locations
        {
            get { return LocationList; }
        }

        /// <summary>
        /// The country identifier is the three letter prefix of the location name, e.g.
        /// "FRA_chateau" gives "FRA". A name that is not on the map gives null.
        /// </summary>
        public static string GetCountryForLocation(string locationName)
        {
            if (string.IsNullOrEmpty(locationName) || !LocationList.Contains(locationName))
            {
                return null;
            }

            return locationName.Substring(0, 3);
        }

        /// <summary>
        /// Position of the country on the route (ENG is 0), or -1 for an unknown identifier. The
        /// match is exact, so identifiers must be upper case.
        /// </summary>
        public static int GetIndexForCountry(string countryName)
        {
            return System.Array.IndexOf(Countries, countryName);
        }
    }
}
