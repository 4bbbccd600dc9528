/*
 * Kinds of countdown reward: energy, clue or PGC.
 */
namespace HSecrets
{
	public enum CountDownRewardType
	{
		EnergyReward,
		ClueReward,
		PGCReward,
	}
}
