/*
 * Shows a grid of friend entries built from a list of leaderboard rows and reports which friend
 * the player picked. Initialise destroys any entries from an earlier opening, then creates one
 * prefab instance per user id under the grid and wires each entry's click to OnEntryClicked.
 * Picking an entry or pressing close invokes the close callback once, with the chosen profile or
 * with null, and then drops it. Profile-updated notifications refresh the picture of the matching
 * entry. The invite button opens a social invite popup and stays blocked until that popup's
 * callback clears the flag.
 */
using System;
using System.Collections.Generic;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Social;
using Belviro.Social.Data;
using UnityEngine;

namespace HSecrets
{
    public class FriendChallengeChoosePopup : SocialMediatorBase
    {
        public delegate void FriendChallengeChoosePopupCloseHandler(UserProfile selectedFriendUserProfile);

        /// <summary>
        /// One entry object per user id, so each user appears at most once in the grid however many
        /// rows carry that id.
        /// </summary>
        private readonly Dictionary<Guid, GameObject> m_friendObjects = new Dictionary<Guid, GameObject>(new GuidEqualityComparer());
        /// <summary>
        /// Set when the invite popup is requested and cleared only by
        /// SocialHelperInviteFriendsCallback; while it is true, further button presses are ignored.
        /// </summary>
        private bool m_inviteFriendsClicked;
        private string m_currentLocationName;
        [SerializeField]
        protected GameObject m_entryPrefab;
        [SerializeField]
        protected UIGrid m_itemGrid;

        /// <summary>
        /// Set by Initialise and nulled after its first call, so a selection or close reports at
        /// most once per Initialise.
        /// </summary>
        private FriendChallengeChoosePopupCloseHandler m_closeCallback;

        protected override void OnDestroy()
        {
            // Dropping the callback means a click arriving during teardown cannot report a
            // selection.
            m_closeCallback = null;
            m_friendObjects.Clear();

            base.OnDestroy();
        }

        public void Initialise(string locationName, FriendChallengeChoosePopupCloseHandler closeCallback, List<LeaderboardData> availableFriendsList)
        {
            try
            {
                m_currentLocationName = locationName;
                m_closeCallback = closeCallback;

                //remove any out-of-date entries, e.g. from re-opening the popup
                //because AddFriend may change state after the popup was first opened, we need to always reset this
                foreach (GameObject obj in m_friendObjects.Values)
                {
                    // Resets the entry's panel to the invalid profile texture before its object is
                    // destroyed.
                    LeaderBoardEntry entry = obj.GetComponent<LeaderBoardEntry>();
                    if (entry != null)
                    {
                        entry.ClearProfilePic();
                    }
                    DestroyObject(obj);
                }
                // Clearing happens after the loop because changing a Dictionary while enumerating
                // its Values throws.
                m_friendObjects.Clear();

                foreach (LeaderboardData data in availableFriendsList)
                {
                    // If the list holds the same user twice, the second lookup returns the entry
                    // made for the first row, which is already initialised, so the first row's
                    // data is kept.
                    LeaderBoardEntry entry = GetOrCreateLeaderboardEntryFor(data);
                    // The entry is null when the grid or prefab is missing, or when the prefab has
                    // no LeaderBoardEntry component.
                    if (entry != null && !entry.IsInitialised)
                    {
                        entry.Initialise(data, OnEntryClicked);
                    }
                }

                if (m_itemGrid != null)
                {
                    // Asks the grid to lay out its children again now that entries were added or
                    // removed.
                    m_itemGrid.repositionNow = true;
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, so the popup may be left with only the
                // entries created before the failure.
                Logging.LogError("FriendChallengeChoosePopup: Exception: " + e.ToString());
            }
        }

        public void SocialHelperInviteFriendsCallback(bool result)
        {
            // The result is not looked at; closing the invite popup in any way re-enables the
            // button.
            m_inviteFriendsClicked = false;
        }

        //this is the "Invite friends!" button
        public void InviteFriendsButtonPressed()
        {
            // The button event is sent even when the press is then ignored.
            SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

            if (m_inviteFriendsClicked)
            {
                // Found multiple trigger events, so this check is applied. Original prob unknown
                Logging.Log("FriendChallengeChoosePopup: InviteFriendsButtonPressed: m_inviteFriendsClicked = true");
                return;
            }

            m_inviteFriendsClicked = true;

            SocialHelper.ShowSocialInviteFriendsPopup(m_currentLocationName, string.Empty, SocialHelperInviteFriendsCallback);
        }

        public void OnCloseButtonClicked()
        {
            SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

            if (m_closeCallback != null)
            {
                // A null profile tells the caller the popup closed without a selection.
                m_closeCallback(null);
                m_closeCallback = null;
            }
        }

        private void OnEntryClicked(LeaderboardData data)
        {
            SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

            UserProfile selectedProfile = null;
            // Data is null for an entry with no row, which reports the same null profile as
            // closing.
            if (data != null)
            {
                selectedProfile = data.UserProfile;
            }

            if (m_closeCallback != null)
            {
                m_closeCallback(selectedProfile);
                m_closeCallback = null;
            }
        }

        /// <summary>
        /// Changes an object's state only when it differs from the requested one. The check uses
        /// activeInHierarchy, so an object hidden only by an inactive parent still gets
        /// SetActive(true) but stays hidden until the parent is active.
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
            // A negative position is clamped to 0 only for naming the new object, so Position -1
            // gives "FriendEntryObject_00". A row with a null UserProfile throws here, which
            // Initialise's catch logs.
            return GetOrCreateLeaderboardEntryFor(data.UserProfile.UserId, ((data.Position >= 0) ? data.Position : 0));
        }

