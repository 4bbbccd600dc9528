using System.Collections;
using System.Collections.Generic;
using Belviro;
using Belviro.Social;
using Belviro.Social.Data;
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Represents data for the state of Friends in a location
    /// </summary>
    public class LocationLeaderboardState
    {
        public string LocationName;
        public LeaderboardData PlayerData;
        public List<LeaderboardData> Leaderboard;
    }

    // Sort the list by high score
    public class SortByHighScore : IComparer<LeaderboardData>
    {
        #region IComparer<LeaderboardData> implementation

        public int Compare(LeaderboardData x, LeaderboardData y)
        {
            // A null on either side counts as equal, so nulls stay unordered relative to other
            // entries.
            if (x == null || y == null) return 0;

            if (x.HighScore < y.HighScore)
            {
                return 1;
            }
            else if (x.HighScore > y.HighScore)
            {
                return -1;
            }

            // If the scores are the same, sort by timestamp last updated
            if (x.LastUpdated < y.LastUpdated)
            {
                return 1;
            }
            else if (x.LastUpdated > y.LastUpdated)
            {
                return -1;
            }
            return 0;
        }
        #endregion
    }

    // Sort the list by timestamp last updated
    public class SortByLastUpdatedDescending : IComparer<LeaderboardData>
    {
        #region IComparer<LeaderboardData> implementation

        public int Compare(LeaderboardData x, LeaderboardData y)
        {
            if (x == null || y == null) return 0;

            if (x.LastUpdated < y.LastUpdated)
            {
                return 1;
            }
            else if (x.LastUpdated > y.LastUpdated)
            {
                return -1;
            }
            return 0;
        }
        #endregion
    }

    // Sort the list by name
    public class SortByName : IComparer<LeaderboardData>
    {
        #region IComparer<LeaderboardData> implementation

        public int Compare(LeaderboardData x, LeaderboardData y)
        {
            if (x == null || y == null) return 0;

            return x.UserProfile.Name.CompareTo(y.UserProfile.Name);
        }
        #endregion
    }
}
