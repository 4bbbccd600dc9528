/*
 * On start, passes this object's UILabel, if it has one, to the FontManager singleton's
 * UpdateFont; objects without a UILabel are left untouched.
 */
using UnityEngine;
using Belviro;
using Belviro.Core;

namespace HSecrets.NGUI
{
	public class RuntimeFontSwapper : MonoBehaviour
	{
		private void Start ()
		{
			FontManager fontManager = SingletonManager.Get< FontManager >();

			// find components
			UILabel label = gameObject.GetComponent< UILabel >();

			// fix up
			if ( label != null )
			{
				fontManager.UpdateFont( label );
			}
		}
	}
}
