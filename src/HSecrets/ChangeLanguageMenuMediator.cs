/*
 * Runs the language-selection screen, where a language button opens a yes/no confirmation popup
 * and confirming switches the game's locale. A two-value state machine gates input: a language
 * press stores the pending locale and country code and moves to ChangingToLanguage, which makes
 * every language, test and back press do nothing until the popup closes. Confirming calls
 * ChangeLanguage, and cancelling or pressing Escape calls CancelChangingLanguage. Both destroy the
 * popup, return to WaitingForLanguageSelection and refresh the buttons so that the current
 * language's button is disabled. Start must see the localisation singleton ready before any of
 * this runs.
 */
using UnityEngine;
using System.Collections;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Localisation;

namespace HSecrets
{
    public class ChangeLanguageMenuMediator : MonoBehaviour
    {
        /// <summary>
        /// Input gate for the screen: handlers act only in WaitingForLanguageSelection, and
        /// ChangingToLanguage lasts exactly as long as a confirmation popup instance exists.
        /// </summary>
        private enum InternalState
        {
            WaitingForLanguageSelection,
            ChangingToLanguage
        }

        // Inspector variables
        [SerializeField]
        private GameObject m_popupRoot;
        /// <summary>
        /// Prefab cloned under m_popupRoot each time a language is picked; the clone is held in
        /// m_confirmationPopup.
        /// </summary>
        [SerializeField]
        private GameObject m_confirmationPopupPrefab;

        /// <summary>
        /// Used both by the back button and by Escape when no popup is open.
        /// </summary>
        [SerializeField]
        private SceneTransition m_backToSettingsSceneTransition;

        /// <summary>
        /// Matched to the current language by GameObject name suffix in ResetInternalState, so each
        /// button's name must end with its language code.
        /// </summary>
        [SerializeField]
        private UIButton[] m_languageSelectButtons;

        /// <summary>
        /// Hidden in Start unless the application profile is QA.
        /// </summary>
        [SerializeField]
        private GameObject m_testLocaleButton;

        /// <summary>
        /// Live popup instance, or null when none is open; created and destroyed only through the
        /// helpers below.
        /// </summary>
        private GameObject m_confirmationPopup;

        private ChangeLanguageMenuMediator.InternalState m_internalState;
        /// <summary>
        /// Pending language code chosen by a button, read by ChangeLanguage; empty means nothing to
        /// switch to.
        /// </summary>
        private string m_newLocale = string.Empty;
        /// <summary>
        /// Pending country code paired with m_newLocale; empty for every language except Brazilian
        /// Portuguese.
        /// </summary>
        private string m_newCountryCode = string.Empty;

        private void Awake()
        {
        }

        /// <summary>
        /// Runs as a coroutine so it can wait for LocalisationBehaviour, because ResetInternalState
        /// reads its CurrentLanguageCode; the Escape handler is started only after that wait, so it
        /// cannot act on an uninitialised screen.
        /// </summary>
        private IEnumerator Start()
        {
            while (!SingletonManager.IsReady<LocalisationBehaviour>()) {yield return null;}

            // The test-locale button stays visible only in the QA profile.
            var isQAProfile = (SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings.friendlyProfileName == ProfileFriendlyName.QA);
            if (!isQAProfile && m_testLocaleButton != null)
            {
                m_testLocaleButton.SetActive(false);
            }

            // Sets the initial enabled or disabled look of the language buttons; m_internalState
            // is already WaitingForLanguageSelection as the enum default.
            ResetInternalState();
            StartCoroutine(HandleBackButtonCoroutine());
        }

