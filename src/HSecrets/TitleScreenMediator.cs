/*
 * Drives the title screen. It shows the app version and waits, in a fixed order, for the Facebook,
 * setting data, save game, push and social singletons. It then marks the game area as startup,
 * updates the social connect button and may offer a social connect popup. It also logs the in-game
 * currency levels to telemetry and increments a persisted run count. In parallel, a coroutine
 * handles Escape by toggling a quit confirmation popup, unless networking or the social helper
 * takes the key first.
 */
using UnityEngine;
using System.Collections;
using Belviro.Social;
using Belviro.Network.Analytics;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.PushNotifications;
using Belviro.Social.Facebook;


namespace HSecrets {

public class TitleScreenMediator : MonoBehaviour
{
    /// <summary>
    /// Records whether the back-button confirmation popup is open. Escape switches between the two
    /// values.
    /// </summary>
    private enum InternalState
    {
        WaitingForMainButtonPress,
        ShowingBackButtonConfirmationPopup
    }
    /// <summary>
    /// PlayerPrefs key for the number of runs that completed Start. The upsell frequency check
    /// reads it before it is incremented.
    /// </summary>
    private const string GAME_RUN_COUNT_KEY = "GameRunCount";

    [SerializeField]
    private SceneTransition m_sceneTransitionOnComplete;
    [SerializeField]
    private UIButton m_socialConnectButton;
    [SerializeField]
    private UILabel m_versionText;
    [SerializeField]
    private GameObject m_confirmationPopupPrefab;
    [SerializeField]
    private GameObject m_popupRoot;

    /// <summary>
    /// Holds the popup instance while it is shown and null otherwise.
    /// </summary>
    GameObject m_confirmationPopup;
    InternalState m_internalState;

