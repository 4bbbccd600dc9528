/*
 * Drives the social side of the map. On Start it registers with the map mediator and wires up the
 * social markers. Once the tutorial is finished and the network is up, it shows the request button
 * with its badge count. It then pulls leaderboards into the location buttons and schedules a
 * request check for the next frame. It opens and closes the social request screen, which it
 * instantiates under a panel and tracks in one field so only one copy exists, and routes the
 * Facebook login result back into that flow. SocialManager callbacks refresh the markers,
 * leaderboards, profile pictures and badge count.
 */
namespace HSecrets
{

using System;
using System.Collections;
using System.Collections.Generic;
using Belviro;
using Belviro.Core;
using Belviro.Data;
using Belviro.GameEvents;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Data;
using Belviro.Social.Facebook;
using UnityEngine;

	public class MapSocialMediator : SocialMediatorBase
	{
		/// <summary>
		/// Receives this mediator in Start, answers the navigation-state check, locks and unlocks
		/// zooming, and hosts the reward coroutines and friend challenges.
		/// </summary>
		[SerializeField]
		private MapMediator m_mapMediator = null;

		/// <summary>
		/// Searched for markers and location buttons; SocialManager_OnSocialSynced logs an error
		/// and skips the refresh when this is null.
		/// </summary>
		[SerializeField]
		private GameObject m_mapRoot = null;

		#region social request screen members

		[SerializeField]
		private GameObject m_socialRequestScreenPrefab = null;

		/// <summary>
		/// Parent of the spawned request screen; the instance and all its children take this
		/// object's layer.
		/// </summary>
		[SerializeField]
		private GameObject m_socialRequestScreen = null;	// should be the Social panel

		/// <summary>
		/// Switched on only after a successful spawn, and off again on close or on a failed
		/// Facebook login.
		/// </summary>
		[SerializeField]
		private GameObject m_socialRequestScreenROOT = null;

		/// <summary>
		/// Non-null while a request screen is open; ShowSocialRequestScreen refuses to spawn a
		/// second one, and HandleBackButton uses it to decide whether Back is consumed.
		/// </summary>
		private GameObject m_socialRequestScreenInstance = null;

		[SerializeField]
		private ShowSocialRequestsButton m_mapShowSocialRequestsButton = null;

		#endregion social request screen members

		#region other stuff module request screen members

		[SerializeField]
		private GameObject m_facebookUpsellPrefab = null;

		/// <summary>
		/// Destroyed and cleared both when the Facebook login callback runs and on close;
		/// HandleBackButton checks it before the request screen.
		/// </summary>
		private GameObject m_facebookUpsellInstance = null;

		/// <summary>
		/// Set while a Facebook login is in flight and cleared at the start of its callback, so
		/// clicks in between are ignored.
		/// </summary>
		private bool m_fbLoginButtonClicked = false;

		#endregion other stuff module request screen members

		/// <summary>
		/// Replaced on each UpdateLeaderboards, so it is null if the SocialManager returned none;
		/// GetLeaderboards hands out this same reference.
		/// </summary>
		private Dictionary<string, LocationLeaderboardState> m_leaderboards = null;

