/*
 * Builds and reveals a leaderboard of friend entries for one location. CreateLeaderBoard destroys
 * earlier rows, then creates one row per leaderboard record, keyed by user Guid. It pads the list
 * with invite rows up to a slot count set by the login state. Reveal then enables the panel and
 * plays each row's reveal in name order. The location, telemetry id and close callback saved by
 * CreateLeaderBoard are reused later by the connect and invite popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belviro;
using Belviro.Core;
using Belviro.Social;
using Belviro.Social.Data;
using UnityEngine;

namespace HSecrets
{
    public class LeaderboardScreen : SocialMediatorBase
    {
        /// <summary>
        /// Run after the connect popup, and only when the player then ends up logged into a social
        /// network.
        /// </summary>
        public delegate void LeaderboardCloseHandler();
        /// <summary>
        /// Set by CreateLeaderBoard and cleared after the first connect-popup result, so it fires
        /// at most once per build.
        /// </summary>
        private LeaderboardCloseHandler m_closeCallback = null;
        private string m_currentLocationName;

        /// <summary>
        /// Blocks a second invite popup until SocialHelperInviteFriendsCallback resets it.
        /// </summary>
        private bool m_inviteFriendsClicked = false;
        //Leaderboard
        [SerializeField] GameObject m_leaderboard_ROOT;
        [SerializeField] UIGrid m_leaderboardGrid;
        [SerializeField] UIPanel m_leaderboardPanel;

        [SerializeField] GameObject m_notLoggedInConnect;
        [SerializeField] GameObject m_findMoreFriendsConnect;

        [SerializeField] GameObject m_leaderboardEntryPrefab;
        /// <summary>
        /// Maps a user Guid to its row object. Invite rows get fresh Guids so they never collide
        /// with real users.
        /// </summary>
        private Dictionary<System.Guid, GameObject> m_leaderboardObjects = new Dictionary<System.Guid, GameObject>( new GuidEqualityComparer());

        string m_hosTelemetryTrackerId = string.Empty;

        /// <summary>
        /// The panel starts disabled and is only enabled by Reveal, so rows are not drawn before
        /// their reveal.
        /// </summary>
        protected override void Awake()
        {
            if (m_leaderboardPanel != null)
            {
                m_leaderboardPanel.enabled = false;
            }
            base.Awake();
        }

        /// <summary>
        /// Runs the close callback only if a login succeeded. The callback is dropped either way,
        /// so a failed connect needs a rebuild before a later success can fire it.
        /// </summary>
        public void SocialHelperCallback(bool result)
        {
            if (m_closeCallback != null)
            {
                if (SocialHelper.IsLoggedIntoASocialNetwork())
                {
                    m_closeCallback();
                }

                m_closeCallback = null;
            }
        }

        /// <summary>
        /// Connect button pressed - connect to social networks and update screen if logged in
        /// </summary>
        public void SocialConnectButtonPressed()
        {
            SocialHelper.ShowSocialConnectionPopup(m_currentLocationName, m_hosTelemetryTrackerId, SocialHelperCallback);
        }

        public void SocialHelperInviteFriendsCallback(bool result)
        {
            m_inviteFriendsClicked = false;
        }

        /// <summary>
        /// Only rows without data, the invite rows, open the invite popup; clicks on real player
        /// rows do nothing here.
        /// </summary>
        public void OnLeaderboardEntryClicked(LeaderboardData data)
        {
            if (data != null)
            {
                return;
            }
            // Prevents stacked invite popups while one is already open.
            if (m_inviteFriendsClicked)
            {
                Logging.Log("LeaderboardScreen: OnLeaderboardEntryClicked: m_inviteFriendsClicked = true");
                return;
            }
            m_inviteFriendsClicked = true;

            SocialHelper.ShowSocialInviteFriendsPopup(m_currentLocationName, m_hosTelemetryTrackerId, SocialHelperInviteFriendsCallback);
        }

        /// <summary>
        /// Convenience overload that asks SocialManager for the location's records and uses an
        /// empty telemetry id.
        /// </summary>
        protected void CreateLeaderBoard(string locationName, LeaderboardCloseHandler closeCallback)
        {
            List<LeaderboardData> leaderboard = SingletonManager.Get<SocialManager>().CreateLeaderboardFor(locationName);
            CreateLeaderBoard(locationName, string.Empty, leaderboard, closeCallback);
        }

        /// <summary>
        /// Order matters: slot count and connect prompts are chosen first, old rows are destroyed,
        /// real rows are built, then invite rows fill the remaining slots. Any exception during the
        /// build is logged and leaves the screen as far as it got.
        /// </summary>
        protected void CreateLeaderBoard(string locationName, string hosTelemetryTrackerId, List<LeaderboardData> leaderboard, LeaderboardCloseHandler closeCallback)
        {
            try
            {
                // Target row count. Not logged in gives 1. Logged into some but not all networks
                // with fewer than 3 records gives 3. Otherwise 5.
                int numEntriesToCreate = 5;
                // For the FB tutorial
                if (!SocialHelper.IsLoggedIntoASocialNetwork())
                {
                    m_notLoggedInConnect.SetActive(true);
                    m_findMoreFriendsConnect.SetActive(false);
                    numEntriesToCreate = 1;
                }
                else
                {
                    if (!SocialHelper.IsLoggedIntoAllSocialNetworks() && leaderboard.Count < 3)
                    {
                        m_notLoggedInConnect.SetActive(false);
                        m_findMoreFriendsConnect.SetActive(true);
                        numEntriesToCreate = 3;
                    }
                    else
                    {
                        m_notLoggedInConnect.SetActive(false);
                        m_findMoreFriendsConnect.SetActive(false);
                        numEntriesToCreate = 5;
                    }
                }

                m_currentLocationName = locationName;
                m_hosTelemetryTrackerId = hosTelemetryTrackerId;
                m_closeCallback = closeCallback;
                
                //Clear existing
                foreach (GameObject g in m_leaderboardObjects.Values)
                {
                    // Profile pictures are reset before each row is destroyed.
                    LeaderBoardEntry entry = g.GetComponent<LeaderBoardEntry>();
                    if (entry != null)
                    {
                        entry.ClearProfilePic();
                    }
                    DestroyObject(g);
                }
                // Emptied so the lookups below always create new rows rather than reusing
                // destroyed ones.
                m_leaderboardObjects.Clear();
                
                foreach (LeaderboardData data in leaderboard)
                {
                    LeaderBoardEntry entry = GetOrCreateLeaderboardEntryFor(data);
                    // A repeated user Guid in the data returns the row already created for it, so
                    // that row keeps its first record.
                    if (entry != null && !entry.IsInitialised)
                    {
                        entry.Initialise(data, OnLeaderboardEntryClicked);
                    }
                }
                
                // E.g. a target of 5 with 2 records adds 3 invite rows, named by positions 3, 4
                // and 5. A leaderboard already at or above the target adds none and is not
                // trimmed.
                int inviteSlotsToAdd = numEntriesToCreate - leaderboard.Count;
                int numCreated = leaderboard.Count;
                if (inviteSlotsToAdd > 0)
                {
                    while (inviteSlotsToAdd > 0)
                    {
                        // Each invite row gets a new Guid, so it is always a fresh row that is
                        // then initialised with null data.
                        LeaderBoardEntry entry = GetOrCreateLeaderboardEntryFor(System.Guid.NewGuid(), numCreated + 1);
                        if (entry != null && !entry.IsInitialised)
                        {
                            entry.Initialise(null, OnLeaderboardEntryClicked);
                        }
                        
                        numCreated++;
                        inviteSlotsToAdd--;
                    }
                }

                if (m_leaderboardGrid != null)
                {
                    // Asks the grid to lay out the new rows again.
                    m_leaderboardGrid.repositionNow = true;
                }
            }
            catch (Exception e)
            {
                Logging.LogError("LeaderboardScreen: Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Collects the root's children and orders them by object name. The zero-padded names make
        /// this follow leaderboard position.
        /// </summary>
        private List<Transform> GetSortedList()
        {
            List<Transform> list = new List<Transform>();
            for (int i = 0; i < m_leaderboard_ROOT.transform.childCount; ++i)
            {
                Transform t = m_leaderboard_ROOT.transform.GetChild(i);
                if (t)
                {
                    list.Add(t);
                }
            }
            list.Sort(new System.Comparison<Transform>(UIGrid.SortByName));
            return list;
        }

        public void Reveal()
        {
            StartCoroutine(RevealLeaderboardCoroutine());
        }

        /// <summary>
        /// The short wait lets the newly enabled panel lay out before reveals start. A frame is
        /// yielded after each row whose PlayReveal returns true, which staggers the animations.
        /// </summary>
        private IEnumerator RevealLeaderboardCoroutine()
        {
            if (m_leaderboardPanel != null)
            {
                m_leaderboardPanel.enabled = true;
            }

            // wait a little so the panel is layed out
            yield return new WaitForSeconds(0.2f);
            List<Transform> sortedGridItems = GetSortedList();
            foreach (Transform childTransform in sortedGridItems)
            {
                LeaderBoardEntry entry = childTransform.gameObject.GetComponent<LeaderBoardEntry>();
                if (entry.PlayReveal())
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Changes the active state only when it differs from the requested one; a null object is
        /// ignored.
        /// </summary>
        protected void EnableObject(bool enabled, GameObject objectInHierarchy)
        {
            if (enabled)
            {
                if (objectInHierarchy != null && objectInHierarchy.activeInHierarchy == false)
                {
                    objectInHierarchy.SetActive(true);
                }
            }
            else
            {
                if (objectInHierarchy != null && objectInHierarchy.activeInHierarchy)
                {
                    objectInHierarchy.SetActive(false);
                }
            }
        }

        private LeaderBoardEntry GetOrCreateLeaderboardEntryFor(LeaderboardData data)
        {
            // Negative positions are clamped to 0 before being used in the row name.
            return GetOrCreateLeaderboardEntryFor(data.UserProfile.UserId, data.Position >= 0 ? data.Position : 0);
        }

        /// <summary>
        /// Returns the existing row for a user or creates one. It returns null, with a log, if the
        /// root or prefab is unassigned.
        /// </summary>
        private LeaderBoardEntry GetOrCreateLeaderboardEntryFor(System.Guid userId, int position)
        {
            if (m_leaderboard_ROOT == null)
            {
                Logging.LogError("LeaderboardScreen: No leaderboard ROOT");
                return null;
            }

            if (m_leaderboardEntryPrefab == null)
            {
                Logging.LogError("LeaderboardScreen: No leaderboardEntry Prefab");
                return null;
            }            

            if (m_leaderboardObjects.ContainsKey(userId))
            {
                GameObject go = m_leaderboardObjects[userId];
                LeaderBoardEntry entry = go.GetComponent<LeaderBoardEntry>();
                return entry;
            }
            else
            {
                GameObject go = Instantiate(m_leaderboardEntryPrefab) as GameObject;
                go.SetParentTransformIdentityLocalTransforms(m_leaderboard_ROOT);
                // Two-digit padding, e.g. position 3 gives "LeaderboardEntry_03", so name sorting
                // matches position up to 99.
                go.name = string.Format("LeaderboardEntry_{0:00}", position);
                go.layer = m_leaderboard_ROOT.layer;
                // The root's layer is copied to the row and all its children so the row renders
                // with the rest of the leaderboard.
                go.SetLayerInChildren(m_leaderboard_ROOT.layer);
                go.SetActive(true);
                
                m_leaderboardObjects.Add(userId, go);
                LeaderBoardEntry entry = go.GetComponent<LeaderBoardEntry>();
                return entry;
            }
        }

        /// <summary>
        /// Profile updates for users without a row on this board are ignored; otherwise only the
        /// row's picture is refreshed.
        /// </summary>
        protected override void SocialManager_OnUserProfileUpdated(UserProfile userProfile)
        {
            if (!m_leaderboardObjects.ContainsKey(userProfile.UserId))
            {
                return;
            }

            GameObject go = m_leaderboardObjects[userProfile.UserId];
            LeaderBoardEntry entry = go.GetComponent<LeaderBoardEntry>();
            if (entry != null)
            {
                entry.UpdateProfilePic();
            }
        }
    }
}
