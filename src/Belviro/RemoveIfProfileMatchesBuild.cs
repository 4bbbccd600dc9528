/*
 * Destroys its GameObject once application settings are ready if the current profile appears in
 * the serialized list; with an empty list the object is always kept.
 */
using Belviro.Core;
using System.Collections;
using UnityEngine;

namespace Belviro
{
	/// <summary>
	/// Delete the object if the profile matches.
	/// </summary>
	public class RemoveIfProfileMatchesBuild : MonoBehaviour
	{
		[SerializeField]
		private ProfileFriendlyName[] m_deleteProfileMatches;

		private IEnumerator Start()
		{
			while (!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
			{
				yield return null;
			}

			if (!ShouldBeEnabled())
			{
				Destroy(gameObject);
			}
		}

		private bool ShouldBeEnabled()
		{
			ApplicationSettingsBehaviour applicationSettingsBehaviour = SingletonManager.Get<ApplicationSettingsBehaviour>();
			ProfileFriendlyName currentProfileName = applicationSettingsBehaviour.ApplicationSettings.friendlyProfileName;
			// Returns false at the first match, so repeated entries in the list make no
			// difference.
			foreach (ProfileFriendlyName profileName in m_deleteProfileMatches)
			{
				if (currentProfileName == profileName)
				{
					return false;
				}
			}
			return true;
		}
	}
}
