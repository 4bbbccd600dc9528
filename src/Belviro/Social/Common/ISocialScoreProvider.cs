namespace Belviro.Social.Common
{
    /// <summary>
    /// Social provider offering achievements and leaderboards
    /// </summary>
    public interface ISocialScoreProvider : ISocialProvider
    {
        /// <summary>
        /// Shows the provider's achievements UI
        /// </summary>
        void ShowAchievementsUI();

        /// <summary>
        /// Shows the provider's leaderboard UI
        /// </summary>
        void ShowLeaderboardUI();
    }
}
