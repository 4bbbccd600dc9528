// Stand-in for the Google Play Games plugin (GooglePlayGames.PlayGamesLocalUser): the local player of
// PlayGamesPlatform, always signed out (the engine stand-in's signed-out local user). Sign-in and
// friend loading fail on a later frame.
using UnityEngine.SocialPlatforms.Impl;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : LocalUser
	{
	}
}
