/*
 * Hides the leaderboard's Facebook connect prompt when the player is already logged in, and
 * otherwise shows the localised energy reward for connecting.
 */
namespace HSecrets
{
    using UnityEngine;

    using Belviro.Core;
    using Belviro.Localisation;
    using Belviro.Social.Facebook;

    public class LeaderboardConnect : MonoBehaviour
    {
        [SerializeField]
        private UILabel m_rewardLabel;

        private void Awake()
        {
            // IsReady is tested first, so the short-circuit keeps Get from being called before the
            // manager exists.
            if (SingletonManager.IsReady<FacebookManager>() &&
                 SingletonManager.Get<FacebookManager>().IsInitialised &&
                 SingletonManager.Get<FacebookManager>().IsLoggedIn)
            {
                gameObject.SetActive(false);
            }
        }

        private void Start()
        {
            if (m_rewardLabel != null)
            {
                // The amount fills the LEADER_RewardLabel format; the step is skipped when no
                // label is assigned.
                int rewardAmount = SingletonManager.Get<SettingData>().EnergyRewardForConnectingToFacebook;
                m_rewardLabel.text = SingletonManager.Get<LocalisationBehaviour>().GetFormattedText("LEADER_RewardLabel", rewardAmount);
            }
        }
    }
}
