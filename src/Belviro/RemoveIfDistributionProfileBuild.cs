/*
 * Destroys its GameObject once application settings are ready if the build profile is
 * Distribution; any other profile keeps the object.
 */
using Belviro.Core;
using System.Collections;
using UnityEngine;


namespace Belviro
{
	/// <summary>
	/// Delete the object when Distribution Build Profile.
	/// </summary>
	public class RemoveIfDistributionProfileBuild : MonoBehaviour
	{

		// Use this for initialization
		private IEnumerator Start()
		{
			// Waits frame by frame, because ShouldBeEnabled reads the settings without a null
			// check.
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


			// An Invalid profile is logged as an error and the object is kept rather than removed.
			if (applicationSettingsBehaviour.ApplicationSettings.friendlyProfileName == ProfileFriendlyName.Invalid)
			{
				Logging.LogError("DisableIfDelivery: Invalid ApplicationSettings - No friendly name");
				return true;
			}


			if (applicationSettingsBehaviour.ApplicationSettings.friendlyProfileName != ProfileFriendlyName.Distribution)
			{
				return true;
			}

			return false;
		}
	}
}
