/*
 * Drives the results screen after a friend challenge, for either the hidden-object scene or the
 * map, depending on which Initialise overload runs. Initialisation decides whether the social
 * share widget appears. The widget is hidden for character challenges. Otherwise it gets a share
 * payload that later receives scores and profiles through SetupShareInformation and a screenshot
 * through StartTakeScreenshot. The other setters fill in profile pictures, names, result labels
 * and the win or lose banner, and each one skips references that were left unset.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Data;
using System.Collections;
using UnityEngine;

namespace HSecrets
{
	public class FriendChallengeResultsPopup : MonoBehaviour
	{
		#region Serialized Data

		[SerializeField]
		private UITexture m_userProfileTexture;

		[SerializeField]
		private UILabel m_userProfileNameLabel;

		[SerializeField]
		private UILabel m_userResultsLabel;

		[SerializeField]
		private UITexture m_friendProfileTexture;

		[SerializeField]
		private UILabel m_friendProfileNameLabel;

		[SerializeField]
		private UILabel m_friendResultsLabel;

		[SerializeField]
		private GameObject m_youWin;

		[SerializeField]
		private GameObject m_youLose;

		[SerializeField]
		private SimpleSharePostToSocial m_socialShare;

		#endregion // Serialized Data

		#region Fields

		/// <summary>
		/// Each Initialise call sets only one of these two mediators and leaves the other null.
		/// OnContinueButtonClicked calls whichever one is present.
		/// </summary>
		private HOSMediator m_hosMediator;
		private MapMediator m_mapMediator;
		/// <summary>
		/// Stays null for character challenges or when no share widget is assigned. In those cases
		/// SetupShareInformation and StartTakeScreenshot do nothing.
		/// </summary>
		private PassiveFriendChallengeResult m_share;

		#endregion // Fields

		#region Public Methods

		public void Initialise(HOSMediator mediator)
		{
			m_hosMediator = mediator;
			// The hidden-object path passes true as the challenged-by-friend flag for the share
			// payload, and the map path passes false.
			CommonInitialise(true);
		}

		public void Initialise(MapMediator mediator)
		{
			m_mapMediator = mediator;
			CommonInitialise(false);
		}

		private void CommonInitialise(bool wasChallengedByFriend)
		{
			bool isCharacterChallenge = ChallengeHelper.IsAttemptingCharacterChallenge();
			if (isCharacterChallenge)
			{
				//we don't want to show social function when challenging characters
				if (m_socialShare != null)
				{
					m_socialShare.gameObject.SetActive(false);
				}
			}
			else if (m_socialShare != null)
			{
				m_share = new PassiveFriendChallengeResult(wasChallengedByFriend);
				// The callback passed here hides the share widget when the share component invokes
				// it. It checks the reference again first, in case the widget has been destroyed.
				m_socialShare.Initialise(m_share, () =>
				{
					if (m_socialShare != null)
					{
						m_socialShare.gameObject.SetActive(false);
					}
				});
			}
		}

		/// <summary>
		/// Must be called after Initialise. If it is called earlier, m_share is still null and the
		/// information is dropped.
		/// </summary>
		public void SetupShareInformation(bool challengeWasWon, int playerScore, int friendScore, int uniqueChallengeId, UserProfile player, UserProfile friend, string locationName)
		{
			if (m_share != null)
			{
				m_share.SetupShareInformation(challengeWasWon, playerScore, friendScore, uniqueChallengeId, player, friend, locationName);
			}
		}

		public void StartTakeScreenshot()
		{
			if (m_share != null)
			{
				StartCoroutine(TakeScreenShotNowCoroutine());
			}
		}

		/// <summary>
		/// Both mediators are checked, so the button works whichever overload initialised the
		/// popup. If neither is set, the press does nothing.
		/// </summary>
		public void OnContinueButtonClicked()
		{
			if (m_mapMediator != null)
			{
				m_mapMediator.OnPopupMainButtonClicked();
			}

			if (m_hosMediator != null)
			{
				m_hosMediator.OnPopupMainButtonClicked();
			}
		}

		public void SetUserProfilePicture(UserProfile userProfile)
		{
			UserProfilePic userProfilePic = SingletonManager.Get<SocialManager>().GetProfilePicFor(userProfile);
			// The texture keeps its previous image if no picture or texture is available yet.
			if (userProfilePic != null && userProfilePic.ProfilePic != null && m_userProfileTexture != null)
			{
				m_userProfileTexture.mainTexture = userProfilePic.ProfilePic;
			}
		}

		public void SetFriendProfilePicture(UserProfile userProfile)
		{
			UserProfilePic userProfilePic = SingletonManager.Get<SocialManager>().GetProfilePicFor(userProfile);
			if (userProfilePic != null && userProfilePic.ProfilePic != null && m_friendProfileTexture != null)
			{
				m_friendProfileTexture.mainTexture = userProfilePic.ProfilePic;
			}
		}

		public void SetUserProfileNameLabelText(string text)
		{
			if (m_userProfileNameLabel != null)
			{
				m_userProfileNameLabel.text = text;
			}
		}

		public void SetFriendProfileNameLabelText(string text)
		{
			if (m_friendProfileNameLabel != null)
			{
				m_friendProfileNameLabel.text = text;
			}
		}

		private void SetLocalisedTextWithSubstitution(UILabel label, string textKey, params object[] substitution)
		{
			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			// Skips the update if either the localisation singleton or the label is missing.
			if (localisationBehaviour != null && label != null)
			{
				label.text = localisationBehaviour.GetFormattedText(textKey, substitution);
			}
		}

		public void SetUserResultsLabelTextLocalisedWithSubstitution(string textKey, string substitution)
		{
			SetLocalisedTextWithSubstitution(m_userResultsLabel, textKey, substitution);
		}

		public void SetFriendResultsLabelTextLocalisedWithSubstitution(string textKey, string substitution)
		{
			SetLocalisedTextWithSubstitution(m_friendResultsLabel, textKey, substitution);
		}

		/// <summary>
		/// Shows one of the two banners and hides the other. A banner that was not assigned is
		/// skipped.
		/// </summary>
		public void ShowYouWinOrLose(bool won)
		{
			if (won)
			{
				if (m_youWin != null)
				{
					m_youWin.SetActive(true);
				}
				if (m_youLose != null)
				{
					m_youLose.SetActive(false);
				}
			}
			else
			{
				if (m_youWin != null)
				{
					m_youWin.SetActive(false);
				}
				if (m_youLose != null)
				{
					m_youLose.SetActive(true);
				}
			}
		}

		#endregion // Public Methods

		#region Private Methods

		private IEnumerator TakeScreenShotNowCoroutine()
		{
			// The capture happens one second after StartTakeScreenshot. If the popup's object is
			// disabled or destroyed before then, Unity stops the coroutine and no screenshot is
			// taken.
			yield return new WaitForSeconds(1.0f);
			if (m_socialShare != null)
			{
				m_socialShare.TakeScreenShotNow();
			}
		}

		#endregion // Private Methods
	}
}
