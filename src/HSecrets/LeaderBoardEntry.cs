/*
 * Shows one leaderboard row by choosing a single visual variant and forwarding work to that
 * variant's LeaderBoardPanel. List index 0, 1 and 2 pick the gold, silver and bronze objects, any
 * other index picks blue, and null data picks the invite object. If no variant could be activated,
 * it falls back to blue. Later calls for reveal, profile pictures and clicks go to the active
 * panel or click handler and do nothing until those are set.
 */
using System.Collections;
using Belviro;
using Belviro.Core;
using Belviro.Social;
using UnityEngine;

namespace HSecrets
{
    public class LeaderBoardEntry : MonoBehaviour
    {
        public delegate void LeaderboardEntryClickedHandler(LeaderboardData senderData);

        [SerializeField] private GameObject m_blue;
        [SerializeField] private GameObject m_bronze;
        [SerializeField] private GameObject m_silver;
        [SerializeField] private GameObject m_gold;
        [SerializeField] private GameObject m_facebookInvite;

        private LeaderboardData m_leaderboardData;
        /// <summary>
        /// Panel of the variant that Initialise activated; PlayReveal, UpdateProfilePic and
        /// ClearProfilePic are no-ops while it is null.
        /// </summary>
        private LeaderBoardPanel m_activeLeaderboardPanel;
        /// <summary>
        /// Becomes true only once a panel has been initialised; a failed prefab setup leaves it
        /// false.
        /// </summary>
        private bool m_isInitialised;

        private LeaderboardEntryClickedHandler m_onClicked;



        #region Properties

        public bool IsInitialised
        {
            get { return m_isInitialised; }
        }

        #endregion




        public void Initialise(LeaderboardData data)
        {
            // Without a click handler, OnEntryClicked does nothing for this entry.
            Initialise(data, null);
        }

        public void Initialise(LeaderboardData data, LeaderboardEntryClickedHandler onClicked)
        {
            m_onClicked = onClicked;
            m_leaderboardData = data;

            // Every variant is hidden first so that only the one chosen below is visible.
            DisableAll();

            if (m_leaderboardData == null)
            {
                if (m_facebookInvite != null)
                {
                    m_facebookInvite.SetActive(true);
                    m_activeLeaderboardPanel = m_facebookInvite.GetComponent<LeaderBoardPanel>();
                }
            }
            else
            {
                // The variant comes from IndexInList, not Position: index 0 gives gold, index 2
                // gives bronze, and 5 or -1 give blue.
                switch (m_leaderboardData.IndexInList)
                {
                    case 0:
                        if (m_gold != null)
                        {
                            m_gold.SetActive(true);
                            m_activeLeaderboardPanel = m_gold.GetComponent<LeaderBoardPanel>();
                        }
                        break;
                    case 1:
                        if (m_silver != null)
                        {
                            m_silver.SetActive(true);
                            m_activeLeaderboardPanel = m_silver.GetComponent<LeaderBoardPanel>();
                        }
                        break;
                    case 2:
                        if (m_bronze != null)
                        {
                            m_bronze.SetActive(true);
                            m_activeLeaderboardPanel = m_bronze.GetComponent<LeaderBoardPanel>();
                        }
                        break;
                    default:
                        if (m_blue != null)
                        {
                            m_blue.SetActive(true);
                            m_activeLeaderboardPanel = m_blue.GetComponent<LeaderBoardPanel>();
                        }
                        break;
                }
            }

            //if nothing has been set active, then default to activating the "blue" prefab
            if (m_activeLeaderboardPanel == null && m_blue != null)
            {
                m_blue.SetActive(true);
                m_activeLeaderboardPanel = m_blue.GetComponent<LeaderBoardPanel>();
            }

            if (m_activeLeaderboardPanel != null)
            {
                // With null data the panel only stores the null and leaves its labels untouched.
                m_activeLeaderboardPanel.Initialise(m_leaderboardData);
                m_isInitialised = true;
            }
            else
            {
                Logging.LogError("LeaderBoardEntry: Invalid prefab setup!");
            }
        }

        public bool PlayReveal()
        {
            if (m_activeLeaderboardPanel != null)
            {
                // The pulse below is started for the player's own row whether or not the reveal
                // animation played.
                bool b = m_activeLeaderboardPanel.PlayReveal();

                if (m_leaderboardData != null && m_leaderboardData.UserProfile.IsPlayer)
                {
                    StartCoroutine(PlayPulseAnim());
                }

                return b;
            }

            return false;
        }

        public void UpdateProfilePic()
        {
            if (m_activeLeaderboardPanel != null)
            {
                m_activeLeaderboardPanel.UpdateProfilePic();
            }
        }

        public void ClearProfilePic()
        {
            if (m_activeLeaderboardPanel != null)
            {
                m_activeLeaderboardPanel.ClearProfilePic();
            }
        }

        public void OnEntryClicked()
        {
            if (m_onClicked != null)
            {
                // Passes the row data, which is null for an invite entry.
                m_onClicked(m_leaderboardData);
            }
        }

        IEnumerator PlayPulseAnim()
        {
            // Waits one second before pulsing. The clip is played on the Animation component of
            // this entry's own object, and Play returns false when the clip cannot be played.
            yield return new WaitForSeconds(1.0f);
            if (!animation.Play("GUI_leaderboard_boxPulseOnce"))
            {
                Logging.LogError("LeaderBoardEntry: Failed to play GUI_scoreboard_boxPulse anim", this);
            }
        }

        private void DisableAll()
        {
            // Each variant reference is optional, so missing ones are skipped.
            if (m_facebookInvite != null) { m_facebookInvite.SetActive(false); }
            if (m_gold != null) { m_gold.SetActive(false); }
            if (m_silver != null) { m_silver.SetActive(false); }
            if (m_bronze != null) { m_bronze.SetActive(false); }
            if (m_blue != null) { m_blue.SetActive(false); }
        }
    }
}
