using System;
using UnityEngine;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Network.Analytics;
using Belviro.Social;
using Belviro.Social.Common;
using Belviro.Social.Data;
using Belviro.Social.Facebook;
using Belviro.Social.GameCenter;
using Belviro.Social.GooglePlay;
using Belviro.Social.GameCircle;
using Belviro.Social.Twitter;

namespace HSecrets
{
    /// <summary>
    /// This class handles the behaviour of the Social Menu
    /// </summary>
    public class SettingsSocialMediator : SocialMediatorBase
    {
        // editables ----------------------------------------------
        /// <summary>
        /// A parent object that link and unlink buttons 
        /// will be created under
        /// </summary>
        [SerializeField]
        private GameObject m_social_ROOT = null;

        /// <summary>
        /// A parent object that popups will be created under
        /// </summary>
        [SerializeField]
        private GameObject m_popupRoot = null;

        /// <summary>
        /// Prefab for the confirmation popup
        /// </summary>
        [SerializeField]
        private GameObject m_confirmationPopupPrefab = null;

        // data ----------------------------------------------
        /// <summary>
        /// The instance of the confirmation popup
        /// </summary>
        private GameObject m_confirmationPopup = null;

        /// <summary>
        /// The current social provider
        /// </summary>
        private SettingsSocialProvider m_socialProvider = null;

        #region Unity
        /// <summary>
        /// start function
        /// </summary>
        protected override void Start()
        {
            // The launch is logged on every Start, so each time this menu object is created counts
            // as one launch.
            SingletonManager.Get<TelemetryManager>().LogEvent("SettingsLaunched");
            InitialiseVisualState();
            // Visual state is set up before base.Start runs, so the provider buttons already exist
            // and are initialised when the base class starts responding to social events.
            base.Start();
        }
        #endregion

        /// <summary>
        /// Handles a login request, showing the appropriate UI (e.g. make decision on whether to use Twitter's Reverse OAuth approach or not) and returning a callback when (if) the user sucessfully authenticates
        /// </summary>
        /// <param name="providerType"></param>
        /// <param name="callback"></param>
        public void Login(SocialProviderType providerType, OnSocialLoginHandler callback)
        {
            switch (providerType)
            {
                case SocialProviderType.Facebook:
                    // Each login passes the same "SettingsMenu" source tag. Unknown provider types
                    // fall through, and the callback is never called.
                    SingletonManager.Get<SocialManager>().LoginWithFacebook("SettingsMenu", string.Empty, callback);
                    break;
                case SocialProviderType.GameCenter:
                    SingletonManager.Get<SocialManager>().LoginWithGameCenter("SettingsMenu", callback);
                    break;
                case SocialProviderType.GooglePlay:
                    SingletonManager.Get<SocialManager>().LoginWithGooglePlay("SettingsMenu", callback);
                    break;
                case SocialProviderType.GameCircle:
                    SingletonManager.Get<SocialManager>().LoginWithGameCircle("SettingsMenu", callback);
                    break;
                case SocialProviderType.Twitter:
                    SingletonManager.Get<SocialManager>().LoginWithTwitter("SettingsMenu", callback);
                    break;
            }
        }

        /// <summary>
        /// Unlinks the selected provider
        /// </summary>
        /// <param name="providerType"></param>
        /// <param name="callback">called when the logout action is complete</param>
        public void Logout(SocialProviderType providerType, OnSocialLoginHandler callback)
        {
            // logout
            switch (providerType)
            {
                case SocialProviderType.Facebook:
                    // The Facebook, Google Play and Twitter logouts use the "SettingsMenu" source
                    // tag, matching the tag passed at login; Game Center and GameCircle log out
                    // directly on their managers.
                    SocialHelper.LogoutOfFacebook("SettingsMenu");
                    break;
                case SocialProviderType.GameCenter:
                    SingletonManager.Get<GameCenterManager>().Logout();
                    break;
                case SocialProviderType.GooglePlay:
                    SocialHelper.LogoutOfGooglePlus("SettingsMenu");
                    break;
                case SocialProviderType.GameCircle:
                    SingletonManager.Get<AmazonGameCircleManager>().Logout();
                    break;
                case SocialProviderType.Twitter:
                    SocialHelper.LogoutOfTwitter("SettingsMenu");
                    break;
            }

            // call back
            if (callback != null)
            {
                // The callback reports success right after the logout calls are issued, with no
                // wait for a result, so callers should not treat true as confirmation from the
                // service.
                callback(true);
            }
        }

