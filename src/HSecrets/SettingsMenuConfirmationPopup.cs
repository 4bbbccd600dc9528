/*
 * Shows a two-button confirmation popup that several kinds of scene mediator can share. An owner
 * registers itself through the Initialise overload for its type, then sets the title, message and
 * button texts by localisation key, with the message optionally formatted around a second
 * localised string. When either button is clicked, the click is forwarded to every mediator
 * registered so far, each through its own button 1 or button 2 handler, and three of them are
 * first sent a generic button game event.
 */
using Belviro.Core;
using Belviro.Localisation;
using Belviro;
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Mediator for a 'confirmation' dialog popup (e.g. Clear Data All the Data), which give the player a final chance to
    /// abort the user-triggered action.
    /// </summary>
	public class SettingsMenuConfirmationPopup : MonoBehaviour 
	{
        // Labels for popup title and message text and the two buttons on the popup
        [SerializeField]
        private UILabel m_titleLabel;
        [SerializeField]
        private UILabel m_messageLabel;
        [SerializeField]
        private UILabel m_buttonLabel_01;
        [SerializeField]
        private UILabel m_buttonLabel_02;

        #region Mediators
        /// <summary>
        /// Each stays null until its Initialise overload runs; none is serialized, so nothing set
        /// in the Inspector fills them.
        /// </summary>
        private SettingsMenuMediator m_settingsMenuMediator;
        private ChangeLanguageMenuMediator m_changeLanguageMenuMediator;
        private MapMediator m_mapMediator;
        private TitleScreenMediator m_titleScreenMediator;
        private DialogueSceneMediator m_dialogueSceneMediator;
        private HOSMediator m_hosMediator;
		private SettingsSocialMediator m_settingsSocialMediator;
        #endregion

        #region Initialisation
        /// <summary>
        /// No overload clears the other fields, so a popup initialised by two different mediators
        /// forwards clicks to both.
        /// </summary>
        public void Initialise(SettingsMenuMediator mediator) { m_settingsMenuMediator = mediator; }
        public void Initialise(ChangeLanguageMenuMediator mediator) { m_changeLanguageMenuMediator = mediator; }
        public void Initialise(MapMediator mediator) { m_mapMediator = mediator; }
        public void Initialise(TitleScreenMediator mediator) { m_titleScreenMediator = mediator; }
        public void Initialise(DialogueSceneMediator mediator) { m_dialogueSceneMediator = mediator; }
        public void Initialise(HOSMediator mediator) { m_hosMediator = mediator; }
		public void Initialise(SettingsSocialMediator settingsSocialMediator){m_settingsSocialMediator = settingsSocialMediator;}
        #endregion

        #region Localisation
        /// <summary>
        /// localisation    
        /// </summary>
        private void SetLocalisedText(UILabel label, string textKey)
        {
            // The localisation singleton is fetched on every call rather than cached, so text
            // comes from whichever instance is current at that moment.
            Belviro.Localisation.LocalisationBehaviour localisationBehaviour = Belviro.Core.SingletonManager.Get<Belviro.Localisation.LocalisationBehaviour>();
            label.text = localisationBehaviour.GetText(textKey);
        }

        private void SetLocalisedTextWithLocalisedSubstitution(UILabel label, string textKey, string substitutionKey)
        {
            Belviro.Localisation.LocalisationBehaviour localisationBehaviour = Belviro.Core.SingletonManager.Get<Belviro.Localisation.LocalisationBehaviour>();
            string localisedSubstitutionString = localisationBehaviour.GetText(substitutionKey);
            // The localised text is the format string and the localised substitution fills {0};
            // e.g. if textKey resolves to "Delete {0}?" and substitutionKey to "all data", the
            // label reads "Delete all data?". A template that uses {1} or higher makes
            // string.Format throw a FormatException.
            label.text =  string.Format(localisationBehaviour.GetText(textKey), localisedSubstitutionString);
        }
        public void SetTitleLocalised(string textKey)
        {
            SetLocalisedText(m_titleLabel, textKey);
        }
        public void SetMessageLocalised(string textKey)
        {
            SetLocalisedText(m_messageLabel, textKey);
        }
        public void SetMessageLocalisedWithLocalisedSubstitution(string textKey, string substitutionKey)
        {
            SetLocalisedTextWithLocalisedSubstitution(m_messageLabel, textKey, substitutionKey);
        }
        public void SetButtonTextLocalised(int index, string textKey)
        {
            // Only 1 selects the first button; every other index, including 0, 2 or a negative,
            // sets the second.
            if (index == 1)
            {
                SetLocalisedText(m_buttonLabel_01, textKey);
            }
            else
            {
                SetLocalisedText(m_buttonLabel_02, textKey);
            }
        }
        #endregion

        #region Method(s) called via Editor
        // For these we'll tell our in-scene parent mediator about the button press as it's the class that
        // fires up the dialog popup (it does all that stuff on behalf of this dialog popup).
        public void OnButton01Clicked() 
        {
            // The checks are independent ifs, not else-ifs, so every registered mediator is told,
            // in this fixed order.
            if (m_settingsMenuMediator != null)
            {
                m_settingsMenuMediator.OnPopupButton01Clicked();
            }

            if (m_changeLanguageMenuMediator != null)
            {
                m_changeLanguageMenuMediator.OnPopupButton01Clicked();
            }

            if (m_mapMediator != null)
            {
                // Map, title screen and HOS mediators get a game event before their click handler
                // runs; the title screen is sent a MapGameEvent value.
                m_mapMediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

                m_mapMediator.OnPopupButton01Clicked();
            }

            if (m_titleScreenMediator != null)
            {
                m_titleScreenMediator.SendGameEvent(MapGameEvent.OtherGenericButtonPressed);

                m_titleScreenMediator.OnPopupButton01Clicked();
            }

            if (m_dialogueSceneMediator != null)
            {
                m_dialogueSceneMediator.OnPopupButton01Clicked();
            }

            if (m_hosMediator != null)
            {
                m_hosMediator.SendGameEvent(HOSGameEvent.GenericButtonPressed);

                m_hosMediator.OnPopupButton01Clicked();
            }

			if (m_settingsSocialMediator != null)
			{
				// The social settings mediator is the only one without an OnPopupButton01Clicked
				// handler; button 1 maps to its yes action.
				m_settingsSocialMediator.OnYesButtonClicked();
			}
        }
        /// <summary>
        /// Mirrors OnButton01Clicked in order and game events; only the handler each mediator
        /// receives changes, to its button 2 version.
        /// </summary>
        public void OnButton02Clicked() 
        {
            if (m_settingsMenuMediator != null)
            {
                m_settingsMenuMediator.OnPopupButton02Clicked();
            }

            if (m_changeLanguageMenuMediator != null)
            {
                m_changeLanguageMenuMediator.OnPopupButton02Clicked();
            }

            if (m_mapMediator != null)
            {
                m_mapMediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

                m_mapMediator.OnPopupButton02Clicked();
            }

            if (m_titleScreenMediator != null)
            {
                m_titleScreenMediator.SendGameEvent(MapGameEvent.OtherGenericButtonPressed);

                m_titleScreenMediator.OnPopupButton02Clicked();
            }

            if (m_dialogueSceneMediator != null)
            {
                m_dialogueSceneMediator.OnPopupButton02Clicked();
            }

            if (m_hosMediator != null)
            {
                m_hosMediator.SendGameEvent(HOSGameEvent.GenericButtonPressed);

                m_hosMediator.OnPopupButton02Clicked();
            }

			if (m_settingsSocialMediator != null)
			{
				// Button 2 maps to the social settings no action.
				m_settingsSocialMediator.OnNoButtonClicked();
			}
        }
        #endregion
    }
}
