/*
 * Drives a tutorial dialog that shows one of two speaker presentations. Each presentation is a
 * visual plus its own label: m_dakota with m_messageLabelDakota, or m_crookshank with
 * m_messageLabelCrookshank. The dialog also has an optional button with a fade background, and a
 * pointer. A click is forwarded to whichever mediator ShowButton received.
 */
using HSecrets;
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using UnityEngine;

namespace HSecrets
{
    public class HOSTutorialBoxPopup : MonoBehaviour
    {
        #region Serialised Variables
        [SerializeField] private UILabel m_messageLabelDakota;
        [SerializeField] private UILabel m_messageLabelCrookshank;
        [SerializeField] private GameObject m_button;
        [SerializeField] private UILabel m_buttonLabel;
        [SerializeField] private GameObject m_fadeBackground;
        [SerializeField] private UISprite m_dakota;
        [SerializeField] private UITexture m_crookshank;
        [SerializeField] private GameObject m_pointer;
        #endregion

        /// <summary>
        /// At most one mediator of each kind is stored. Each is set only by its ShowButton overload
        /// and is never cleared.
        /// </summary>
        private HOSMediator m_hosMediator;
        private MapMediator m_mapMediator;
        
        private void SetLocalisedText(UILabel label, string textKey)
        {
            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            label.text = localisationBehaviour.GetText(textKey);
        }

        /// <summary>
        /// Writes the same text to both labels, so the message is correct whichever speaker is
        /// shown later.
        /// </summary>
        public void SetMessageLocalised(string textKey)
        {
            SetLocalisedText(m_messageLabelDakota, textKey);
            SetLocalisedText(m_messageLabelCrookshank, textKey);
        }

        public void SetButtonTextLocalised(string textKey)
        {
            SetLocalisedText(m_buttonLabel, textKey);
        }

        /// <summary>
        /// Stores the HOS mediator and shows the button together with the fade background.
        /// </summary>
        public void ShowButton(HOSMediator mediator)
        {
            m_hosMediator = mediator;
            m_button.SetActive(true);
            m_fadeBackground.SetActive(true);
        }

        public void ShowButton(MapMediator mediator)
        {
            m_mapMediator = mediator;
            m_button.SetActive(true);
            m_fadeBackground.SetActive(true);
        }

        /// <summary>
        /// Hides the button and background but keeps the stored mediators, so clicks after a later
        /// ShowButton still reach earlier ones.
        /// </summary>
        public void HideButton()
        {
            m_button.SetActive(false);
            m_fadeBackground.SetActive(false);
        }

        /// <summary>
        /// The two Show methods are exclusive: each one deactivates the other speaker's visual and
        /// label.
        /// </summary>
        public void ShowDakota()
        {
            m_crookshank.gameObject.SetActive(false);
            m_messageLabelCrookshank.gameObject.SetActive(false);
            m_dakota.gameObject.SetActive(true);
            m_messageLabelDakota.gameObject.SetActive(true);
        }

        public void ShowCrookshank()
        {
            m_dakota.gameObject.SetActive(false);
            m_messageLabelDakota.gameObject.SetActive(false);
            m_crookshank.gameObject.SetActive(true);
            m_messageLabelCrookshank.gameObject.SetActive(true);
        }

        public void ShowPointer()
        {
            m_pointer.SetActive(true);
        }
        
        public void HidePointer()
        {
            m_pointer.SetActive(false);
        }

        /// <summary>
        /// If both overloads of ShowButton have been called, both mediators are notified, the HOS
        /// one first.
        /// </summary>
        public void OnButtonClicked()
        {
            if(m_hosMediator != null)
            {
                m_hosMediator.OnPopupMainButtonClicked();
            }
            if (m_mapMediator != null)
            {
                m_mapMediator.OnPopupMainButtonClicked();
            }
        }

        /// <summary>
        /// Sets the alpha of the first UISprite found on m_fadeBackground or its children to zero,
        /// while the object itself stays active.
        /// </summary>
        public void HideFadeBackground()
        {
             m_fadeBackground.GetComponentInChildren<UISprite>().alpha = 0.0f;
        }

        /// <summary>
        /// Divides the given value by 768 and keeps y and z. For example, 384 becomes a world x of
        /// 0.5.
        /// </summary>
        public void SetPositionX(float positionX)
        {
            Vector3 position = gameObject.transform.position;
            position.x = positionX / 768.0f;
            gameObject.transform.position = position;
        }
    }
}
