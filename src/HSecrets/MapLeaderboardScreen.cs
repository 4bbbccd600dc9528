using System.Collections.Generic;

namespace HSecrets
{
    /// <summary>
    /// The leaderboard screen as shown over the map's location popup and the hidden object scene's
    /// summary: a location's friends, built either from the social manager or from a leaderboard
    /// the caller already has.
    /// </summary>
    public class MapLeaderboardScreen : LeaderboardScreen
    {
        public void Initialise(string locationName, LeaderboardCloseHandler closeCallback)
        {
            CreateLeaderBoard(locationName, closeCallback);
        }

        public void Initialise(string locationName, string hosTelemetryTrackerId, List<LeaderboardData> leaderboard, LeaderboardCloseHandler closeCallback)
        {
            CreateLeaderBoard(locationName, hosTelemetryTrackerId, leaderboard, closeCallback);
        }
    }
}
