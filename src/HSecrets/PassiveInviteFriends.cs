/*
 * Supplies the content for inviting friends. It sends no screenshot and uses a fixed image URL. It
 * offers PNG bytes of a texture loaded from Resources, and its share text is plain localised text
 * for each provider with no format arguments.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Common;
using UnityEngine;

namespace HSecrets
{
	public class PassiveInviteFriends : ISimpleSharePostToSocial
	{
		private const string InviteFriendsImagePath = "SOCIAL_Share_InviteFriends";
		
		public PassiveInviteFriends()
		{
		}
		
		public string ImageUrl
		{
			get { return "https://goo.gl/FbVGDP"; }
		}
		
		public SharingContext SharingContext
		{
			get { return SharingContext.PassiveInviteFriends; }
		}

		public bool ShouldAttachScreenShot
		{
			get { return false; }
		}

		public string ScreenshotUniqueIdentifier
		{
			get { return "PassiveInviteFriends"; }
		}

		public string LoginContext
		{
			get { return "PassiveInviteFriends"; }
		}

		public byte[] ImageData
		{
			get
			{ 
				// The texture is loaded and encoded again on every read of this property. A
				// missing resource gives null. EncodeToPNG needs the texture to be readable, or
				// Unity throws.
				Texture2D tex = (Texture2D)Resources.Load(InviteFriendsImagePath, typeof(Texture2D));
				if (tex == null)
				{
					return null;
				}
				byte[] imgEncode = tex.EncodeToPNG();
				return imgEncode;
			}
		}

		public string GetShareText(SocialProviderType providerType)
		{
			string textId = null;
			switch (providerType)
			{
				case SocialProviderType.Facebook: textId = "Facebook_ComeAndPlay_Body"; break;
				case SocialProviderType.GooglePlay: textId = "Google_ComeAndPlay_Body"; break;
				case SocialProviderType.Twitter: textId = "Twitter_ComeAndPlay_Body"; break;
			}
			// Providers outside the three cases get null, and no post is made.
			if (string.IsNullOrEmpty(textId))
			{
				return null;
			}

			LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
			// Unlike the other share sources, this text takes no arguments, so GetText is used in
			// place of GetFormattedText.
			string result = localisation.GetText(textId);
			return result;
		}
	}
}
