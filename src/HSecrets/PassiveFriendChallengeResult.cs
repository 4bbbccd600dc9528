/*
 * Supplies the share content for a finished friend challenge. SetupShareInformation has to be
 * called before GetShareText. Without it the friend profile is null and GetShareText returns null,
 * so SimpleSharePostToSocial abandons the post. The text is built from the friend's name and the
 * localised challenge location. A fixed screenshot id is used, and no image URL or image bytes are
 * supplied.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Common;
using Belviro.Social.Data;

namespace HSecrets
{
	public class PassiveFriendChallengeResult : ISimpleSharePostToSocial
	{
		private bool m_challengeWasWon;
		private int m_playerScore;
		private int m_friendScore;
		private int m_uniqueChallengeId;
		private UserProfile m_playerProfile;
		private UserProfile m_friendProfile;
		private string m_locationName;
		private bool m_wasChallengedByFriend;

		public PassiveFriendChallengeResult(bool wasChallengedByFriend)
		{
			m_wasChallengedByFriend = wasChallengedByFriend;
		}
		
		public string ImageUrl
		{
			get { return null; }
		}

		public SharingContext SharingContext
		{
			get { return SharingContext.PassiveFriendChallengeResult; }
		}

		public bool ShouldAttachScreenShot
		{
			get { return true; }
		}

		public string ScreenshotUniqueIdentifier
		{
			get { return "PassiveFriendChallengeResult"; }
		}

		public string LoginContext
		{
			get { return "PassiveFriendChallengeResult"; }
		}

		public byte[] ImageData
		{
			get { return null; }
		}

		/// <summary>
		/// Stores every value as given, including a null profile. The location name is kept as a
		/// localisation key and resolved only when the share text is built.
		/// </summary>
		public void SetupShareInformation(bool challengeWasWon, int playerScore, int friendScore, int uniqueChallengeId, UserProfile player, UserProfile friend, string locationName)
		{
			m_challengeWasWon = challengeWasWon;
			m_playerScore = playerScore;
			m_friendScore = friendScore;
			m_uniqueChallengeId = uniqueChallengeId;
			m_playerProfile = player;
			m_friendProfile = friend;
			m_locationName = locationName;
		}

		public string GetShareText(SocialProviderType providerType)
		{
			string textId = null;
			switch (providerType)
			{
				case SocialProviderType.Facebook:
				{
					textId = "Facebook_FriendChallenge_Body";
					break;
				}
				case SocialProviderType.GooglePlay:
				{
					textId = "Google_FriendChallenge_Body";
					break;
				}
				case SocialProviderType.Twitter:
				{
					textId = "Twitter_FriendChallenge_Body";
					break;
				}
			}
			if (string.IsNullOrEmpty(textId))
			{
				return null;
			}
			// The text needs the friend's name. Before setup, or with a null friend, this returns
			// null, and the share button press is ignored.
			if (this.m_friendProfile == null)
			{
				return null;
			}

			LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
			string locationName = localisation.GetText(this.m_locationName);
			// The friend's name is the first format argument and the localised location is the
			// second. For Twitter, for example, both fill "Twitter_FriendChallenge_Body".
			string result = localisation.GetFormattedText(textId, this.m_friendProfile.Name, locationName);
			return result;
		}
	}
}