        /// <summary>
        /// ShowLeaderboard
        /// </summary>
        /// <param name="providerType"></param>
        public void ShowLeaderboard(SocialProviderType providerType)
        {
            // Only game services have leaderboards; Facebook and Twitter do nothing here. The same
            // applies to achievements below.
            switch(providerType)
            {
                case SocialProviderType.GameCenter:
                    SingletonManager.Get<GameCenterManager>().ShowLeaderboardUI();
                    break;
                case SocialProviderType.GooglePlay:
                    SingletonManager.Get<GooglePlayManager>().ShowLeaderboardUI();
                    break;
                case SocialProviderType.GameCircle:
                    SingletonManager.Get<AmazonGameCircleManager>().ShowLeaderboardUI();
                    break;
            }
        }

        /// <summary>
        /// ShowAchievement
        /// </summary>
        /// <param name="providerType"></param>
        public void ShowAchievements(SocialProviderType providerType)
        {
            switch (providerType)
            {
                case SocialProviderType.GameCenter:
                    SingletonManager.Get<GameCenterManager>().ShowAchievementsUI();
                    break;
                case SocialProviderType.GooglePlay:
                    SingletonManager.Get<GooglePlayManager>().ShowAchievementsUI();
                    break;
                case SocialProviderType.GameCircle:
                    SingletonManager.Get<AmazonGameCircleManager>().ShowAchievementsUI();
                    break;
            }
        }

        /// <summary>
        /// Initialises the visuals for the social buttons and grid
        /// </summary>
        private void InitialiseVisualState()
        {
            // initialise the available social providers
            SettingsSocialProvider[] socialProviders = m_social_ROOT.GetComponentsInChildren<SettingsSocialProvider>();

            for (int i = 0; i < socialProviders.Length; ++i)
            {
                ISocialProvider socialProvider = null;

                switch (socialProviders[i].SocialProviderType)
                {
                    case SocialProviderType.Facebook:
                        if (SingletonManager.Get<FacebookManager>().IsInitialised)
                            socialProvider = SingletonManager.Get<FacebookManager>();
                        break;
                    case SocialProviderType.GameCenter:
                        if (SingletonManager.Get<GameCenterManager>().IsInitialised)
                            socialProvider = SingletonManager.Get<GameCenterManager>();
                        break;
                    case SocialProviderType.GooglePlay:
                        if (SingletonManager.Get<GooglePlayManager>().IsInitialised)
                            socialProvider = SingletonManager.Get<GooglePlayManager>();
                        break;
                    case SocialProviderType.GameCircle:
                        if (SingletonManager.Get<AmazonGameCircleManager>().IsInitialised)
                            socialProvider = SingletonManager.Get<AmazonGameCircleManager>();
                        break;
                    case SocialProviderType.Twitter:
                        if (SingletonManager.Get<RSTwitterManager>().IsInitialised)
                            socialProvider = SingletonManager.Get<RSTwitterManager>();
                        break;
                }

                // A provider stays null both when its manager is not initialised and when the type
                // matches no case. Either way its button is hidden, so the grid only lays out the
                // services usable on this device.
                if (socialProvider == null)
                {
                    // Not supported on this device, disable
                    socialProviders[i].gameObject.SetActive(false);
                    continue;
                }
                else
                {
                    socialProviders[i].Initialise(this, socialProvider);
                }
            }

            // sort the grid
            UIGrid parentGrid = m_social_ROOT.GetComponentInChildren<UIGrid>();
            // Hidden buttons leave gaps until the grid repositions. When the root holds no UIGrid,
            // the buttons keep their authored positions.
            if (parentGrid != null)
            {
                parentGrid.repositionNow = true;
            }
        }

        #region SocialMediatorBase_overrides

        /// <summary> 
        /// If the social state changes, we want to update our Social provider buttons.
        /// </summary>
        protected override void SocialManager_OnSocialSynced()
        {
            base.SocialManager_OnSocialSynced();

            // Passing null makes UpdateProfiles rebuild every provider's picture from the cached
            // player profile, since a sync can change several links at once.
            UpdateProfiles(null);
        }

