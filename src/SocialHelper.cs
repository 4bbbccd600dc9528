/*
 * Gives the game a static entry point to the social singletons, which are fetched through
 * SingletonManager.Get on every call rather than cached. Each network operation first checks that
 * the network's manager reports IsInitialised. If it does not, a login reports false to its
 * callback at once, while logout and invite calls do nothing. In the Unity editor, Google+
 * availability and the Google+ and Twitter login states come from the public DEBUG_ fields, so an
 * editor login or logout only flips those flags. The popup functions hand the context, tracker id
 * and callback to SocialManagementMediator, which owns the popups and decides when the callback
 * fires.
 */
using UnityEngine;
using Belviro;
using Belviro.Core;
using Belviro.Social;
using Belviro.Social.Data;
using Belviro.Social.Common;
using Belviro.Social.Facebook;
using Belviro.Social.Twitter;
using Belviro.Social.GooglePlay;
using HSecrets;

public static class SocialHelper
{
	#region Delegates

	// Called when login/logout completes
	public delegate void SocialHelperCallback(bool result);

	#endregion
	#region Helpers

	// Helpers for seeing which social networks we are connected to
	private static bool CanConnectToFacebook()
	{
		// A network counts as connectable once its manager reports IsInitialised. Every Facebook
		// login, logout and invite path checks this first.
		FacebookManager fbManager = SingletonManager.Get<FacebookManager>();
		return fbManager.IsInitialised;
	}

	public static bool CanConnectToGooglePlus()
	{
		// In the editor, setting DEBUG_canConnectToGooglePlus to false hides the Google+ buttons
		// in the connect popup and switches the invite popup to its non-Google+ layout.
		if (Application.isEditor)
		{
			return DEBUG_canConnectToGooglePlus;
		}
		GooglePlayManager gpManager = SingletonManager.Get<GooglePlayManager>();
		return gpManager.IsInitialised;
	}

	private static bool CanConnectToTwitter()
	{
		RSTwitterManager twManager = SingletonManager.Get<RSTwitterManager>();
		return twManager.IsInitialised;
	}

	public static bool IsLoggedIntoAllSocialNetworks()
	{
		// A network that cannot connect is skipped rather than failing the check. So this returns
		// true when no network is initialised, and also when Facebook is initialised and logged in
		// while Google+ and Twitter are not initialised.
		if(CanConnectToFacebook() && (IsLoggedIntoFacebook() == false))
		{
			return false;
		}
		if(CanConnectToGooglePlus() && (IsLoggedIntoGooglePlus() == false))
		{
			return false;
		}
		if(CanConnectToTwitter() && (IsLoggedIntoTwitter() == false))
		{
			return false;
		}
		return true;
	}

	public static bool IsLoggedIntoASocialNetwork()
	{
		// The Facebook check reads IsLoggedIn without first checking IsInitialised, while the
		// Google+ and Twitter checks return false when their network cannot connect.
		return IsLoggedIntoFacebook() || IsLoggedIntoTwitter() || IsLoggedIntoGooglePlus();
	}

	#endregion
	#region Facebook functions

	public static void LoginToFacebook(string context, string trackerId, OnSocialLoginHandler callback)
	{
		if (CanConnectToFacebook() == true)
		{
			SocialManager socialManager = SingletonManager.Get<SocialManager>();
			// The callback is passed straight to SocialManager, which decides when and with what
			// value it fires.
			socialManager.LoginWithFacebook(context, trackerId, callback);
		}
		else if (callback != null)
		{
			// This failure is reported synchronously, before LoginToFacebook returns.
			callback(false);
		}
	}

	public static void LogoutOfFacebook(string context)
	{
		if (CanConnectToFacebook() == true)
		{
			SocialManager socialManager = SingletonManager.Get<SocialManager>();
			socialManager.LogoutWithFacebook(context);
		}
	}

	public static bool IsLoggedIntoFacebook()
	{
		FacebookManager fbManager = SingletonManager.Get<FacebookManager>();
		return fbManager.IsLoggedIn;
	}

	#endregion
	#region GooglePlay functions

