namespace HSecrets
{
    using System.Collections;
    using Belviro;
    using UnityEngine;

    /// <summary>
    /// Add this to a ReflectedGameObject to act as a single FB Connect friends entry
    /// We need to create this custom class to provide the *Initialise(LeaderboardData data)* member function
    /// </summary>
    public class SocialSelectFriendEntry : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_blue;

        [SerializeField]
        private GameObject m_bronze;

        [SerializeField]
        private GameObject m_silver;

        [SerializeField]
        private GameObject m_gold;

        [SerializeField]
        private GameObject m_facebookInvite;

        [SerializeField]
        private GameObject m_addIndicator;

        [SerializeField]
        private GameObject m_tickIndicator;

        private LeaderboardData m_leaderboardData;
        private LeaderBoardPanel m_activeLeaderboardPanel;
        private bool m_isInitialised;
        private LeaderboardEntryClickedHandler m_onClicked;
        private bool m_isSelected;

        /// <summary>
        /// Gets a value indicating whether we have already been initialised
        /// </summary>
        public bool IsInitialised
        {
            get { return m_isInitialised; }
        }

        /// <summary>
        /// Initialises this an instance of FB friend
        /// We need to create this custom class to provide the *Initialise(LeaderboardData data)* member function
        /// </summary>
        /// <param name="data">The data to stamp on the entry object</param>
        public void Initialise(LeaderboardData data)
        {
            Initialise(data, null);
        }

        private void UpdateSelectedVisualState()
        {
            m_addIndicator.SetActive(!m_isSelected);
            m_tickIndicator.SetActive(m_isSelected);
        }

        /// <summary>
        /// Initialises this an instance of FB friend
        /// We need to create this custom class to provide the *Initialise(LeaderboardData data)* member function
        /// </summary>
        /// <param name="data">The data to stamp on the entry object</param>
        /// <param name="onClicked">Callback when an entry has been clicked</param>
        public void Initialise(LeaderboardData data, LeaderboardEntryClickedHandler onClicked)
        {
            // The selected-state visuals are refreshed before the callback and data are stored, so
            // re-initialising keeps whatever selection state the entry already had.
            UpdateSelectedVisualState();
            this.m_onClicked = onClicked;
            this.m_leaderboardData = data;
            // Every variant is hidden first so that only one rank panel is ever active after
            // initialising.
            this.DisableAll();
            // Null data means an invite slot rather than a friend, so the invite panel is shown
            // instead of a ranked one.
            if (this.m_leaderboardData == null)
            {
                if (this.m_facebookInvite != null)
                {
                    this.m_facebookInvite.SetActive(true);
                    this.m_activeLeaderboardPanel = this.m_facebookInvite.GetComponent<LeaderBoardPanel>();
                }
            }
            else
            {
                // Index 0, 1 and 2 get gold, silver and bronze; any other index, including
                // negative ones, falls through to blue.
                switch (this.m_leaderboardData.IndexInList)
                {
                    case 0:
                        if (this.m_gold != null)
                        {
                            this.m_gold.SetActive(true);
                            this.m_activeLeaderboardPanel = this.m_gold.GetComponent<LeaderBoardPanel>();
                        }

                        break;
                    case 1:
                        if (this.m_silver != null)
                        {
                            this.m_silver.SetActive(true);
                            this.m_activeLeaderboardPanel = this.m_silver.GetComponent<LeaderBoardPanel>();
                        }

                        break;
                    case 2:
                        if (this.m_bronze != null)
                        {
                            this.m_bronze.SetActive(true);
                            this.m_activeLeaderboardPanel = this.m_bronze.GetComponent<LeaderBoardPanel>();
                        }

                        break;
                    default:
                        if (this.m_blue != null)
                        {
                            this.m_blue.SetActive(true);
                            this.m_activeLeaderboardPanel = this.m_blue.GetComponent<LeaderBoardPanel>();
                        }

                        break;
                }
            }

            // If the chosen variant is missing from the prefab or has no LeaderBoardPanel, blue is
            // used as the fallback so the entry still shows something.
            if (this.m_activeLeaderboardPanel == null && this.m_blue != null)
            {
                this.m_blue.SetActive(true);
                this.m_activeLeaderboardPanel = this.m_blue.GetComponent<LeaderBoardPanel>();
            }
            
            // IsInitialised only becomes true once a panel has taken the data; a prefab with no
            // usable panel stays uninitialised and will be tried again by the popup.
            if (this.m_activeLeaderboardPanel != null)
            {
                this.m_activeLeaderboardPanel.Initialise(this.m_leaderboardData);
                this.m_isInitialised = true;
            }
            else
            {
                Logging.LogError("SocialSelectFriendEntry: Invalid prefab setup!");
            }
        }
          
        /// <summary>
        /// Play the reveal animation 
        /// </summary>
        /// <returns>Whether we are able to play the animation</returns>
        public bool PlayReveal()
        {
            if (this.m_activeLeaderboardPanel != null)
            {
                bool success = this.m_activeLeaderboardPanel.PlayReveal();
                // The invite slot has no data, so only real entries can pulse; the pulse marks the
                // player's own entry.
                if (this.m_leaderboardData != null)
                {                     
                    if (this.m_leaderboardData.UserProfile.IsPlayer)
                    {
                         StartCoroutine(this.PlayPulseAnim());
                    }
                }                   
                return success;
            }

            return false;
        }
 
        /// <summary>
        /// Updates the profile pic
        /// </summary>
        public void UpdateProfilePic()
        {
            if (this.m_activeLeaderboardPanel != null)
            {
                this.m_activeLeaderboardPanel.UpdateProfilePic();
            }
        }

          
        /// <summary>
        /// Clears the profile pic texture
        /// </summary>
        public void ClearProfilePic()
        {
            if (this.m_activeLeaderboardPanel != null)
            {
                this.m_activeLeaderboardPanel.ClearProfilePic();
            }
        }

        /// <summary>
        /// Called when this entry is clicked
        /// </summary>
        public void OnEntryClicked()
        {
            // Clicks on entries created without a callback are ignored and do not toggle
            // selection.
            if (m_onClicked != null)
            {
                this.m_onClicked(this.m_leaderboardData);
                // Selection is toggled after the callback runs, so the handler sees the state from
                // before the click.
                this.m_isSelected = !this.m_isSelected;
                UpdateSelectedVisualState();
            }
        }
          
        private IEnumerator PlayPulseAnim()
        {
            // The delay lets the reveal animation play before the pulse starts.
            yield return new WaitForSeconds(1.0f);  //wait 1 seconds after reveal            
            
            if (!this.animation.Play("GUI_leaderboard_boxPulseOnce"))
            {
                Logging.LogError("SocialSelectFriendEntry: Failed to play GUI_scoreboard_boxPulse anim", this);
            }
        }
          
        /// <summary>
        /// Disable all visuals as we are about to select the correct rank type
        /// </summary>
        private void DisableAll()
        {
            if (this.m_facebookInvite != null)
            {
                this.m_facebookInvite.SetActive(false);
            }

            if (this.m_gold != null)
            {
                this.m_gold.SetActive(false);
            }

            if (this.m_silver != null)
            {
                this.m_silver.SetActive(false);
            }

            if (this.m_bronze != null)
            {
                this.m_bronze.SetActive(false);
            }

            if (this.m_blue != null)
            {
                this.m_blue.SetActive(false);
            }
        }

        /// <summary>
        /// Receives the entry's data, which is null for the invite slot.
        /// </summary>
        public delegate void LeaderboardEntryClickedHandler(LeaderboardData senderData);
    }
}