        private LeaderBoardEntry GetOrCreateLeaderboardEntryFor(Guid userId, int position)
        {
            if (m_itemGrid == null)
            {
                Logging.LogError("FriendChallengeChoosePopup: m_itemGrid == null");
                return null;
            }

            if (m_entryPrefab == null)
            {
                Logging.LogError("FriendChallengeChoosePopup: m_entryPrefab == null");
                return null;
            }

            // An existing object is returned as is, without renaming it or changing its layer.
            if (m_friendObjects.ContainsKey(userId))
            {
                GameObject obj = m_friendObjects[userId];
                LeaderBoardEntry entry = obj.GetComponent<LeaderBoardEntry>();
                return entry;
            }
            else
            {
                GameObject obj = Instantiate(m_entryPrefab) as GameObject;
                obj.SetParentTransformIdentityLocalTransforms(m_itemGrid.gameObject);
                // "{0:00}" pads to at least two digits: position 7 gives "FriendEntryObject_07"
                // and 123 gives "FriendEntryObject_123".
                obj.name = string.Format("FriendEntryObject_{0:00}", position);
                obj.layer = m_itemGrid.gameObject.layer;
                // The instance and all its children take the grid's layer, so they share the
                // grid's layer rather than the prefab's.
                obj.SetLayerInChildren(m_itemGrid.gameObject.layer);
                obj.SetActive(true);
                m_friendObjects.Add(userId, obj);

                LeaderBoardEntry entry = obj.GetComponent<LeaderBoardEntry>();
                return entry;
            }
        }

        /// <summary>
        /// Only users with an entry in this popup are handled; all other profile updates are
        /// ignored.
        /// </summary>
        protected override void SocialManager_OnUserProfileUpdated(UserProfile userProfile)
        {
            if (userProfile == null)
            {
                return;
            }

            if (!m_friendObjects.ContainsKey(userProfile.UserId))
            {
                return;
            }

            GameObject obj = m_friendObjects[userProfile.UserId];
            // Unity's overloaded equality reports a destroyed object as null, so an entry
            // destroyed but still in the map is skipped.
            if (obj == null)
            {
                return;
            }

            LeaderBoardEntry entry = obj.GetComponent<LeaderBoardEntry>();

            if (entry != null)
            {
                entry.UpdateProfilePic();
            }
        }

        /// <summary>
        /// Events are sent only once the GameEventRouter singleton is ready; before that the call
        /// asserts and nothing is sent.
        /// </summary>
        public void SendGameEvent(Enum eventType)
        {
            if (SingletonManager.IsReady<GameEventRouter>())
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
            }
            else
            {
                DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
            }
        }
    }
}