        /// <summary>
        /// Sends the event through GameEventRouter with this GameObject as sender; if the router is
        /// not ready the event is dropped and only an assert is raised.
        /// </summary>
        public void SendGameEvent(System.Enum eventType)
        {
            if( SingletonManager.IsReady<GameEventRouter>() )
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, this.gameObject);
            }
            else
            {
                DebugUtils.Assert( false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType) );
            }
        }

        /// <summary>
        /// The click event is sent even when the press is ignored because a popup is open.
        /// </summary>
        public void OnBackToSettingsButtonPressed()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            if (m_internalState == InternalState.WaitingForLanguageSelection)
            {
                m_backToSettingsSceneTransition.TransitionToScene();
            }
        }

        /// <summary>
        /// Builds the popup and fills it with localised text; languageKey is itself a localisation
        /// key substituted into the warning message, so the language name appears in the current
        /// language. The YES and NO labels go on buttons 1 and 2.
        /// </summary>
        private void SetupConfirmationPopupForLanguage(string languageKey)
        {
            InstantiateConfirmationPopup();
            var confirmationPopup = GetConfirmationPopup();
            confirmationPopup.SetTitleLocalised("SET_ChangeLanguageTitle");
            confirmationPopup.SetMessageLocalisedWithLocalisedSubstitution("SET_ChangeLanguageWarningMessage", languageKey);
            confirmationPopup.SetButtonTextLocalised(1, "SET_ConfirmButton_YES");
            confirmationPopup.SetButtonTextLocalised(2, "SET_ConfirmButton_NO");
        }

        /// <summary>
        /// Every language handler follows the same order: record the pending locale, enter
        /// ChangingToLanguage, then open the popup. Entering the state first makes a second press
        /// before confirming return early, so a second popup is never created.
        /// </summary>
        public void OnEnglishButtonPressed()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            if (m_internalState == InternalState.WaitingForLanguageSelection)
            {
                m_newLocale = "en";
                m_newCountryCode = string.Empty;
                m_internalState = InternalState.ChangingToLanguage;
                SetupConfirmationPopupForLanguage("SET_LanguageLocalisedEnglish");
            }
        }

        public void OnFrenchButtonPressed()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            if (m_internalState == InternalState.WaitingForLanguageSelection)
            {
                m_newLocale = "fr";
                m_newCountryCode = string.Empty;
                m_internalState = InternalState.ChangingToLanguage;
                SetupConfirmationPopupForLanguage("SET_LanguageLocalisedFrench");
            }
        }

        public void OnItalianButtonPressed()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            if (m_internalState == InternalState.WaitingForLanguageSelection)
            {
                m_newLocale = "it";
                m_newCountryCode = string.Empty;
                m_internalState = InternalState.ChangingToLanguage;
                SetupConfirmationPopupForLanguage("SET_LanguageLocalisedItalian");
            }
        }

        public void OnGermanButtonPressed()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            if (m_internalState == InternalState.WaitingForLanguageSelection)
            {
                m_newLocale = "de";
                m_newCountryCode = string.Empty;
                m_internalState = InternalState.ChangingToLanguage;
                SetupConfirmationPopupForLanguage("SET_LanguageLocalisedGerman");
            }
        }

        public void OnSpanishButtonPressed()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            if (m_internalState == InternalState.WaitingForLanguageSelection)
            {
                m_newLocale = "es";
                m_newCountryCode = string.Empty;
                m_internalState = InternalState.ChangingToLanguage;
                SetupConfirmationPopupForLanguage("SET_LanguageLocalisedSpanish");
            }
        }

        public void OnChineseButtonPressed()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            if (m_internalState == InternalState.WaitingForLanguageSelection)
            {
                m_newLocale = "zh";
                m_newCountryCode = string.Empty;
                m_internalState = InternalState.ChangingToLanguage;
                SetupConfirmationPopupForLanguage("SET_LanguageLocalisedChinese");
            }
        }

        public void OnRussianButtonPressed()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            if (m_internalState == InternalState.WaitingForLanguageSelection)
            {
                m_newLocale = "ru";
                m_newCountryCode = string.Empty;
                m_internalState = InternalState.ChangingToLanguage;
                SetupConfirmationPopupForLanguage("SET_LanguageLocalisedRussian");
            }
        }

        public void OnPortugueseBrazilButtonPressed()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            if (m_internalState == InternalState.WaitingForLanguageSelection)
            {
                // Brazilian Portuguese is the only choice with a country code, giving the pair
                // "pt" plus "BR" to ChangeLocaleTo.
                m_newLocale = "pt";
                m_newCountryCode = "BR";
                m_internalState = InternalState.ChangingToLanguage;
                SetupConfirmationPopupForLanguage("SET_LanguageLocalisedBRPortuguese");
            }
        }

        /// <summary>
        /// Flips the localisation behaviour's testing flag on each press; no popup or locale change
        /// is involved.
        /// </summary>
        public void OnTestLocalisationButtonPressed()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

            if (m_internalState == InternalState.WaitingForLanguageSelection)
            {
                var localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
                localisationBehaviour.IsTestingLocalisation = !localisationBehaviour.IsTestingLocalisation;
            }
        }

        /// <summary>
        /// Cancelling discards the popup without touching the locale; m_newLocale keeps its value
        /// but is overwritten by the next language press.
        /// </summary>
        private void CancelChangingLanguage()
        {
            DestroyConfirmationPopupAndResetInternalState();
        }

        /// <summary>
        /// Applies the pending selection. The current language and culture codes are read before
        /// switching so that, if ChangeLocaleTo returns false, a second ChangeLocaleTo call with
        /// the saved values is made. With an empty m_newLocale or a missing behaviour no switch is
        /// attempted, and the popup is closed in every case.
        /// </summary>
        private void ChangeLanguage()
        {
            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            if (localisationBehaviour == null)
            {
                DestroyConfirmationPopupAndResetInternalState();
                return;
            }

            if (!string.IsNullOrEmpty(m_newLocale))
            {
                string currentLanguageCode = localisationBehaviour.CurrentLanguageCode;
                string currentCultureCode = localisationBehaviour.CurrentCultureCode;

                bool switchedSuccessfully = localisationBehaviour.ChangeLocaleTo(m_newLocale, m_newCountryCode);
                if (!switchedSuccessfully)
                {
                    // restore to previous state
                    localisationBehaviour.ChangeLocaleTo(currentLanguageCode, currentCultureCode);
                }
            }

            DestroyConfirmationPopupAndResetInternalState();
        }

        /// <summary>
        /// Clones a prefab and attaches it under m_popupRoot with identity local transforms, so the
        /// popup sits at the root's origin.
        /// </summary>
        private GameObject InstantiatePopupPrefab(GameObject prefab)
        {
            GameObject popupInstance = Instantiate(prefab) as GameObject;
            popupInstance.SetParentTransformIdentityLocalTransforms(m_popupRoot.transform);
            return popupInstance;
        }

        /// <summary>
        /// The assert only reports an existing popup; instantiation still goes ahead and replaces
        /// the stored reference.
        /// </summary>
        private void InstantiateConfirmationPopup()
        {
            if (m_confirmationPopup != null)
            {
                DebugUtils.Assert(false, "Attempting to instantiate confirmation popup when there still is one!");
            }

            m_confirmationPopup = InstantiatePopupPrefab(m_confirmationPopupPrefab);
            // Hands this mediator to the popup component.
            m_confirmationPopup.GetComponent<SettingsMenuConfirmationPopup>().Initialise(this);
        }

        /// <summary>
        /// As in InstantiateConfirmationPopup, the assert reports a missing popup but Destroy and
        /// the reset still run.
        /// </summary>
        private void DestroyConfirmationPopup()
        {
            if (m_confirmationPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to destroy confirmation popup when there isn't one!");
            }

            // destroy the instantiated version of the object
            Destroy(m_confirmationPopup);
            m_confirmationPopup = null;
        }

        /// <summary>
        /// Returns null after the assert when no popup exists.
        /// </summary>
        private SettingsMenuConfirmationPopup GetConfirmationPopup()
        {
            if (m_confirmationPopup == null)
            {
                DebugUtils.Assert(false, "Attempting to get confirmation popup when there isn't one!");
                return null;
            }

            return m_confirmationPopup.GetComponent<SettingsMenuConfirmationPopup>();
        }

        /// <summary>
        /// Single exit path from ChangingToLanguage, shared by confirm and cancel, so the state and
        /// the button highlighting are restored together.
        /// </summary>
        private void DestroyConfirmationPopupAndResetInternalState()
        {
            DestroyConfirmationPopup();

            m_internalState = InternalState.WaitingForLanguageSelection;
            ResetInternalState();
        }

        /// <summary>
        /// Refreshes the language buttons rather than m_internalState. It disables and recolours
        /// the button whose name ends with the current language code and enables the rest, skipping
        /// inactive buttons; for example, with "fr" current, a button named with an "fr" suffix is
        /// disabled. An empty code leaves all buttons as they are.
        /// </summary>
        private void ResetInternalState()
        {
            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            string currentLanguageCode = localisationBehaviour.CurrentLanguageCode;

            if (!string.IsNullOrEmpty(currentLanguageCode))
            {
                foreach (UIButton languageButton in m_languageSelectButtons)
                {
                    if (!languageButton.gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    if (languageButton.name.EndsWith(currentLanguageCode))
                    {
                        languageButton.isEnabled = false;
                        languageButton.UpdateColor(false, true);
                    }
                    else
                    {
                        languageButton.isEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Confirm handler for the popup.
        /// </summary>
        public void OnPopupButton01Clicked()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );
            ChangeLanguage();
        }

        /// <summary>
        /// Cancel handler for the popup; Escape also routes here while a popup is open.
        /// </summary>
        public void OnPopupButton02Clicked()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );
            CancelChangingLanguage();
        }

        /// <summary>
        /// Polls Escape once per frame. It yields first, so the frame that starts it is never
        /// handled. Presses are ignored while a scene switch is in progress, and SetupNetworking
        /// gets the first chance to consume them; otherwise Escape leaves the screen, or acts as NO
        /// when a popup is open.
        /// </summary>
        private IEnumerator HandleBackButtonCoroutine()
        {
            while (true)
            {
                yield return null;

                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    SceneManager sceneManager = SingletonManager.Get<SceneManager>();
                    if (!sceneManager.IsSwitching())
                    {
                        bool backButtonWasHandledBySomethingElse = false;
                        backButtonWasHandledBySomethingElse = SingletonManager.Get<SetupNetworking>().HandleBackButton();

                        if (!backButtonWasHandledBySomethingElse)
                        {
                            if (m_internalState == InternalState.WaitingForLanguageSelection)
                            {
                                OnBackToSettingsButtonPressed();
                            }
                            else
                            {
                                OnPopupButton02Clicked();
                            }
                        }
                    }
                }
            }
        }
    }
}
