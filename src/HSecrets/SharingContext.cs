namespace HSecrets
{
    /// <summary>
    /// The sharing context determines how the provider integration should handle certain aspects - 
    /// e.g. whether to show a confirmation dialog, or whether a lss modal message should be shown
    /// on completion of a share.
    /// </summary>
    public enum SharingContext
    {
        /// <summary>
        /// Normal playing of the game
        /// </summary>
        PassiveHOSPlayedGameShare,
        
        /// <summary>
        /// On a new result, e.g. new highscore
        /// </summary>
        ExplicitOnInterestingResultNewHighscore,

        /// <summary>
        /// On result toppped leaderboard
        /// </summary>
        ExplicitOnInterestingResultScoreToppedLeaderboard,

        /// <summary>
        /// Passed friend on result
        /// </summary>
        ExplicitOnInterestingResultPassedFriend,

        /// <summary>
        /// Used to share a dialogue when complated a country
        /// </summary>
        ExplicitOnCompletingCountry,

        /// <summary>
        /// In response to a challenge request from a friend
        /// </summary>
        PassiveFriendChallengeResult,

        /// <summary>
        /// For sharing an invite to friends from the OoS screen
        /// </summary>
        PassiveInviteFriends
    }
}
