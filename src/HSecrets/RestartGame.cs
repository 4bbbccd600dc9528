using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Belviro;
using Belviro.Core;

namespace HSecrets
{
	/// <summary>
	/// Restart helper living on its own temporary object, so it survives the destruction of the
	/// System object it tears down.
	/// </summary>
	public class RestartGame : MonoBehaviour
	{
		// awake starts the main restart coroutine
		private void Awake()
		{
			StartCoroutine( RestartCoroutine() );
		}

		// the restart coroutine fades everything, deinits and reloads the correct splash scene
		private IEnumerator RestartCoroutine()
		{
			// yield 1 frame to wait for ::Awake calls to finish
			yield return null;

			// wait for scene switching to be finished
			while ( SingletonManager.Get< SceneManager >().IsSwitching() )
			{
				// wait for next frame
				yield return null;
			}

			// load the deliberately empty scene
			Application.LoadLevel( "DeliberatelyEmptyScene" );

			// Read before the System object is destroyed and the singletons cleared, since the
			// AtlasManager is unreachable afterwards.
			bool isUsingHDTextures = SingletonManager.Get< AtlasManager >().IsUsingHDTextures;

			// find the system and destroy it to prevent the singletons from resurrection over a new level
			Logging.Log( "RestartGame: About to find System" );
			GameObject systemGameObject = GameObject.Find( "System" );
			if ( systemGameObject != null )
			{
				// Clearing the singleton registry first keeps lookups from returning components
				// about to be destroyed with System.
				SingletonManager.Clear();
				Object.Destroy( systemGameObject );
			}
			else
			{
				Logging.LogError( "RestartGame: Failed to find System" );
			}

			// find the fabric hierarchy and destroy it
			GameObject fabricHierarchyGameObject = GameObject.Find( "AudioFabricHierachyDOM" );
			if ( fabricHierarchyGameObject != null )
			{
				Object.Destroy( fabricHierarchyGameObject );
			}
			else
			{
				Logging.LogError( "RestartGame: Failed to find AudioFabricHierachyDOM" );
			}

			// decide which splash scene to use
			if ( isUsingHDTextures )
			{
				// The splash scene must match the texture quality chosen before the restart,
				// otherwise HD and SD assets would mix.
				Application.LoadLevel( "SplashHD" );
			}
			else
			{
				Application.LoadLevel( "SplashSD" );
			}
		}

		// main entrypoint to restarts the game
		static public void Restart()
		{
			// create a holder for the temporary restart script
			GameObject restartGameObject = new GameObject( "TMP_RESTART" );

			// we need something to startup the coroutine, hook into a new gameobject
			restartGameObject.AddComponent< HSecrets.RestartGame >();
		}
	}
}
