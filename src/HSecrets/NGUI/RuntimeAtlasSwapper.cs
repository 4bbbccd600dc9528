/*
 * On start, passes this object's UISprite, if it has one, to the AtlasManager singleton's
 * UpdateSprite; objects without a UISprite are left untouched.
 */
using UnityEngine;
using Belviro;
using Belviro.Core;

namespace HSecrets.NGUI
{
	public class RuntimeAtlasSwapper : MonoBehaviour
	{
		private void Start ()
		{
			AtlasManager atlasManager = SingletonManager.Get< AtlasManager >();

			// find components
			UISprite sprite = gameObject.GetComponent< UISprite >();

			// fix up
			if ( sprite != null )
			{
				atlasManager.UpdateSprite( sprite );
			}
		}
	}
}
