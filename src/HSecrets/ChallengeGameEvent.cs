/*
 * Passed and failed game events for friend, border point and character challenges.
 */
namespace HSecrets
{
	[Belviro.GameEvents.GameEventEnum]
	public enum ChallengeGameEvent
	{
		FriendChallengePassed,
		FriendChallengeFailed,
		BorderPointChallengePassed,
		BorderPointChallengeFailed,
		CharacterChallengePassed,
		CharacterChallengeFailed,
	};
}
