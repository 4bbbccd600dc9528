/*
 * Configures the popup shown for a locked map location: it sets its title, message, button and
 * counter labels, picks between a green and a yellow main button, and forwards close and
 * main-button clicks to the map mediator. Text is resolved through the LocalisationBehaviour
 * singleton on each call. Substituted values are inserted with string.Format into the localised
 * template, so templates use {0}-style placeholders. Initialise must run before any click reaches
 * the mediator.
 */
using UnityEngine;
using Belviro;
using Belviro.Localisation;

namespace HSecrets
{
    public class MapLockedLocationPopup : MonoBehaviour
    {
        [SerializeField] private UILabel m_titleLabel = null;
        [SerializeField] private UILabel m_messageLabel = null;
        [SerializeField] private UILabel m_buttonLabel = null;
        [SerializeField] private UILabel m_pgcLabel = null;
        [SerializeField] private UILabel m_clueNumberLabel = null;

        /// <summary>
        /// HideCloseButton dereferences this without a null check, so it must be assigned.
        /// </summary>
        [SerializeField] private GameObject m_closeButton = null;

        /// <summary>
        /// The green and yellow buttons are null-checked wherever they are used, so a prefab may
        /// omit either one.
        /// </summary>
        [SerializeField] private GameObject m_greenButton = null;        
        [SerializeField] private GameObject m_yellowButton = null;        
        /// <summary>
        /// Optional label that mirrors m_buttonLabel whenever SetButtonTextLocalised runs.
        /// </summary>
        [SerializeField] private UILabel m_greenButtonLabel = null;        

        private MapMediator m_mediator;

        public void Initialise(MapMediator mediator)
        {
            m_mediator = mediator;
        }        

        private void SetLocalisedText(UILabel label, string textKey)
        {
            LocalisationBehaviour localisationBehaviour = Belviro.Core.SingletonManager.Get<LocalisationBehaviour>();
            label.text = localisationBehaviour.GetText(textKey);
        }        
        
        /// <summary>
        /// The localised template is formatted with the int using default formatting, so 1500 is
        /// inserted as "1500" without group separators.
        /// </summary>
        private void SetLocalisedTextWithSubstitution(UILabel label, string textKey, int substitution)
        {
            LocalisationBehaviour localisationBehaviour = Belviro.Core.SingletonManager.Get<LocalisationBehaviour>();
            label.text = string.Format(localisationBehaviour.GetText(textKey), substitution);
        }

        private void SetLocalisedTextWithSubstitution(UILabel label, string textKey, string substitution)
        {
            LocalisationBehaviour localisationBehaviour = Belviro.Core.SingletonManager.Get<LocalisationBehaviour>();
            label.text = string.Format(localisationBehaviour.GetText(textKey), substitution);
        }

        /// <summary>
        /// ShowYellowButton and ShowGreenButton are mutually exclusive: each shows one button and
        /// hides the other, and a missing button is skipped.
        /// </summary>
        public void ShowYellowButton()
        {
            if (m_yellowButton != null)
            {
                m_yellowButton.SetActive(true);
            }

            if (m_greenButton != null)
            {
                m_greenButton.SetActive(false);
            }
        }

        public void ShowGreenButton()
        {
            if (m_yellowButton != null)
            {
                m_yellowButton.SetActive(false);
            }

            if (m_greenButton != null)
            {
                m_greenButton.SetActive(true);
            }
        }

        public void SetTitleLocalised(string textKey)
        {
            SetLocalisedText(m_titleLabel, textKey);
        }

        public void SetMessageLocalised(string textKey)
        {
            SetLocalisedText(m_messageLabel, textKey);
        }

        public void SetMessageLocalisedWithSubstitution(string textKey, int substitution)
        {
            SetLocalisedTextWithSubstitution(m_messageLabel, textKey, substitution);
        }
        public void SetMessageLocalisedWithSubstitution(string textKey, string substitution)
        {
            SetLocalisedTextWithSubstitution(m_messageLabel, textKey, substitution);
        }

        /// <summary>
        /// Sets the main button label and copies the same key to the green button's label if one
        /// exists, so both stay in sync whichever button is showing.
        /// </summary>
        public void SetButtonTextLocalised(string textKey)
        {
            SetLocalisedText(m_buttonLabel, textKey);
            if (m_greenButtonLabel != null)
            {
                SetLocalisedText(m_greenButtonLabel, textKey);
            }
        }

        /// <summary>
        /// Both counter setters write raw text and skip localisation.
        /// </summary>
        public void SetPGCText(string text)
        {
            m_pgcLabel.text = text;
        }

        public void SetClueNumberText(string text)
        {
            m_clueNumberLabel.text = text;
        }

        /// <summary>
        /// Unlike SetButtonTextLocalised, this formatted variant updates only m_buttonLabel and
        /// leaves the green button label unchanged.
        /// </summary>
        public void SetButtonTextLocalisedWithSubstitution(string textKey, int substitution)
        {
            SetLocalisedTextWithSubstitution(m_buttonLabel, textKey, substitution);
        }

        public void HideCloseButton()
        {
            m_closeButton.SetActive(false);
        }

        /// <summary>
        /// Close and main buttons forward to the mediator unconditionally.
        /// </summary>
        public void OnCloseButtonClicked()
        {
            m_mediator.OnPopupCloseButtonClicked();
        }

        public void OnMainButtonClicked()
        {
            m_mediator.OnPopupMainButtonClicked();
        }

    }
}
