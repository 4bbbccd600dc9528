/*
 * Drives the settings menu: it routes button presses to scene transitions, confirmation popups,
 * external pages, a support email and debug actions. Start waits for the application settings
 * singleton, then shows or hides debug controls by build profile and builds a support string. It
 * then launches the Escape-key polling coroutine. A single InternalState field gates every main
 * button and tells the two popup-button handlers which action to confirm or cancel. At most one
 * confirmation popup is meant to exist, and it is created and destroyed alongside the state
 * changes.
 */
using Belviro;
using Belviro.Core;
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using Belviro.Network.Security;
using Belviro.GameEvents;
using Belviro.Social;
using Belviro.Network.Analytics;

namespace HSecrets
{
  /// <summary>
  /// This is the mediator class for our Settings Menu view. It handles user input only.
  /// </summary>
  public class SettingsMenuMediator : MonoBehaviour
  {
    /// <summary>
    /// Parent under which InstantiatePopupPrefab places every popup it creates.
    /// </summary>
    [SerializeField]
    private GameObject m_popupRoot          = null;

    /// <summary>
    /// Its instances must carry a SettingsMenuConfirmationPopup component, because
    /// InstantiateConfirmationPopup and GetConfirmationPopup fetch it without further checks.
    /// </summary>
    [SerializeField]
    private GameObject m_confirmationPopupPrefab = null;

    // Transitions out of this menu
    [SerializeField]
    private SceneTransition m_backToMapSceneTransition          = null;

    // Settings
    [SerializeField]
    private SceneTransition m_volumeSettingsSceneTransition     = null;

    // Credits
    [SerializeField]
    private SceneTransition m_creditsSceneTransition            = null;

    /// <summary>
    /// Used by OnChangeLanguageButtonPressed, only while no popup flow is active.
    /// </summary>
    [SerializeField]
    private SceneTransition m_changeLanguageSceneTransition   = null;

    // Debug menu
    [SerializeField]
    private GameObject      m_debugMenu                      = null;

    /// <summary>
    /// Shown only for non-production profiles in Start and hidden otherwise.
    /// </summary>
    [SerializeField]
    private GameObject m_deleteSaveGameButton = null;

    /// <summary>
    /// Hidden in Start for non-production profiles that are not Unity development builds.
    /// </summary>
    [SerializeField]
    private GameObject m_debugProfilerToggleButton = null;

    /// <summary>
    /// Target of the debug JumpToScene action.
    /// </summary>
    [SerializeField]
    private SceneTransition m_jumpToSceneMenuSceneTransition  = null;

    /// <summary>
    /// Shows the support string built in Start, but stays disabled until the support or email popup
    /// opens.
    /// </summary>
    [SerializeField]
    private UILabel m_supportLabel = null;

    /// <summary>
    /// Source of the values looked up by BuildInfoTags. When it is null, no build metadata is added
    /// to the support string.
    /// </summary>
    [SerializeField]
    private PropertiesMap m_buildInformation  = null;

    /// <summary>
    /// Second in line to consume the Escape key in HandleBackButtonCoroutine, after the networking
    /// setup.
    /// </summary>
    [SerializeField]
    private SettingsSocialMediator m_settingsSocialMediator = null;

    /// <summary>
    /// Keys looked up in m_buildInformation, in this order. Each value is appended after a comma,
    /// so the support string gains four fields when the map is set.
    /// </summary>
    private static string[] BuildInfoTags = { "BUILD_CHANGELIST", "BUILD_DATE", "BUILD_TIME", "BUILD_BRANCH" };

    // =========================================================================
    // Private data
    // =========================================================================

    private GameObject  m_confirmationPopup = null;

    /// <summary>
    /// Every main button acts only in WaitingForMainButtonPress. Each popup flow sets its own value
    /// until the popup is confirmed or cancelled.
    /// </summary>
    private InternalState m_internalState = InternalState.WaitingForMainButtonPress;
    private enum InternalState
    {
      /// <summary>
      /// Explicitly zero, so it is also the enum's default value.
      /// </summary>
      WaitingForMainButtonPress = 0,

