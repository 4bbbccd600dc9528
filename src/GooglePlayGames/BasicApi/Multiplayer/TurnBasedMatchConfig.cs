namespace GooglePlayGames.BasicApi.Multiplayer
{
	/// <summary>
	/// Callback when a match should start
	/// </summary>
	public delegate void MatchDelegate(TurnBasedMatch match,
		bool shouldAutoLaunch);
}