    private IEnumerator Start()
    {
        // Started first so Escape is handled even while Start is still waiting on services.
        StartCoroutine(HandleBackButtonCoroutine());

        while(!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
        {
            yield return null;
        }
        Belviro.ApplicationSettings appSettings = SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings;
        // Example: bundle version 1.2.3 is shown as "v1.2.3".
        string appVersionDescription = string.Format("v{0}", appSettings.bundleVersion);
        if(m_versionText != null) 
        {
            m_versionText.text = appVersionDescription;
        }

        // Each wait polls once per frame. The steps below use all of these singletons.
        while(!SingletonManager.IsReady<FacebookManager>())
        {
            yield return null;
        }

        while (!SingletonManager.IsReady<SettingData>())
        {
            yield return null;
        }
        
        while (!SingletonManager.IsReady<SaveGameBehaviour>())
        {
            yield return null;
        }

        while(!SingletonManager.IsReady<PushManager>())
        {
            yield return null;
        }

        while (!SingletonManager.IsReady<SocialManager>())
        {
            yield return null;
        }

        SingletonManager.Get<GameState>().CurrentGameArea = GameState.GameArea.Startup;

        // The argument has no effect. The button is shown whenever the player is not logged into
        // every social network.
        SetSocialConnectButtonState(false);
        // Runs before IncrementGameRunCount, so the frequency check sees the count from earlier
        // runs, which is 0 on the first run.
        ShowSocialConnectUpsellIfAppropriate();

        TelemetryParams telemetryParams = new TelemetryParams();
        SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
        SettingData settingData = SingletonManager.Get<SettingData>();
        HSecretsTelemetry.AddCurrentInGameCurrencyLevels(telemetryParams, saveGame, settingData);
        SingletonManager.Get<TelemetryManager>().LogEvent("StartupInGameCurrencyLevels", telemetryParams);

        // Only runs that get past every wait above are counted.
        IncrementGameRunCount();
    }   


    private int GetGameRunCount()
    {
        // A missing key counts as zero runs.
        if(PlayerPrefs.HasKey(GAME_RUN_COUNT_KEY))
        {
            return PlayerPrefs.GetInt(GAME_RUN_COUNT_KEY);
        }

        return 0;
    }

    private void IncrementGameRunCount()
    {
        int gameRunCount = GetGameRunCount();
        PlayerPrefs.SetInt(GAME_RUN_COUNT_KEY, (gameRunCount + 1));
    }

    /// <summary>
    /// Takes a bool so it can serve as the popup callback below.
    /// </summary>
    private void SetSocialConnectButtonState(bool result)
    {
        if(m_socialConnectButton != null)
        {
            bool isLoggedIntoAllSocialNetworks = SocialHelper.IsLoggedIntoAllSocialNetworks();
            // Show button if we're not logged into all social networks
            m_socialConnectButton.gameObject.SetActive(!isLoggedIntoAllSocialNetworks);
        }
    }

    private void ShowSocialConnectUpsellIfAppropriate()
    {
        if(!SocialHelper.IsLoggedIntoASocialNetwork() && ShouldShowSocialConnectUpsellPopup())
        {
            ShowSocialConnectUpsellPopup();
        }
    }

    private bool ShouldShowSocialConnectUpsellPopup()
    {
        SettingData settings = SingletonManager.Get<SettingData>();

        if(settings.ShouldShowFacebookUpsell())
        {
            int showFrequency = settings.GetFacebookUpsellShowFrequency();
            int gameRunCount = GetGameRunCount();
            // The popup shows when the count is a multiple of the frequency. With frequency 3,
            // counts 0, 3 and 6 show it, while 1 and 2 do not. A frequency of zero throws
            // DivideByZeroException.
            if((gameRunCount % showFrequency) == 0)
            {
                return true;
            }
        }

        return false;
    }

    private void ShowSocialConnectUpsellPopup()
    {
        // The button-state method is passed as the callback, so the popup can have the button
        // refreshed afterwards.
        SocialHelper.ShowSocialConnectionPopup("TitleScreen", string.Empty, SetSocialConnectButtonState);
    }

    public void SendGameEvent(System.Enum eventType)
    {
        // An event sent before the router is ready is not sent. It is only reported through a
        // debug assertion.
        if(SingletonManager.IsReady<GameEventRouter>())
        {
            SingletonManager.Get<GameEventRouter>().SendEvent(eventType, this.gameObject);
        }
        else
        {
            DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
        }
    }

    public void OnPlayClicked()
    {
        SingletonManager.Get<PushManager>().RegisterForPushNotifications();
        // This call goes to the router directly, so unlike SendGameEvent it does not check that
        // the router is ready.
        SingletonManager.Get<GameEventRouter>().SendEvent(SplashGameEvents.StopTitleLoop, this.gameObject);

        SendGameEvent(SplashGameEvents.PlayButtonPressed);

        if(m_sceneTransitionOnComplete != null)
        {
            m_sceneTransitionOnComplete.TransitionToScene();
        }
    }

    public void OnSocialConnectButtonClicked()
    {
        SendGameEvent(SplashGameEvents.GenericButtonPressed);
        ShowSocialConnectUpsellPopup();
    }

    IEnumerator HandleBackButtonCoroutine()
    {
        while(true)
        {
            yield return null; // Allow for state changes
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                var sceneManager = SingletonManager.Get<SceneManager>();
                // Escape presses during a scene switch are ignored.
                if(sceneManager.IsSwitching() == false)
                {
                    bool backButtonWasHandledBySomethingElse = false;

                    // Networking gets the first claim on the key, then SocialHelper. The title
                    // screen toggles its own popup only when both return false.
                    backButtonWasHandledBySomethingElse = SingletonManager.Get<SetupNetworking>().HandleBackButton();

                    // If we didn't handle the Back button, see if the SocialHelper can
                    if(backButtonWasHandledBySomethingElse == false)
                    {
                        backButtonWasHandledBySomethingElse = SocialHelper.HandleBackButton();

                        if(backButtonWasHandledBySomethingElse == false)
                        {
                            // Escape while the popup is open closes it, so repeated presses
                            // alternate between showing and hiding it.
                            switch(m_internalState)
                            {
                                case InternalState.WaitingForMainButtonPress:
                                    ShowBackButtonConfirmationPopup();
                                    break;

                                case InternalState.ShowingBackButtonConfirmationPopup:
                                    HideBackButtonConfirmationPopup();
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }

    GameObject InstantiatePopupPrefab(GameObject prefab)
    {
        GameObject instantiatedObject = Instantiate(prefab) as GameObject;
        instantiatedObject.SetParentTransformIdentityLocalTransforms(m_popupRoot.transform);

        return instantiatedObject;
    }

    void ShowBackButtonConfirmationPopup()
    {
        // This guards against an earlier popup still existing when a new one is about to replace
        // the reference.
        if(m_confirmationPopup != null)
        {
            DebugUtils.Assert(false, "Attempting to instantiate confirmation popup when there still is one!");
        }
        m_confirmationPopup = InstantiatePopupPrefab(m_confirmationPopupPrefab);
        m_confirmationPopup.GetComponent<SettingsMenuConfirmationPopup>().Initialise(this);

        m_internalState = InternalState.ShowingBackButtonConfirmationPopup;
    }

    void HideBackButtonConfirmationPopup()
    {
        if(m_confirmationPopup == null)
        {
            DebugUtils.Assert(false, "Attempting to destroy confirmation popup when there isn't one!");
        }
        // The field is cleared after Destroy, so the next Escape creates a fresh popup without
        // tripping the assertion above.
        Destroy(m_confirmationPopup);
        m_confirmationPopup = null;

        m_internalState = InternalState.WaitingForMainButtonPress;
    }

    public void OnPopupButton01Clicked()
    {
        // In the Unity editor, Application.Quit has no effect.
        Application.Quit();
    }

    public void OnPopupButton02Clicked()
    {
       // Closes the popup and resets the state, the same as a second Escape press.
       HideBackButtonConfirmationPopup();
    }
}

}
