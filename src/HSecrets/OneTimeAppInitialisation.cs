/*
 * Sets a 60 fps frame-rate target and keeps the screen awake.
 */
using UnityEngine;


namespace HSecrets
{
	public class OneTimeAppInitialisation : MonoBehaviour
	{
		public OneTimeAppInitialisation ()
		{
		}
		
		private void Awake ()
		{
			Application.targetFrameRate = 60;
			Screen.sleepTimeout = -1;
		}
	}
}