		protected override void Start()
		{
			base.Start();

			bool isNetworkReady = SetupNetworking.IsNetworkReady;
			bool hasFinishedTutorial = false;

			if (null != m_mapMediator)
			{
				m_mapMediator.RegisterMapSocialMediator(this);
				InitialiseSocialMarkers();
			}

			if (SingletonManager.IsReady<SaveGameBehaviour>())
			{
				// Without a ready SaveGameBehaviour the tutorial counts as unfinished, so the
				// button is left as it is.
				hasFinishedTutorial = (SingletonManager.Get<SaveGameBehaviour>().Data.CurrentTutorialState == SaveGame.TutorialState.Finished);
			}

			if (hasFinishedTutorial)
			{
				if (isNetworkReady && SingletonManager.IsReady<SocialManager>() && null != m_mapShowSocialRequestsButton)
				{
					m_mapShowSocialRequestsButton.gameObject.SetActive(true);
					m_mapShowSocialRequestsButton.Initialise(SingletonManager.Get<SocialRequestManager>().NumberOfSocialRequests);
				}
			}

			UpdateLeaderboards();

			// Request checking is skipped entirely when the network is not ready at Start.
			if (isNetworkReady)
			{
				StartCoroutine(CheckForRequestsCoroutine());
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			m_socialRequestScreenInstance = null;
			m_facebookUpsellInstance = null;

			// GetLeaderboards returns this same dictionary, so anyone still holding it sees it
			// emptied.
			if (null != m_leaderboards)
			{
				m_leaderboards.Clear();
			}
		}

		public Dictionary<string, LocationLeaderboardState> GetLeaderboards()
		{
			return m_leaderboards;
		}

		public void UpdateLeaderboards()
		{
			if (SingletonManager.IsReady<SocialManager>())
			{
				// If the SocialManager returns null, the stored reference becomes null and the
				// location buttons keep their previous state.
				m_leaderboards = SingletonManager.Get<SocialManager>().GetAllLocationLeaderboards();
				if (null != m_leaderboards)
				{
					UpdateLocationButtons();
				}
			}
		}

		/// <summary>
		/// When the router is not ready the event is dropped after the assert.
		/// </summary>
		public void SendGameEvent(Enum eventType)
		{
			if (SingletonManager.IsReady<GameEventRouter>())
			{
				SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
			}
			else
			{
				DebugUtils.Assert(false, String.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
			}
		}

		// Sequences

		public void ShowSocialRequestScreen()
		{
			// The button event fires even when one of the checks below stops the screen from
			// opening.
			SendGameEvent(MapGameEvent.OtherGenericButtonPressed);

			// Opening is only allowed in the map's navigation state; otherwise the click is
			// ignored without a log.
			if (!m_mapMediator.IsInNavigationState())
			{
				return;
			}

			if (null == m_socialRequestScreenROOT)
			{
				Logging.LogError("MapSocialMediator: m_socialRequestScreenROOT == null");
				return;
			}

			// Without network the connection error dialog is shown; without an initialised
			// FacebookManager it only logs and returns.
			bool isNetworkReady = SetupNetworking.IsNetworkReady;
			if (!isNetworkReady)
			{
				Logging.LogError("MapSocialMediator: no networking so cannot display Mailcar");
				SingletonManager.Get<SetupNetworking>().ShowConnectionErrorDialog();
				return;
			}

            else if (!SingletonManager.Get<FacebookManager>().IsInitialised)
            {
                Logging.LogError("MapSocialMediator: FacebookManager not initialised yet so cannot display Mailcar");
                return;
            }

			if (null == m_socialRequestScreen)
			{
				Logging.LogError("MapSocialMediator: m_socialRequestScreen == null");
				return;
			}

			if (null != m_socialRequestScreenInstance)
			{
				Logging.LogError("MapSocialMediator: m_socialRequestScreenInstance == null");
				return;
			}

			if (null != m_socialRequestScreenPrefab)
			{
				// Zooming and scrolling stay disabled until CloseSocialRequestScreen or a failed
				// Facebook login re-enables them; with no prefab they are never disabled.
				m_mapMediator.DisableZoomingAndScrolling();

				// spawn the request screen prefab
				m_socialRequestScreenInstance = (GameObject) Instantiate(m_socialRequestScreenPrefab);

				// reparent it under the Social panel
				m_socialRequestScreenInstance.SetParentTransformIdentityLocalTransforms(m_socialRequestScreen);
				// The layer is set on the root and then on every child so the whole screen renders
				// on the panel's layer.
				m_socialRequestScreenInstance.layer = m_socialRequestScreen.layer;
				m_socialRequestScreenInstance.SetLayerInChildren(m_socialRequestScreen.layer);

				SocialRequestsScreen socialRequestScreen = m_socialRequestScreenInstance.GetComponent<SocialRequestsScreen>();
				if (null != socialRequestScreen)
				{
					socialRequestScreen.Initialise(this);
				}

				m_socialRequestScreenROOT.SetActive(true);
			}
			else
			{
				Logging.LogError("MapSocialMediator: m_socialRequestScreenPrefab == null");
			}
		}

		public void OnFBLoginClicked()
		{
			if (m_fbLoginButtonClicked)	// prevent multiple clicks from invoking multiple iconic effects.
			{
				return;
			}
			SendGameEvent(MapGameEvent.OtherGenericButtonPressed);

			m_fbLoginButtonClicked = true;
			// FacebookButtonPressed comes from the base class; the bool passed to the callback is
			// treated as login success.
			FacebookButtonPressed("MailcarUpsell", string.Empty, result =>
			{
				// The flag is cleared first so another attempt is possible whatever the result.
				m_fbLoginButtonClicked = false;

				if (null != m_facebookUpsellInstance)
				{
					DestroyObject(m_facebookUpsellInstance);
					m_facebookUpsellInstance = null;
				}

				// On success ShowSocialRequestScreen runs all its checks again, including the
				// navigation-state and single-instance ones, so the screen may still not open.
				if (result)
				{
					// log in was successful
					ShowSocialRequestScreen();
				}
				else
				{
					// On failure the screen is hidden and map input restored, as
					// CloseSocialRequestScreen does.
					if (null != m_socialRequestScreenROOT)
					{
						m_socialRequestScreenROOT.SetActive(false);
					}

					if (null != m_mapMediator)
					{
						m_mapMediator.EnableZoomingAndScrolling();
					}
				}
			});
		}

		/// <summary>
		/// Every step checks for null, so with nothing open this only hides ROOT and re-enables
		/// zooming and scrolling; both the request screen and the upsell are removed.
		/// </summary>
		public void CloseSocialRequestScreen()
		{
			if (null != m_socialRequestScreenInstance)
			{
				DestroyObject(m_socialRequestScreenInstance);
				m_socialRequestScreenInstance = null;
			}

			if (null != m_facebookUpsellInstance)
			{
				DestroyObject(m_facebookUpsellInstance);
				m_facebookUpsellInstance = null;
			}

			if (null != m_socialRequestScreenROOT)
			{
				m_socialRequestScreenROOT.SetActive(false);
			}

			if (null != m_mapMediator)
			{
				m_mapMediator.EnableZoomingAndScrolling();
			}
		}

		public IEnumerator DoEnergyRewardSequence(object parameters)
		{
			// The coroutine is started by name on the map mediator, so it runs on that object and
			// stops if it is deactivated; this enumerator resumes only when it ends.
			yield return m_mapMediator.StartCoroutine("EnergyParticleTrailCoroutine", parameters);
		}

		public IEnumerator DoPremiumCurrencyRewardSequence(object parameters)
		{
			yield return m_mapMediator.StartCoroutine("PGCParticleTrailCoroutine", parameters);
		}

		private void InitialiseSocialMarkers()
		{
			if (null != m_mapRoot && null != m_mapMediator)
			{
				// GetComponentsInChildren without includeInactive returns markers on active
				// objects only, so markers under inactive objects get no map mediator here.
				MapSocialMarker[] socialMarkers = m_mapRoot.GetComponentsInChildren<MapSocialMarker>();

				foreach (MapSocialMarker m in socialMarkers)
				{
					m.SetMapMediator(m_mapMediator);
				}
			}
		}

		private void UpdateLocationButtons()
		{
			if (null != m_mapRoot)
			{
				MapLocationButton[] locations = m_mapRoot.GetComponentsInChildren<MapLocationButton>();
				foreach (MapLocationButton b in locations)
				{
					// Each button receives the whole leaderboard dictionary, not a per-location
					// entry.
					b.UpdateVisualState(m_leaderboards);
				}
			}
		}

		private IEnumerator CheckForRequestsCoroutine()
		{
			// Defers the check by one frame after Start.
			yield return null;

			// this must be called after we have synced with the server otherwise m_currentStoryNonSocial etc won't be set up correctly
			if (SingletonManager.IsReady<SocialRequestManager>())
			{
				SingletonManager.Get<SocialRequestManager>().CheckForRequests();
			}
		}

		protected override void SocialManager_OnSocialSynced()
		{
			base.SocialManager_OnSocialSynced();

			// Markers are refreshed before the leaderboards, and neither runs without m_mapRoot.
			if (null != m_mapRoot)
			{
				UpdateVisualStateForMapAndUserProfile();
				UpdateLeaderboards();
			}
			else
			{
				Logging.LogError("MapSocialMediator: SocialManager_OnSocialSynced: m_mapRoot == null");
			}
		}

		protected override void SocialManager_OnSocialRequestsUpdated()
		{
			base.SocialManager_OnSocialRequestsUpdated();

			// Only the badge count is refreshed here; showing the button is left to Start.
			bool hasFinishedTutorial = SingletonManager.Get<SaveGameBehaviour>().Data.CurrentTutorialState == SaveGame.TutorialState.Finished;
			if (hasFinishedTutorial && null != m_mapShowSocialRequestsButton)
			{
				m_mapShowSocialRequestsButton.Initialise(SingletonManager.Get<SocialRequestManager>().NumberOfSocialRequests);
			}
		}

		private void UpdateVisualStateForMapAndUserProfile()
		{
			// One exception anywhere aborts the loop, so the remaining markers stay stale until
			// the next sync.
			try
			{
				// Find and update all map map markers with user profile info ...
				MapSocialMarker[] mapMarkers = m_mapRoot.GetComponentsInChildren<MapSocialMarker>();

				foreach (MapSocialMarker m in mapMarkers)
				{
					// Searches inactive children as well, unlike the marker search above.
					MapLocationButton l = m.gameObject.GetComponentInChildrenIncludeInactive<MapLocationButton>();
					if (null == l)
					{
						Logging.LogError("MapSocialMediator: could not locate MapLocationMarker on the gameobject for MapSocialMarker", this);
						continue;
					}	
					string query = l.GetLocationName();

					// Distance stays 0 when there is no map mediator.
					int distance = 0;
					if (null != m_mapMediator)
					{
						distance = m_mapMediator.GetDistanceInFrontOfPlayer(query);
					}

					var data = SingletonManager.Get<SocialManager>().GetFriendProgressListFor(query, true);
					// CreateProfileObject is passed as the factory for the marker's profile
					// pictures, drawn at the base class's NGUI depth.
					m.UpdateVisualState(data, m_NGUIDepthForProfiles, CreateProfileObject, distance);
				}
			}
			catch (Exception ex)
			{
				Logging.LogError("MapSocialMediator: UpdateVisualStateForMapAndUserProfile: exception " + ex.ToString());
			}
		}

		/// <summary>
		/// Returns null when the base class's profile prefab is missing or instantiation throws;
		/// otherwise it returns an unparented instance named after the user id, e.g. UserId 42
		/// gives Profile_42.
		/// </summary>
		private GameObject CreateProfileObject(UserProfile userProfile)
		{
			try
			{
				// create NGUI object ...
				if (null == m_profilePicPrefab)
				{
					Logging.LogError("MapSocialMediator: No Profile pic prefab!", this);
					return null;
				}

				GameObject newGUIProfileItem = (GameObject) Instantiate(m_profilePicPrefab);
				newGUIProfileItem.name = "Profile_" + userProfile.UserId.ToString();
				return newGUIProfileItem;
			}
			catch (Exception ex)
			{
				Logging.LogError("MapSocialMediator: CreateProfileObject: exception " + ex.ToString());
			}
			return null;
		}

		protected override void SocialManager_OnUserProfileUpdated(UserProfile userProfile)
		{
			// Must update the NGUI profile pic (if map is active / visible)
			try
			{
				// Only markers on active objects are told, and none at all without m_mapRoot.
				if (null != m_mapRoot)
				{
					// Find and update all map map markers with user profile info ...
					MapSocialMarker[] mapMarkers = m_mapRoot.GetComponentsInChildren<MapSocialMarker>();

					foreach (MapSocialMarker m in mapMarkers)
					{
						m.OnUserProfileUpdated(userProfile);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.LogError("MapSocialMediator: SocialManager_OnUserProfileUpdated: exception " + ex.ToString());
			}
		}

		/// <summary>
		/// Returns true when Back closed something; the upsell is handled before the request
		/// screen.
		/// </summary>
		public bool HandleBackButton(MapMediator mediator)
		{
			if (null != m_facebookUpsellInstance)
			{
				m_facebookUpsellInstance.GetComponent<FacebookUpsellScreen>().CloseButtonClicked();
				return true;
			}

			if (null != m_socialRequestScreenInstance)
			{
				m_socialRequestScreenInstance.GetComponent<SocialRequestsScreen>().CloseButtonClicked();
				return true;
			}

			return false;
		}

		#region friend challenges

		/// <summary>
		/// Forwards to the map mediator; nothing happens without one.
		/// </summary>
		public void StartFriendChallenge(SocialRequest socialRequest)
		{
			if (null != m_mapMediator)
			{
				m_mapMediator.StartFriendChallenge(socialRequest);
			}
		}

		#endregion friend challenges
	}
}
