/*
 * Fills a popup's title, message and button labels with text looked up from the
 * LocalisationBehaviour singleton by key, and forwards main-button clicks to the mediator.
 * Initialise must run before OnMainButtonClicked, because m_mediator is dereferenced without a
 * null check.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using UnityEngine;

namespace HSecrets
{
    public class HOSRoundStartPopup : MonoBehaviour
    {
        #region Serialised Variables
        [SerializeField] private UILabel m_titleLabel;
        [SerializeField] private UILabel m_messageLabel;
        [SerializeField] private UILabel m_buttonLabel;
        #endregion

        private HOSMediator m_mediator;
        
        public void Initialise(HOSMediator mediator)
        {
            m_mediator = mediator;
        }
        
        private void SetLocalisedText(UILabel label, string textKey)
        {
            // The singleton is fetched on every call rather than cached.
            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            label.text = localisationBehaviour.GetText(textKey);
        }
        
        public void SetTitleLocalised(string textKey)
        {
            SetLocalisedText(m_titleLabel, textKey);
        }

        public void SetMessageLocalised(string textKey)
        {
            SetLocalisedText(m_messageLabel, textKey);
        }

        public void SetButtonTextLocalised(string textKey)
        {
            SetLocalisedText(m_buttonLabel, textKey);
        }

        public void OnMainButtonClicked()
        {
            m_mediator.OnPopupMainButtonClicked();
        }
    }
}