	public static void LoginToGooglePlus(string context, string trackerId, OnSocialLoginHandler callback)
	{
		if (CanConnectToGooglePlus() == true)
		{
			if (Application.isEditor)
			{
				// An editor login always succeeds at once: the flag is set and the callback
				// receives true.
				DEBUG_isLoggedIntoGooglePlus = true;
				if (callback != null)
				{
					callback(DEBUG_isLoggedIntoGooglePlus);
				}
			}
			else
			{
				SocialManager socialManager = SingletonManager.Get<SocialManager>();
				// LoginWithGooglePlay takes only context and callback, so trackerId is not
				// forwarded on this path.
				socialManager.LoginWithGooglePlay(context, callback);
			}
		}
		else if (callback != null)
		{
			callback(false);
		}
	}

	public static void LogoutOfGooglePlus(string context)
	{
		if (CanConnectToGooglePlus() == true)
		{
			if (Application.isEditor)
			{
				DEBUG_isLoggedIntoGooglePlus = false;
			}
			else
			{
				SocialManager socialManager = SingletonManager.Get<SocialManager>();
				socialManager.LogoutWithGooglePlay(context);
			}
		}
	}

	public static bool IsLoggedIntoGooglePlus()
	{
		if (CanConnectToGooglePlus() == true)
		{
			if (Application.isEditor)
			{
				return DEBUG_isLoggedIntoGooglePlus;
			}
			GooglePlayManager gpManager = SingletonManager.Get<GooglePlayManager>();
			return gpManager.IsLoggedIn;
		}
		return false;
	}

	// For Testing in Editor
	public static bool DEBUG_canConnectToGooglePlus = true;
	/// <summary>
	/// This starts false, so in the editor Google+ begins logged out until LoginToGooglePlus runs.
	/// </summary>
	public static bool DEBUG_isLoggedIntoGooglePlus;

	#endregion
	#region Twitter functions

	public static void LoginToTwitter(string context, string trackerId, OnSocialLoginHandler callback)
	{
		if (CanConnectToTwitter() == true)
		{
			if (Application.isEditor)
			{
				// Unlike the Google+ editor path, this branch sets the flag without invoking the
				// callback.
				DEBUG_isLoggedIntoTwitter = true;
			}
			else
			{
				SocialManager socialManager = SingletonManager.Get<SocialManager>();
				socialManager.LoginWithTwitter(context, callback);
			}
		}
		else if (callback != null)
		{
			callback(false);
		}
	}
	
	public static void LogoutOfTwitter(string context)
	{
		if (CanConnectToTwitter() == true)
		{
			if (Application.isEditor)
			{
				DEBUG_isLoggedIntoTwitter = false;
			}
			else
			{
				SocialManager socialManager = SingletonManager.Get<SocialManager>();
			 	socialManager.LogoutWithTwitter(context);
			}
		}
	}

	public static bool IsLoggedIntoTwitter()
	{
		if (CanConnectToTwitter() == true)
		{
			if (Application.isEditor)
			{
				return DEBUG_isLoggedIntoTwitter;
			}
			RSTwitterManager twManager = SingletonManager.Get<RSTwitterManager>();
			return twManager.IsLoggedIn;
		}
		// Returns false when Twitter is not initialised, whatever the debug flag holds.
		return false;
	}

	// For Testing in Editor
	public static bool DEBUG_isLoggedIntoTwitter;

	#endregion
	#region Social Connect Popup

	public static void ShowSocialConnectionPopup(string context, string trackerId, OnSocialRequestsSentHandler callback)
	{
		SocialManagementMediator socialManagementMediator = SingletonManager.Get<SocialManagementMediator>();
		// The mediator stores context, trackerId and callback. It shows the connect popup, or
		// shows a connection error and calls back false when the network is not ready.
		socialManagementMediator.AttemptSocialConnection(context, trackerId, callback);
	}

	#endregion
	#region Select Friends Functionality

