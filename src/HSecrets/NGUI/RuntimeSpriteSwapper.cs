/*
 * On start, renames this object's UISprite by platform: Kindle or other Android names on Android,
 * the iOS name on iPhone; every other platform keeps the sprite unchanged.
 */
using UnityEngine;
using Belviro;

namespace HSecrets.NGUI
{
	public class RuntimeSpriteSwapper : MonoBehaviour
	{
		[ SerializeField ]
		private string m_iOsSpriteName;

		[ SerializeField ]
		private string m_androidSpriteName;

		[ SerializeField ]
		private string m_kindleSpriteName;

		private void Start ()
		{
			// find components
			UISprite sprite = gameObject.GetComponent< UISprite >();

			// fix up
			if ( sprite != null )
			{
				// need the device type for Android
				ProviderDevices device = ProviderDevicesHelper.GetDevice();

				// update based on platform
				switch ( Application.platform )
				{
				case RuntimePlatform.Android:
					// A Kindle device only takes the Kindle name and never falls back to the
					// Android name when that is empty.
					switch ( device )
					{
					case ProviderDevices.Kindle:
						// A null or empty name keeps the sprite set in the editor.
						if ( !string.IsNullOrEmpty( m_kindleSpriteName ) )
						{
							sprite.spriteName = m_kindleSpriteName;
						}
						break;

					default:
						if ( !string.IsNullOrEmpty( m_androidSpriteName ) )
						{
							sprite.spriteName = m_androidSpriteName;
						}
						break;
					}
					break;

				case RuntimePlatform.IPhonePlayer:
					if ( !string.IsNullOrEmpty( m_iOsSpriteName ) )
					{
						sprite.spriteName = m_iOsSpriteName;
					}
					break;
				}
			}
		}
	}
}