      /// <summary>
      /// Each of these values names the action awaiting confirmation; OnPopupButton01Clicked and
      /// OnPopupButton02Clicked switch on them.
      /// </summary>
      ViewingPrivacyPolicy,
      DeletingSaveGame,
      ViewingSupportLinks,
      ViewingEmailUs
    }

    /// <summary>
    /// Filled once by Start and reused by EmailUs as the support tracker. It is empty until Start
    /// finishes waiting for the settings singleton.
    /// </summary>
    private string m_supportLabelText = string.Empty;

    // =========================================================================
    // Private methods
    // =========================================================================

    private IEnumerator Start()
    {
      // Wait for the application settings data to become available.
      while (!SingletonManager.IsReady<ApplicationSettingsBehaviour>()) { yield return null; }

      // Determine whether this is a 'debug' build.
      // All developer builds are regarded as 'debug' such that the debug menu becomes visible and enabled.
      bool isDebugBuild;
      // Every profile other than RELEASE_PRODUCTION counts as debug here, independent of Unity's
      // own development-build flag.
      isDebugBuild = (SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings.friendlyProfileName != ProfileFriendlyName.RELEASE_PRODUCTION);

      // Only show the profiler cheats if this is a belviro developer build.
      if (isDebugBuild)
      {
        // Debug.isDebugBuild is Unity's development-build flag. A non-production profile without
        // it therefore keeps the debug menu but loses the profiler toggle button.
        if (!Debug.isDebugBuild)
        {
          // NB: For development builds it's important to disable the 'HIDE DEBUG' content
          //     and UI toggle button because there's no other way of doing so in such builds. We have to do it dynamically.
          if (m_debugProfilerToggleButton != null)
          {
            m_debugProfilerToggleButton.SetActive(false);
          }
        }

        if (m_deleteSaveGameButton != null)
        {
          m_deleteSaveGameButton.SetActive(true);
        }
      }
      else
      {
        // A production profile hides the whole debug menu and the delete-save button.
        if (m_debugMenu != null)
        {
          m_debugMenu.SetActive(false);
        }

        if (m_deleteSaveGameButton != null)
        {
          m_deleteSaveGameButton.SetActive(false);
        }
      }

      // Generate information string.
      StringBuilder   info = new StringBuilder();

      // The string grows field by field, for example "Device: <id>, v<bundle> (<code>), <tag
      // values>, User: <guid>, Data: <description>". Each optional part is skipped when its source
      // is missing.
      info.AppendFormat("Device: {0}", DeviceIdManager.DeviceId);

      // This is fetched again, though the loop above already waited for it to be ready, and it is
      // still null-checked.
      var applicationSettings = SingletonManager.Get<ApplicationSettingsBehaviour>();
      if(applicationSettings !=null)
      {
        info.AppendFormat(", v{0}", applicationSettings.ApplicationSettings.bundleVersion);
        // Only Android builds add the version code in parentheses after the bundle version.
        if (Application.platform == RuntimePlatform.Android)
        {
          info.AppendFormat(" ({0})", applicationSettings.ApplicationSettings.Android.androidVersionCode);
        }
      }

      //appending properties from build meta data
      if(m_buildInformation != null)
      {
        foreach(var tag in BuildInfoTags)
        {
          // A missing tag still adds a separator plus whatever GetString returns for it.
          info.AppendFormat(", {0}", m_buildInformation.GetString(tag));
        }
      }

      var socialManager = SingletonManager.Get<SocialManager>();
      // An empty Guid means no user id, so the User field is left out.
      if(socialManager != null && socialManager.UserId != Guid.Empty)
      {
        info.AppendFormat(", User: {0}", socialManager.UserId);
      }

      var gameDataManager = SingletonManager.Get<ServerGameDataManager>();
      if(gameDataManager != null)
      {
        info.AppendFormat(", Data: {0}", gameDataManager.GameDataDescription);
      }

      // Cached so that EmailUs can send the same text later.
      m_supportLabelText = info.ToString();

      // Generate support info text.
      if (m_supportLabel != null)
      {
        // The text is set now but hidden until a support popup enables the label.
        m_supportLabel.enabled = false;
        m_supportLabel.text = m_supportLabelText;
      }

      // Escape polling starts only after setup, so the back key is ignored while Start is still
      // waiting.
      StartCoroutine(HandleBackButtonCoroutine());
    }

