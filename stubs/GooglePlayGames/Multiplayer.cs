// Stand-in for the Google Play Games plugin's multiplayer types (GooglePlayGames.BasicApi.Multiplayer):
// Invitation and TurnBasedMatch appear only as parameters of the plugin's delegates that src/ holds;
// no invitation or match ever arrives here.
namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Invitation
	{
	}

	public class TurnBasedMatch
	{
	}
}
