namespace HSecrets
{
    /// <summary>
    /// State of the map countdown reward
    /// </summary>
    public enum MapCountdownRewardState
    {
        /// <summary>
        /// NotInitialised is 0, so a default-constructed field starts in this state.
        /// </summary>
        NotInitialised = 0,
        WaitingForReward = 1,
        RevealingReward = 2,
        WaitingForCollect = 3,
        CollectingReward = 4
    }
}