    /// <summary>
    /// Sends a game event through the game event router, if it is ready.
    /// </summary>
    public void SendGameEvent(Enum eventType)
    {
      // If the router is not ready, the event is dropped and an assertion is reported instead.
      if (SingletonManager.IsReady<GameEventRouter>())
      {
        SingletonManager.Get<GameEventRouter>().SendEvent(eventType, this.gameObject);
      }
      else
      {
        DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
      }
    }

    /// <summary>
    /// Happens when the user presses the "back to map" button.
    /// </summary>
    public void OnBackToMapButtonPressed()
    {
      // The click event is sent even when a popup is open and the transition is blocked.
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      if (m_internalState == InternalState.WaitingForMainButtonPress)
      {
        m_backToMapSceneTransition.TransitionToScene();
      }
    }

    /// <summary>
    /// Happens when the user presses the "settings" button.
    /// </summary>
    public void OnVolumeSettingsButtonPressed()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      if (m_internalState == InternalState.WaitingForMainButtonPress)
      {
        m_volumeSettingsSceneTransition.TransitionToScene();
      }
    }

    /// <summary>
    /// Happens when the user presses the "credits" button.
    /// </summary>
    public void OnCreditsButtonPressed()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      if (m_internalState == InternalState.WaitingForMainButtonPress)
      {
        m_creditsSceneTransition.TransitionToScene();
      }
    }

    /// <summary>
    /// Opens the external-page confirmation for the privacy policy; OnPopupButton01Clicked later
    /// opens the page.
    /// </summary>
    public void OnPrivacyPolicyButtonPressed()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      if (m_internalState == InternalState.WaitingForMainButtonPress)
      {
        // The state is set before the popup is created, so further main-button presses are ignored
        // while it is open.
        m_internalState = InternalState.ViewingPrivacyPolicy;

        InstantiateConfirmationPopup();

        SettingsMenuConfirmationPopup settingsMenuConfirmationPopup = GetConfirmationPopup();
        settingsMenuConfirmationPopup.SetTitleLocalised          ("SET_PrivacyPolicyTitle");
        settingsMenuConfirmationPopup.SetMessageLocalised        ("SET_ExternalWebPageMessage");
        // Slot 1 holds the confirm text and slot 2 the decline text, matching
        // OnPopupButton01Clicked and OnPopupButton02Clicked.
        settingsMenuConfirmationPopup.SetButtonTextLocalised     (1, "SET_ConfirmButton_YES");
        settingsMenuConfirmationPopup.SetButtonTextLocalised     (2, "SET_ConfirmButton_NO");
      }
    }

    private void CancelViewingPrivacyPolicy()
    {
      DestroyConfirmationPopupAndResetInternalState();
    }

    private void ViewPrivacyPolicy()
    {
      DestroyConfirmationPopupAndResetInternalState();

      // The page opens only after the popup is gone and the state is reset.
      Application.OpenURL("http://www.studio.example/enigma-express-privacy-policy");
    }

    public void OnChangeLanguageButtonPressed()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      if (m_internalState == InternalState.WaitingForMainButtonPress)
      {
        m_changeLanguageSceneTransition.TransitionToScene();
      }
    }

    /// <summary>
    /// The button is active only in non-production profiles (see Start), but the handler itself
    /// does not check the profile.
    /// </summary>
    public void OnDeleteSaveGameButtonPressed()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      if (m_internalState == InternalState.WaitingForMainButtonPress)
      {
        m_internalState = InternalState.DeletingSaveGame;

        // Change settings with popups
        InstantiateConfirmationPopup();

        SettingsMenuConfirmationPopup settingsMenuConfirmationPopup = GetConfirmationPopup();
        settingsMenuConfirmationPopup.SetTitleLocalised("SET_DeleteSaveGameTitle");
        settingsMenuConfirmationPopup.SetMessageLocalised("SET_DeleteSaveGameMessage");
        settingsMenuConfirmationPopup.SetButtonTextLocalised(1, "SET_ConfirmButton_YES");
        settingsMenuConfirmationPopup.SetButtonTextLocalised(2, "SET_ConfirmButton_NO");
      }
    }

    private void CancelDeletingSaveGame()
    {
      DestroyConfirmationPopupAndResetInternalState();
    }

    private void DeleteSaveGame()
    {
      // Only the popup is destroyed; the state stays DeletingSaveGame. Main buttons therefore stay
      // blocked while progress is cleared, until the game restarts.
      DestroyConfirmationPopup();
      StartCoroutine(ClearProgressCoroutine());
    }

    private IEnumerator ClearProgressCoroutine()
    {
      // Waiting one frame lets the popup destroyed by DeleteSaveGame, which Unity removes at the
      // end of the frame, disappear before clearing starts.
      yield return null;
      
      SingletonManager.Get<TelemetryManager>().LogEvent("ClearProgress");
      Logging.Log("SettingMenuMediator: About to clear progress");
      
      // Start a new game, delete all the cloud and local data.
      yield return StartCoroutine(SingletonManager.Get<SocialManager>().ClearProgressCoroutine(true, true, false, true));

      // Reached only after the social manager's clearing coroutine has completed, since it is
      // yielded on.
      Logging.Log("SettingMenuMediator: Restarting game");
      // The restart follows the clear, so the game reloads with the cleared progress.
      RestartGame.Restart();
    }

    public void OnSupportLinksButtonPressed()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      if (m_internalState == InternalState.WaitingForMainButtonPress)
      {
        m_internalState = InternalState.ViewingSupportLinks;

        InstantiateConfirmationPopup();

        SettingsMenuConfirmationPopup settingsMenuConfirmationPopup = GetConfirmationPopup();
        settingsMenuConfirmationPopup.SetTitleLocalised("SET_SupportLinksTitle");
        settingsMenuConfirmationPopup.SetMessageLocalised("SET_ExternalWebPageMessage");
        settingsMenuConfirmationPopup.SetButtonTextLocalised(1, "SET_ConfirmButton_YES");
        settingsMenuConfirmationPopup.SetButtonTextLocalised(2, "SET_ConfirmButton_NO");

        // Reveals the device and support string on screen while the user decides.
        if (m_supportLabel != null)
        {
          m_supportLabel.enabled = true;
        }
      }
    }

    private void CancelViewingSupportLinks()
    {
      DestroyConfirmationPopupAndResetInternalState();
    }

    private void ViewSupportLinks()
    {
      DestroyConfirmationPopupAndResetInternalState();

      // The page opens only after the popup is destroyed and the state reset to
      // WaitingForMainButtonPress.
      Application.OpenURL("http://www.support-site.example/");
    }

    public void OnEmailUsButtonPressed()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      if (m_internalState == InternalState.WaitingForMainButtonPress)
      {
        // Same flow as the support links, but confirming runs EmailUs instead of opening a web
        // page.
        m_internalState = InternalState.ViewingEmailUs;

        InstantiateConfirmationPopup();

        SettingsMenuConfirmationPopup settingsMenuConfirmationPopup = GetConfirmationPopup();
        settingsMenuConfirmationPopup.SetTitleLocalised("SET_ContactUsTitle");
        settingsMenuConfirmationPopup.SetMessageLocalised("SET_ExternalWebPageMessage");
        settingsMenuConfirmationPopup.SetButtonTextLocalised(1, "SET_ConfirmButton_YES");
        settingsMenuConfirmationPopup.SetButtonTextLocalised(2, "SET_ConfirmButton_NO");

        if (m_supportLabel != null)
        {
          m_supportLabel.enabled = true;
        }
      }
    }

    private void CancelEmailUs()
    {
      DestroyConfirmationPopupAndResetInternalState();
    }

    private void EmailUs()
    {
      DestroyConfirmationPopupAndResetInternalState();

      // A local copy, so encoding never changes the cached m_supportLabelText.
      string supportTrackerEnc = m_supportLabelText;

      if (m_supportLabel != null)
      {
        // Keeps the support string visible after the popup closes.
        m_supportLabel.enabled = true;
      }

      if (!string.IsNullOrEmpty(supportTrackerEnc))
      {
        Logging.Log("SettingsMenu : SupportTracker = " + supportTrackerEnc);
        // Base64 of the UTF-8 bytes gives a single token without spaces or commas to place in the
        // mail body.
        supportTrackerEnc = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(supportTrackerEnc));
      }

      StringBuilder emailURL = new StringBuilder();
      // The recipient and subject are fixed. A body is added only when there is a tracker to send.
      emailURL.Append("mailto:support@support-site.example?subject=My%20Feedback%20On%20Enigma%20Express");
      if (!string.IsNullOrEmpty(supportTrackerEnc))
      {
        emailURL.Append("&body=");
        // The body prefix is already percent-encoded and ends with a label that the encoded
        // tracker follows directly.
        emailURL.Append("From%3A%20%3Cplease%20enter%20your%20name%20here%3E%0A%0A%5Bplease%20enter%20your%20message%20here%5D%0A%0ASupportTracker%3A");
        emailURL.Append(supportTrackerEnc);
      }
      else
      {
        // With an empty tracker the email still opens, with only the recipient and subject.
        Logging.LogError("SettingsMenu: support tracker is empty");
      }

      Logging.Log("SettingsMenu: email url: " + emailURL.ToString());
      Application.OpenURL(emailURL.ToString());
    }

    private GameObject InstantiatePopupPrefab(GameObject prefab)
    {
      GameObject popup = Instantiate(prefab) as GameObject;
      // The new popup is attached under m_popupRoot's transform.
      popup.SetParentTransformIdentityLocalTransforms(m_popupRoot.transform);

      return popup;
    }

    private void InstantiateConfirmationPopup()
    {
      // The assertion only reports; execution continues, and the field then points to the new
      // popup instead of the existing one.
      if (m_confirmationPopup != null)
      {
        // One shouldn't be here already.
        DebugUtils.Assert(false, "Attempting to instantiate confirmation popup when there still is one!");
      }

      m_confirmationPopup = InstantiatePopupPrefab(m_confirmationPopupPrefab);
      // Hands this mediator to the popup's component, which requires the prefab to include that
      // component.
      m_confirmationPopup.GetComponent<SettingsMenuConfirmationPopup>().Initialise(this);
    }

    private void DestroyConfirmationPopup()
    {
      // The assertion only reports; Destroy and the reset to null still run.
      if (m_confirmationPopup == null)
      {
        // One should be here.
        DebugUtils.Assert(false, "Attempting to destroy confirmation popup when there isn't one!");
      }

      // Clearing the field lets OnPopupButton02Clicked detect, during a save-game delete, that the
      // popup is already gone.
      Destroy(m_confirmationPopup);
      m_confirmationPopup = null;
    }

    private SettingsMenuConfirmationPopup GetConfirmationPopup()
    {
      if (m_confirmationPopup == null)
      {
        // One should be here.
        DebugUtils.Assert(false, "Attempting to get confirmation popup when there isn't one!");
        // Returns null after the assertion when no popup exists.
        return null;
      }

      return m_confirmationPopup.GetComponent<SettingsMenuConfirmationPopup>();
    }

    /// <summary>
    /// Used by every flow that ends back in the main menu. Deleting a save game instead calls
    /// DestroyConfirmationPopup alone.
    /// </summary>
    private void DestroyConfirmationPopupAndResetInternalState()
    {
      DestroyConfirmationPopup();

      m_internalState = InternalState.WaitingForMainButtonPress;
    }

    /// <summary>
    /// Handles the confirmation popup button having been pressed.
    /// </summary>
    public void                 OnPopupButton01Clicked                                             ()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      // No case handles WaitingForMainButtonPress, so a stray click with no popup does nothing
      // beyond the event.
      switch (m_internalState)
      {
        case InternalState.ViewingPrivacyPolicy:
          {
            ViewPrivacyPolicy();
            break;
          }
        case InternalState.DeletingSaveGame:
          {
            DeleteSaveGame();
            break;
          }
        case InternalState.ViewingSupportLinks:
          {
            ViewSupportLinks();
            break;
          }
        case InternalState.ViewingEmailUs:
          {
            EmailUs();
            break;
          }
      }
    }

    /// <summary>
    /// Handles the confirmation popup button having been pressed.
    /// </summary>
    public void                 OnPopupButton02Clicked                                             ()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      // Every case undoes its flow and returns to WaitingForMainButtonPress.
      switch (m_internalState)
      {
        case InternalState.ViewingPrivacyPolicy:
          {
            CancelViewingPrivacyPolicy();
            break;
          }
        case InternalState.DeletingSaveGame:
          {
            // After confirming a delete, the state remains DeletingSaveGame with no popup. This
            // check makes a cancel (including Escape) a no-op while progress is being cleared.
            if (m_confirmationPopup != null)
            {
              CancelDeletingSaveGame();
            }
            break;
          }
        case InternalState.ViewingSupportLinks:
          {
            CancelViewingSupportLinks();
            break;
          }
        case InternalState.ViewingEmailUs:
          {
            CancelEmailUs();
          }
          break;
      }
    }

    /// <summary>
    /// When the Toggle button is clicked
    /// </summary>
    public void ToggleDebugProfiler()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      // Toggling requires the profiler singleton to exist, be ready and be enabled; any failed
      // check leaves the display unchanged.
      DebugAssetProfiler assetProfiler = SingletonManager.Get<DebugAssetProfiler>();
      if (assetProfiler==null)
      {
        return;
      }
      if (!assetProfiler.IsReady)
      {
        return;
      }
      if (!assetProfiler.IsEnabled)
      {
        // Disabled by default if not a development build.
        return;
      }
      // Flips visibility on each press.
      assetProfiler.ShouldDisplay = !assetProfiler.ShouldDisplay;
    }

    public void PauseHiddenObjectSceneTimer()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      // Only sets the debug flag to true; nothing here clears it.
      SingletonManager.Get<GameState>().DEBUG_ShouldPauseHiddenObjectSceneTimer = true;
    }

    public void JumpToScene()
    {
      SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

      // Blocked while any popup flow is active, like the other transitions.
      if (m_internalState == InternalState.WaitingForMainButtonPress)
      {
        m_jumpToSceneMenuSceneTransition.TransitionToScene();
      }
    }

    public void IncreasePremiumCurrency()
    {
      // Debug action that adds 100 premium currency to the save data on each call, with no state
      // check.
      SingletonManager.Get<SaveGameBehaviour>().Data.IncreasePremiumCurrency(100, false);
    }

    public void DecreasePremiumCurrency()
    {
      // Debug counterpart that removes 100 premium currency on each call.
      SingletonManager.Get<SaveGameBehaviour>().Data.DecreasePremiumCurrency(100);
    }

    /// <summary>
    /// Polls once per frame for the Escape key for as long as this component runs its coroutines.
    /// </summary>
    private IEnumerator HandleBackButtonCoroutine()
    {
      while (true)
      {
        yield return null;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
          SceneManager sceneManager = SingletonManager.Get<SceneManager>();

          // Ignores Escape while a scene switch is in progress.
          if (!sceneManager.IsSwitching())
          {
            bool backButtonWasHandledBySomethingElse = false;

            // Handlers are tried in order: networking setup first, then the social mediator, then
            // this menu. The first one that returns true consumes the key.
            backButtonWasHandledBySomethingElse = SingletonManager.Get<SetupNetworking>().HandleBackButton();
            if (!backButtonWasHandledBySomethingElse)
            {
              backButtonWasHandledBySomethingElse = m_settingsSocialMediator.HandleBackButton();
            }

            if (!backButtonWasHandledBySomethingElse)
            {
              // With no popup open, Escape acts like the back-to-map button.
              if (m_internalState == InternalState.WaitingForMainButtonPress)
              {
                OnBackToMapButtonPressed();
              }
              else
              {
                // In any popup state, Escape acts as the second (decline) button.
                this.OnPopupButton02Clicked();
              }
            }
          }
        }
      }
    }
  }
}