        /// <summary>
        /// Create a profile object
        /// </summary>
        /// <param name="userProfile">the profile</param>
        /// <returns>profile object</returns>
        private GameObject CreateProfileObject(UserProfile userProfile)
        {
            try
            {
                if (m_profilePicPrefab == null)
                {
                    Logging.LogError("SettingsSocialMediator: No Profile pic prefab!", this);
                    return null;
                }

                GameObject profileObject = (GameObject)Instantiate(m_profilePicPrefab);
                // The name is only a label in the scene hierarchy; lookups use the MapProfileEntry
                // component, not this name.
                profileObject.name = "Profile_" + userProfile.UserId.ToString();
                return profileObject;
            }
            catch (Exception ex)
            {
                Logging.LogError("SettingsSocialMediator: CreateProfileObject: exception " + ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Finds the profile entry (contained within a local profile object) and updates it
        /// </summary>
        /// <param name="userProfile"></param>
        protected override void SocialManager_OnUserProfileUpdated(UserProfile userProfile)
        {
            // As this is one of the social overrides, sometimes there's a fetch 
            // associated along with the callback. This means we need to update
            // all profiles now. Not just the one we've been called for.
            UpdateProfiles(userProfile);
        }

        /// <summary>
        /// Updates the profile entries with the given updated profile data.
        /// </summary>
        /// <param name="updatedProfile">The updated profile data (if null, we're being asked to update all from cache)</param>
        private void UpdateProfiles(UserProfile updatedProfile)
        {
            try
            {
                // Profile updates for anyone other than the local player are ignored; a null
                // argument means "refresh from cache" and falls through to the lookup below.
                if (updatedProfile != null && !updatedProfile.IsPlayer)
                {
                    return;
                }

                // Here we retrieve player user profile from cache.
                // No fetches.
                UserProfile playerProfile = updatedProfile;
                if (playerProfile == null)
                {
                    // This only reads profiles already cached and fetches nothing. If more than
                    // one cached profile is marked as the player, the last one visited wins.
                    SingletonManager.Get<SocialManager>().IterateUserProfiles((userProfile) =>
                    {
                        if (userProfile.IsPlayer)
                        {
                            playerProfile = userProfile;
                        }
                    });
                }
                // This handles both a cache with no player profile and an empty cache. Buttons are
                // left untouched rather than given a blank picture.
                if (playerProfile == null)
                {
                    Logging.LogError("SettingsSocialMediator: Failed to get player profile");
                    return;
                }

                SettingsSocialProvider[] socialProviders = m_social_ROOT.GetComponentsInChildren<SettingsSocialProvider>();

                for (int i = 0; i < socialProviders.Length; i++)
                {
                    // Every button's linked or unlinked state is refreshed on every update, even
                    // when the picture itself does not change.
                    socialProviders[i].UpdateVisualState();

                    GameObject profileHolderObject = socialProviders[i].ProfilePicROOT;

                    MapProfileEntry currentProfileEntry = profileHolderObject.GetComponentInChildren<MapProfileEntry>();

                    // A profile entry is created only once per provider holder; on later syncs the
                    // existing entry is found here and reused, so repeated updates never stack
                    // duplicate pictures.
                    if (currentProfileEntry == null)
                    {
                        // Create a new profile
                        GameObject profileObject = CreateProfileObject(playerProfile);

                        // CreateProfileObject returns null when the prefab is missing or
                        // instantiation throws; that null reaches this call, and the outer catch
                        // then logs the error and skips the remaining providers.
                        profileObject.SetParentTransformIdentityLocalTransforms(profileHolderObject);

                        // ensure the profile is in the right layer for rendering
                        profileObject.layer = profileHolderObject.layer;
                        profileObject.SetLayerInChildren(profileHolderObject.layer);

                        // get the profile entry within the profile prefab
                        currentProfileEntry = profileObject.GetComponent<MapProfileEntry>();
                    }
                    // This will either update the new or existing profile object.
                    currentProfileEntry.UpdateProfilePic(socialProviders[i].SocialProviderType, playerProfile, 0, m_NGUIDepthForProfiles, -1);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError("SettingsSocialMediator: UpdateProfiles: exception " + ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Show the confirmation popup
        /// </summary>
        public void ShowLogoutConfirmationPopup(SettingsSocialProvider socialProvider)
        {
            // The chosen provider is kept until Yes or No is pressed, so the popup's answer
            // applies to the button that opened it.
            m_socialProvider = socialProvider;

            // Without a matching case the key stays empty and the message gets an empty
            // substitution.
            string provider = string.Empty;

            switch (m_socialProvider.SocialProviderType)
            {
                case SocialProviderType.Facebook:
                    provider = "GUI_SocialNetwork_Facebook";
                    break;

                case SocialProviderType.GooglePlay:
                    provider = "GUI_SocialNetwork_GooglePlayServices";
                    break;

                case SocialProviderType.Twitter:
                    provider = "GUI_SocialNetwork_Twitter";
                    break;

                case SocialProviderType.GameCenter:
                    provider = "GUI_SocialNetwork_GameCenter";
                    break;

                case SocialProviderType.GameCircle:
                    provider = "GUI_SocialNetwork_GameCircle";
                    break;
            }

            // This must run before GetConfirmationPopup, which returns null when no popup instance
            // exists.
            InstantiateConfirmationPopup();

            SettingsMenuConfirmationPopup popup = GetConfirmationPopup();

            popup.SetTitleLocalised("SET_DisconnectFromSocialMediaTitle");

            popup.SetMessageLocalisedWithLocalisedSubstitution("SET_LogOutConfirm_Body", provider);

            // Button 1 is wired to the Yes handler and button 2 to No; the index order must match
            // SettingsMenuConfirmationPopup.
            popup.SetButtonTextLocalised(1, "SET_ConfirmButton_YES");

            popup.SetButtonTextLocalised(2, "SET_ConfirmButton_NO");
        }

        #region Common_patterns

        /// <summary>
        /// Instantiates an object from the provided prefab and adds it to the popup root, with identity local transforms
        /// </summary>
        /// <param name="prefab"></param>
        /// <returns></returns>
        private GameObject InstantiatePopupPrefab(GameObject prefab)
        {
            GameObject instance = Instantiate(prefab) as GameObject;

            instance.SetParentTransformIdentityLocalTransforms(m_popupRoot.transform);

            return instance;
        }

        /// <summary>
        /// Instantiate and create the confirmation popup
        /// </summary>
        private void InstantiateConfirmationPopup()
        {
            // The assert only reports the problem. If a popup already exists, a second one is
            // created and the old reference is lost.
            if (m_confirmationPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate confirmation popup when there still is one!");
            }

            m_confirmationPopup = InstantiatePopupPrefab(m_confirmationPopupPrefab);

            m_confirmationPopup.GetComponent<SettingsMenuConfirmationPopup>().Initialise(this);
        }

        /// <summary>
        /// Destroy the confirmation popup
        /// </summary>
        private void DestroyConfirmationPopup()
        {
            // The assert does not stop execution, so Destroy is still called even when there is no
            // popup.
            if (m_confirmationPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy confirmation popup when there isn't one!");
            }

            Destroy(m_confirmationPopup);
            m_confirmationPopup = null;
        }

        /// <summary>
        /// Get the confirmation popup
        /// </summary>
        /// <returns>A refernce to the current confirmation popup</returns>
        private SettingsMenuConfirmationPopup GetConfirmationPopup()
        {
            if (m_confirmationPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get confirmation popup when there isn't one!");
                return null;
            }

            return m_confirmationPopup.GetComponent<SettingsMenuConfirmationPopup>();
        }

        #endregion

        #region UI_event_handlers

        /// <summary>
        /// The yes button was pressed
        /// </summary>
        public void OnYesButtonClicked()
        {
            SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

            // The popup is destroyed before logging out, so any UI refresh the logout triggers
            // does not run with the dialog still open.
            DestroyConfirmationPopup();

            // This relies on ShowLogoutConfirmationPopup having set the provider first. The field
            // is cleared afterwards so that a stale provider cannot be reused.
            m_socialProvider.ActuallyLogout();
            m_socialProvider = null;
        }

        /// <summary>
        /// The No button was pressed
        /// </summary>
        public void OnNoButtonClicked()
        {
            SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            DestroyConfirmationPopup();
            m_socialProvider = null;
        }

        /// <summary>
        /// Event handler that triggers when the back button is pressed
        /// </summary>
        /// <returns>true if the back button was handled</returns>
        public bool HandleBackButton()
        {
            // The back button counts as "No" only while the popup is open; otherwise it returns
            // false so the caller can handle it.
            if (m_confirmationPopup != null)
            {
                OnNoButtonClicked();
                return true;
            }

            return false;
        }

        #endregion

        #region Utils

        /// <summary>
        /// Send a game event with no parameters
        /// </summary>
        /// <param name="eventType">The type of event to send</param>
        public void SendGameEvent(Enum eventType)
        {
            // Before the router is ready, the event is dropped, and only an assert records it.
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
    }
}
