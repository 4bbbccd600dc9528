/*
 * Holds one leaderboard row: profile, high score, displayed position, list index, and a
 * last-update time starting at DateTime.MinValue.
 */
using System;
using Belviro.Social.Data;

namespace HSecrets
{
    public class LeaderboardData
    {
        public UserProfile UserProfile;
        public int HighScore;
        public int Position;
        public int IndexInList;
        public DateTime LastUpdated = DateTime.MinValue;
    }
}
