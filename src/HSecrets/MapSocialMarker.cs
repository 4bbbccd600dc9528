using System;
using System.Collections.Generic;
using Belviro;
using Belviro.Social.Data;
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Shows, at one map location, the profile pictures of the player and the friends whose
    /// progress puts them there. Pictures are made through the factory the social mediator passes
    /// in, once for each user, and kept while that user stays at the location.
    /// </summary>
    public class MapSocialMarker : MonoBehaviour
    {
        public delegate GameObject CreateProfileObjectHandler(UserProfile userProfile);

        #region Editor Variables

        [SerializeField]
        private GameObject m_profilesROOT;

        /// <summary>
        /// Offset from one picture to the next, so pictures at the same location fan out.
        /// </summary>
        [SerializeField]
        private Vector3 m_profileSpacing = new Vector3(0.0f, 0.1f, 0.0f);

        #endregion Editor Variables

        private MapMediator m_mapMediator;

        private Dictionary<Guid, MapProfileEntry> m_profileEntries = new Dictionary<Guid, MapProfileEntry>();

        public void SetMapMediator(MapMediator mapMediator)
        {
            m_mapMediator = mapMediator;
        }

        /// <summary>
        /// Pictures of users no longer in the list are removed; the rest are placed in list order.
        /// </summary>
        public void UpdateVisualState(List<LeaderboardData> leaderboard, int nguiDepthForProfiles, CreateProfileObjectHandler createProfileObject, int distanceFromPlayer)
        {
            Dictionary<Guid, MapProfileEntry> profileEntries = new Dictionary<Guid, MapProfileEntry>();

            int indexInList = 0;
            foreach (LeaderboardData data in leaderboard)
            {
                UserProfile userProfile = data.UserProfile;
                if (userProfile == null || profileEntries.ContainsKey(userProfile.UserId))
                {
                    continue;
                }

                MapProfileEntry profileEntry;
                if (!m_profileEntries.TryGetValue(userProfile.UserId, out profileEntry))
                {
                    profileEntry = CreateProfileEntry(userProfile, createProfileObject);
                    if (profileEntry == null)
                    {
                        continue;
                    }
                }
                m_profileEntries.Remove(userProfile.UserId);

                profileEntry.transform.localPosition = m_profileSpacing * indexInList;
                profileEntry.UpdateProfilePic(null, userProfile, indexInList, nguiDepthForProfiles, distanceFromPlayer);

                profileEntries.Add(userProfile.UserId, profileEntry);
                indexInList++;
            }

            foreach (MapProfileEntry oldProfileEntry in m_profileEntries.Values)
            {
                Destroy(oldProfileEntry.gameObject);
            }

            m_profileEntries = profileEntries;
        }

        public void OnUserProfileUpdated(UserProfile userProfile)
        {
            MapProfileEntry profileEntry;
            if (m_profileEntries.TryGetValue(userProfile.UserId, out profileEntry))
            {
                profileEntry.UpdateProfilePic();
            }
        }

        private MapProfileEntry CreateProfileEntry(UserProfile userProfile, CreateProfileObjectHandler createProfileObject)
        {
            GameObject profileObject = createProfileObject(userProfile);
            if (profileObject == null)
            {
                return null;
            }

            GameObject root = (m_profilesROOT != null) ? m_profilesROOT : gameObject;
            profileObject.SetParentTransformIdentityLocalTransforms(root.transform);
            profileObject.SetLayerInChildren(root.layer);

            MapProfileEntry profileEntry = profileObject.GetComponent<MapProfileEntry>();
            if (profileEntry == null)
            {
                Logging.LogError("MapSocialMarker: profile object has no MapProfileEntry", this);
                Destroy(profileObject);
            }
            return profileEntry;
        }
    }
}