	public static void InviteFriendsThroughFacebook(string context, string trackerId, OnSocialRequestsSentHandler callback)
	{
		if (CanConnectToFacebook() == true)
		{
			SocialRequestManager socialRequestManager = SingletonManager.Get<SocialRequestManager>();
			// When Facebook is not initialised, neither the request manager nor the callback is
			// called.
			socialRequestManager.SendFacebookInviteRequests(context, trackerId, callback);
		}
	}

	public static void InviteFriendsThroughGooglePlus(string context, string trackerId, OnSocialRequestsSentHandler callback)
	{
		if (CanConnectToGooglePlus() == true)
		{
			PassiveInviteFriends inviteFriendsData = new PassiveInviteFriends();

			// The share text is chosen per provider from a freshly built PassiveInviteFriends.
			string shareText = inviteFriendsData.GetShareText(SocialProviderType.GooglePlay);

			// This adapts the share-completed callback to the caller's request callback, and it
			// tolerates a null caller callback.
			OnSocialPostShareCompletedHandler postToSocialMediaCompleted = ((result) =>
        	{
				if (callback != null)
				{
					callback(result);
				}
			});

			SocialManager socialManager = SingletonManager.Get<SocialManager>();
			// A false return from SharePostTo is reported as callback(false) at once. Otherwise
			// the outcome arrives later through postToSocialMediaCompleted. This call passes no
			// screenshot settings.
			if(socialManager.SharePostTo(null, SocialProviderType.GooglePlay, shareText, false, string.Empty, false, inviteFriendsData.ImageUrl, inviteFriendsData.ImageData, inviteFriendsData.LoginContext, false, null, postToSocialMediaCompleted) == false)
			{
				if (callback != null)
				{
					callback(false);
				}
			}
		}
	}

	public static void InviteFriendsThroughTwitter(string context, string trackerId, OnSocialRequestsSentHandler callback)
	{
		if (CanConnectToTwitter() == true)
		{
			PassiveInviteFriends inviteFriendsData = new PassiveInviteFriends();

			string shareText = inviteFriendsData.GetShareText(SocialProviderType.Twitter);

			OnSocialPostShareCompletedHandler postToSocialMediaCompleted = ((result) =>
        	{
				if (callback != null)
				{
					callback(result);
				}
			});

			SocialManager socialManager = SingletonManager.Get<SocialManager>();
			// Unlike the Google Play call, this one passes the invite data's screenshot flag and
			// identifier, and true as the tenth argument.
			if(socialManager.SharePostTo(null, SocialProviderType.Twitter, shareText, inviteFriendsData.ShouldAttachScreenShot, inviteFriendsData.ScreenshotUniqueIdentifier, false, inviteFriendsData.ImageUrl, inviteFriendsData.ImageData, inviteFriendsData.LoginContext, true, null, postToSocialMediaCompleted) == false)
			{
				if (callback != null)
				{
					callback(false);
				}
			}
		}
	}

	#endregion
	#region Social Invite Friends Popup

	public static void ShowSocialInviteFriendsPopup(string context, string trackerId, OnSocialRequestsSentHandler callback)
	{
		SocialManagementMediator socialManagementMediator = SingletonManager.Get<SocialManagementMediator>();
		socialManagementMediator.AttemptSocialFriendInvitation(context, trackerId, callback);
	}

	#endregion
	#region Social Select Friends Popup

	public static void ShowSocialSelectFriendsPopup(SocialSelectFriendsPopup.HelpType helpType, int requestAmount, string context, string trackerId, OnSocialRequestsSentHandler callback)
	{
		SocialManagementMediator socialManagementMediator = SingletonManager.Get<SocialManagementMediator>();
		// helpType and requestAmount are kept by the mediator, so the select-friends popup can be
		// reopened with the same values after an invite detour.
		socialManagementMediator.AttemptSocialFriendSelection(helpType, requestAmount, context, trackerId, callback);
	}

	public static bool HandleBackButton()
	{
		SocialManagementMediator socialManagementMediator = SingletonManager.Get<SocialManagementMediator>();
		// Returns true when a social popup was showing and has now been closed, and false when
		// nothing was showing.
		return socialManagementMediator.HandleBackButton();
	}
						
	#endregion
}
