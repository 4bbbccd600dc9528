/*
 * Fills a fixed row of profile slots with the friends helping at the current border point. Friends
 * go into slots in list order. Friends beyond the number of slots are dropped, and slots left over
 * after the friends run out get a null profile. A profile update refreshes every slot's picture.
 */
using Belviro;
using Belviro.Social;
using Belviro.Social.Data;
using System.Collections.Generic;
using UnityEngine;

namespace HSecrets
{
	public class MapBorderPointProfileEntryVariant : MonoBehaviour
	{
		#region Serialized Data

		[SerializeField]
		private MapBorderPointProfileEntry[] m_profiles;

		[SerializeField]
		int m_nguiDepthForProfiles = 10;

		#endregion // Serialized Data

		#region Public Methods

		public void Initialise(MapMediator mediator)
		{
			List<UserProfile> friendsHelping = BorderPointHelper.GetBorderPointFriends();
			Logging.Log("MapBorderPointProfileEntryVariant: friendsHelping.Count = " + friendsHelping.Count);

			int i = 0;

			// Slots that are null still use up a friend, because i advances whether or not the
			// slot exists.
			foreach (UserProfile friend in friendsHelping)
			{
				if (i >= m_profiles.Length)
				{
					break;
				}

				MapBorderPointProfileEntry profile = m_profiles[i];

				if (profile != null)
				{
					profile.UpdateProfilePic(friend, 0, m_nguiDepthForProfiles);
				}
				++i;
			}

			// Continues from where the friend loop stopped. With 5 slots and 2 friends, slots 2 to
			// 4 receive null.
			for (; i < m_profiles.Length; ++i)
			{
				MapBorderPointProfileEntry profile = m_profiles[i];
				if (profile != null)
				{
					profile.UpdateProfilePic(null, 0, m_nguiDepthForProfiles);
				}
			}
		}

		/// <summary>
		/// The updated profile is not checked. Every non-null slot is asked to refresh its picture.
		/// </summary>
		public void SocialManager_OnUserProfileUpdated(UserProfile userProfile)
		{
			// The friend might need a picture refresh
			foreach (MapBorderPointProfileEntry profile in m_profiles)
			{
				if (profile != null)
				{
					profile.UpdateProfilePic();
				}
			}
		}

		#endregion // Public Methods
	}
}
