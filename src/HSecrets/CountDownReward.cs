/*
 * Holds the index, type and amount of one countdown reward.
 */
namespace HSecrets
{
    public class CountDownReward
    {
        public int               RewardIndex;
        public CountDownRewardType RewardType;
        public int               RewardAmount;
    }
}
