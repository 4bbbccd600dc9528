/*
 * Writes the volume settings to the save game only when a press on this object is released, not on
 * each change while it is held.
 */
using UnityEngine;

using Belviro.Core;

using Belviro;

namespace HSecrets
{
	public class VolumeMeter : MonoBehaviour
	{
		private void OnPress(bool pressed)
		{
			if (!pressed)
			{
				// Stopped changing volume
				
				SingletonManager.Get<SaveGameBehaviour>().Data.SaveVolumeSettings();
			}
		}
	}
}
