/*
 * Acts as a singleton that owns three social popups: connect, invite friends and select friends.
 * Each popup is instantiated from a prefab under m_renderingRoot. A caller enters through an
 * Attempt method, which stores the context, tracker id and callback. When the network is not ready
 * it shows a connection error and calls back false; otherwise it opens the popup. The popups call
 * back into the handlers here, and results go through RunCallback, which fires the stored callback
 * at most once. Choosing invite from the select-friends popup opens the invite popup under the
 * context "Select Friends", and closing that invite popup reopens select friends when the player
 * has friends playing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using HSecrets;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Social;
using Belviro.Social.Data;

// Base Class ==================================================================

public class SocialManagementMediator : SingletonBehaviour
{
	#region Internal types

	/// <summary>
	/// Records which popup is showing so HandleBackButton can close the right one. Every
	/// Instantiate method sets this, and every Destroy method resets it to NotShowingAnything.
	/// </summary>
	private enum InternalState
	{
		NotShowingAnything,
		ShowingSocialConnectPopup,
		ShowingSocialInviteFriendsPopup,
		ShowingSocialSelectFriendsPopup,
	}

	#endregion
	#region Serialized Inspector variables

	[SerializeField] private GameObject						m_renderingRoot				= null;

    #endregion
	#region Internal variables

	private InternalState									m_internalState				= InternalState.NotShowingAnything;

	// Context sent in as a parameter
	private string											m_context					= string.Empty;
	// trackerId sent in as a parameter
	private string											m_trackerId					= string.Empty;

	// Callback for calling out of the mediator
	private OnSocialRequestsSentHandler						m_callback					= null;

	/// <summary>
	/// Kept only so that closing an invite opened from select friends can reopen select friends
	/// with the same help type and amount.
	/// </summary>
	private SocialSelectFriendsPopup.HelpType				m_helpType					= SocialSelectFriendsPopup.HelpType.None;
	private int												m_requestAmount				= 0;

	/// <summary>
	/// Holds the select-friends request's context while m_context is replaced by "Select Friends"
	/// during the invite detour.
	/// </summary>
	private string											m_previousContext			= string.Empty;

	#endregion
	#region Prefab references

	[SerializeField] private GameObject						m_socialConnectPopupPrefab			= null;
	/// <summary>
	/// A non-null value means the popup is live. The Instantiate and Destroy methods use this to
	/// ignore duplicate opens and repeated closes.
	/// </summary>
	private GameObject										m_socialConnectPopup				= null;

	[SerializeField] private GameObject						m_socialInviteFriendsPopupPrefab	= null;
	private GameObject										m_socialInviteFriendsPopup			= null;

	[SerializeField] private GameObject						m_socialSelectFriendsPopupPrefab	= null;
	private GameObject										m_socialSelectFriendsPopup			= null;

	#endregion

	#region Context and callback

	/// <summary>
	/// This overwrites any earlier callback without running it, so a new Attempt call drops a
	/// request that is still pending.
	/// </summary>
	private void SetContextTrackerIdAndCallback(string context, string trackerId, OnSocialRequestsSentHandler callback)
	{
		m_context = context;
		m_trackerId = trackerId;
		m_callback = callback;
	}

	/// <summary>
	/// The callback is cleared before it runs, so it fires at most once for each request.
	/// </summary>
	private void RunCallback(bool result)
	{
		// The field is cleared before the call. A callback that starts a new request therefore
		// keeps its newly stored callback, and a second RunCallback finds nothing to fire.
		OnSocialRequestsSentHandler callback = m_callback;
		m_callback = null;
		if (callback != null)
		{
			callback(result);
		}
	}
	
	#endregion
	#region Object destruction

	protected override void OnDestroy()
	{
		// Clearing the callback keeps a late RunCallback from invoking the caller after this
		// object is destroyed.
		m_callback = null;
		base.OnDestroy();
	}

	#endregion
	#region Connect
	public void AttemptSocialConnection (string context, string trackerId, OnSocialRequestsSentHandler callback)
	{
		SetContextTrackerIdAndCallback(context, trackerId, callback);

		bool isInternetReady = SetupNetworking.IsNetworkReady;

		if (isInternetReady == false)
		{
			SetupNetworking setupNetworking = SingletonManager.Get<SetupNetworking>();
			setupNetworking.ShowConnectionErrorDialog();

			// The callback stored a few lines above fires immediately with false, so the caller
			// hears back before the Attempt method returns.
			RunCallback(false);
			return;
		}

		InstantiateSocialConnectPopup();
	}

	#endregion
	#region Social Friend Invitation

	public void AttemptSocialFriendInvitation (string context, string trackerId, OnSocialRequestsSentHandler callback)
	{
		SetContextTrackerIdAndCallback(context, trackerId, callback);

		bool isInternetReady = SetupNetworking.IsNetworkReady;

		if (isInternetReady == false)
		{
			SetupNetworking setupNetworking = SingletonManager.Get<SetupNetworking>();
			setupNetworking.ShowConnectionErrorDialog();

			RunCallback(false);
			return;
		}

		InstantiateSocialInviteFriendsPopup();
	}

	#endregion
	#region Social Select Friends Popup

	public void AttemptSocialFriendSelection(SocialSelectFriendsPopup.HelpType helpType, int requestAmount, string context, string trackerId, OnSocialRequestsSentHandler callback)
	{
		SetContextTrackerIdAndCallback(context, trackerId, callback);

		bool isInternetReady = SetupNetworking.IsNetworkReady;

		if (isInternetReady == false)
		{
			SetupNetworking setupNetworking = SingletonManager.Get<SetupNetworking>();
			setupNetworking.ShowConnectionErrorDialog();

			RunCallback(false);
			return;
		}

		m_helpType = helpType;
		m_requestAmount = requestAmount;

		// The values are stored only after the network check passes, so an offline request leaves
		// the previous help type and amount in place.
		InstantiateSocialSelectFriendsPopup(helpType, requestAmount);
	}

	#endregion
	#region Instantiation

	/// <summary>
	/// Passes popupRoot's transform and layer to the extension methods. This is how every popup
	/// gets attached under m_renderingRoot.
	/// </summary>
	private GameObject InstantiatePopupPrefabAtRoot(GameObject prefab, GameObject popupRoot)
	{
		GameObject popup = Instantiate(prefab) as GameObject;
		popup.SetParentTransformIdentityLocalTransforms(popupRoot.transform);
		popup.SetLayerInChildren(popupRoot.layer);

		return popup;
	}

    #endregion
	#region BackButton

	public bool HandleBackButton()
	{
		// Returning true tells the caller that the back press was consumed by closing a popup.
		switch (m_internalState)
		{
			case InternalState.NotShowingAnything:
			{
				return false;
			}
			case InternalState.ShowingSocialConnectPopup:
			{
				OnSocialConnect_CloseButtonPressed();
				return true;
			}
			case InternalState.ShowingSocialInviteFriendsPopup:
			{
				OnSocialInviteFriends_CloseButtonPressed();
				return true;
			}
			case InternalState.ShowingSocialSelectFriendsPopup:
			{
				OnSocialSelectFriends_CloseButtonPressed();
				return true;
			}
		}
		// This is reached only for a state value outside the four declared cases.
		return false;
	}

	#endregion
	#region Mediator

	// On
	private void OnPopupOpened()
	{
		// Only the Map area has an open event; in any other area, opening a popup sends nothing.
		GameState.GameArea gameArea = SingletonManager.Get<GameState>().CurrentGameArea;
		switch (gameArea)
		{
			case GameState.GameArea.Map:
			{
				SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
				break;
			}
			default:
			    break;
		}
	}

	// Off
	private void OnPopupClosed()
	{
		GameState.GameArea gameArea = SingletonManager.Get<GameState>().CurrentGameArea;
		switch (gameArea)
		{
			case GameState.GameArea.Map:
			{
				SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
				break;
			}
			default:
			    break;
		}
	}

	// Any button
	private void OnButtonPressed()
	{
		// Map, Startup and HiddenObjectScene each get their own generic-button event; in other
		// areas, pressing a button sends none.
		GameState.GameArea gameArea = SingletonManager.Get<GameState>().CurrentGameArea;
		switch (gameArea)
		{
			case GameState.GameArea.Map:
			{
				SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
				break;
			}
			case GameState.GameArea.Startup:
			{
				SendGameEvent(SplashGameEvents.GenericButtonPressed);
				break;
			}
			case GameState.GameArea.HiddenObjectScene:
			{
				SendGameEvent(HOSGameEvent.GenericButtonPressed);
				break;
			}
			default:
			    break;
		}
	}

	// Send game event
	private void SendGameEvent(Enum eventType)
	{
		// If the router is not ready, the event is dropped after a failed assertion rather than
		// being queued.
		if (SingletonManager.IsReady<GameEventRouter>())
		{
			SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
		}
		else
		{
			DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
		}
	}

	#endregion
	#region Social Connect Popup

	private void InstantiateSocialConnectPopup()
	{
		// Unlike the other two popups, a duplicate open returns here without running the newly
		// stored callback.
		if (m_socialConnectPopup != null)
		{
			return;
		}

		// The state and the open event are set before the prefab is instantiated, so
		// HandleBackButton already sees the popup as showing.
		m_internalState = InternalState.ShowingSocialConnectPopup;

		OnPopupOpened();

		m_socialConnectPopup = InstantiatePopupPrefabAtRoot(m_socialConnectPopupPrefab, m_renderingRoot);

		SocialConnectPopup socialConnectPopup = m_socialConnectPopup.GetComponent<SocialConnectPopup>() as SocialConnectPopup;
		socialConnectPopup.Initialise(this);
	}

	private void DestroySocialConnectPopup()
	{
		if (m_socialConnectPopup == null)
		{
			return;
		}

		m_internalState = InternalState.NotShowingAnything;

		OnPopupClosed();

		Destroy(m_socialConnectPopup);
		m_socialConnectPopup = null;
	}
	
    public void OnSocialConnect_FacebookButtonPressed(OnSocialLoginHandler callback)
    {
		OnButtonPressed();

		// m_context and m_trackerId come from the latest Attempt call. The callback here is the
		// popup's UpdateAfterLogin, not the stored request callback.
		SocialHelper.LoginToFacebook(m_context, m_trackerId, callback);
    }
	
    public void OnSocialConnect_GooglePlusButtonPressed(OnSocialLoginHandler callback)
    {
		OnButtonPressed();

		SocialHelper.LoginToGooglePlus(m_context, m_trackerId, callback);
    }
	
    public void OnSocialConnect_TwitterButtonPressed(OnSocialLoginHandler callback)
    {
		OnButtonPressed();

		SocialHelper.LoginToTwitter(m_context, m_trackerId, callback);
    }
	
    public void OnSocialConnect_CloseButtonPressed()
    {
		OnButtonPressed();

		DestroySocialConnectPopup();
		// This is the only route by which the connect popup ends a request. Even when the popup
		// closes itself after every network logs in, the stored callback receives false.
		RunCallback(false);
    }
	#endregion
	#region Social Invite Friends Popup

	private void InstantiateSocialInviteFriendsPopup()
	{
		if (m_socialInviteFriendsPopup != null)
		{
			// For a duplicate request, the callback that was just stored gets false, and the
			// existing popup stays open.
			RunCallback(false);
			return;
		}

        m_internalState = InternalState.ShowingSocialInviteFriendsPopup;

        OnPopupOpened();

		m_socialInviteFriendsPopup = InstantiatePopupPrefabAtRoot(m_socialInviteFriendsPopupPrefab, m_renderingRoot);

		SocialInviteFriendsPopup socialInviteFriendsPopup = m_socialInviteFriendsPopup.GetComponent<SocialInviteFriendsPopup>() as SocialInviteFriendsPopup;
		socialInviteFriendsPopup.Initialise(this);
	}

	private void DestroySocialInviteFriendsPopup()
	{
		if (m_socialInviteFriendsPopup == null)
		{
			return;
		}

        m_internalState = InternalState.NotShowingAnything;

        OnPopupClosed();

		Destroy(m_socialInviteFriendsPopup);
		m_socialInviteFriendsPopup = null;
	}

    public void OnSocialInviteFriends_FacebookButtonPressed(OnSocialRequestsSentHandler callback)
    {
		OnButtonPressed();

		SocialHelper.InviteFriendsThroughFacebook(m_context, m_trackerId, callback);
    }

    public void OnSocialInviteFriends_GooglePlusButtonPressed(OnSocialRequestsSentHandler callback)
    {
		OnButtonPressed();

		SocialHelper.InviteFriendsThroughGooglePlus(m_context, m_trackerId, callback);
    }
	
    public void OnSocialInviteFriends_TwitterButtonPressed(OnSocialRequestsSentHandler callback)
    {
		OnButtonPressed();

		SocialHelper.InviteFriendsThroughTwitter(m_context, m_trackerId, callback);
    }
	
    public void OnSocialInviteFriends_CloseButtonPressed()
    {
		OnButtonPressed();

		DestroySocialInviteFriendsPopup();

		// If we have any friends then we want to go back to the select friends popup
		if ((m_context == "Select Friends") && PlayerHasFriends())
		{
			// The original caller's callback is passed through, so it still receives the final
			// select-friends result. If the network is now down, it gets false from
			// AttemptSocialFriendSelection instead.
			AttemptSocialFriendSelection(m_helpType, m_requestAmount, m_previousContext, string.Empty, m_callback);
		}
		else
		{
			// This covers an invite opened directly through ShowSocialInviteFriendsPopup, and a
			// detour when GetAllFriendsPlaying now returns an empty list.
			RunCallback(false);
		}
    }

	private bool PlayerHasFriends()
	{
		// Counts as having friends when GetAllFriendsPlaying returns at least one entry.
		List<LeaderboardData> leaderboards = SingletonManager.Get<SocialManager>().GetAllFriendsPlaying();

		if (leaderboards.Count > 0)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	#endregion
	#region Social Select Friends Popup

	private void InstantiateSocialSelectFriendsPopup(SocialSelectFriendsPopup.HelpType helpType, int requestAmount)
	{
		if (m_socialSelectFriendsPopup != null)
		{
			RunCallback(false);
			return;
		}

		m_internalState = InternalState.ShowingSocialSelectFriendsPopup;

		OnPopupOpened();

        m_socialSelectFriendsPopup = InstantiatePopupPrefabAtRoot(m_socialSelectFriendsPopupPrefab, m_renderingRoot);

		// The friends list is fetched when the popup opens and handed to it once; it is not
		// refreshed while the popup is showing.
		List<LeaderboardData> leaderboards = SingletonManager.Get<SocialManager>().GetAllFriendsPlaying();

		SocialSelectFriendsPopup socialSelectFriendsPopup = m_socialSelectFriendsPopup.GetComponent<SocialSelectFriendsPopup>() as SocialSelectFriendsPopup;
		socialSelectFriendsPopup.Initialise(this, helpType, requestAmount, leaderboards);
	}

	private void DestroySocialSelectFriendsPopup()
	{
		if (m_socialSelectFriendsPopup == null)
		{
			return;
		}

		m_internalState = InternalState.NotShowingAnything;

		OnPopupClosed();

		Destroy(m_socialSelectFriendsPopup);
		m_socialSelectFriendsPopup = null;
	}
	
    public void OnSocialSelectFriends_AskForHelpButtonPressed(SocialSelectFriendsPopup.HelpType helpType, int requestAmount, List<UserProfile> selectedUserProfiles)
    {
		OnButtonPressed();

		// The popup is destroyed before the request is sent. The request's result reaches the
		// caller later through RunCallback.
		DestroySocialSelectFriendsPopup();

		// Only Border and Energy send requests. Any other help type, such as None, sends nothing
		// and leaves the stored callback unrun.
		switch (helpType)
		{
			case SocialSelectFriendsPopup.HelpType.Border:
			{
                SocialRequestManager socialRequestManager = SingletonManager.Get<SocialRequestManager>();
				// Border requests carry the current location name and an empty string, and ignore
				// requestAmount.
				socialRequestManager.SendCountryCrossingRequests(selectedUserProfiles, LocationHelper.GetCurrentLocationName(), string.Empty, delegate(bool result) 
				{
					RunCallback(result);
				});
				break;
			}
			case SocialSelectFriendsPopup.HelpType.Energy:
			{
				SocialRequestManager socialRequestManager = SingletonManager.Get<SocialRequestManager>();
				socialRequestManager.SendAskForEnergyRequests(selectedUserProfiles, requestAmount, delegate(bool result) 
				{
					RunCallback(result);
				});
				break;
			}
		}
    }
	
    public void OnSocialSelectFriends_InviteFriendsButtonPressed()
    {
		OnButtonPressed();

		DestroySocialSelectFriendsPopup();

        // The context is saved here because AttemptSocialFriendInvitation overwrites m_context
        // with "Select Friends", the value the invite popup's close handler checks for.
        m_previousContext = m_context;

        // m_callback is passed back in, so SetContextTrackerIdAndCallback stores the same callback
        // again and the original caller is not lost.
        AttemptSocialFriendInvitation("Select Friends", string.Empty, m_callback);
    }
	
    public void OnSocialSelectFriends_CloseButtonPressed()
    {
		OnButtonPressed();

		DestroySocialSelectFriendsPopup();
		RunCallback(false);
    }

	#endregion
}
