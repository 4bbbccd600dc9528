/*
 * Forwards the close button and two option buttons of the rate-us popup to the map mediator set by
 * Initialise.
 */
using UnityEngine;
using Belviro;

namespace HSecrets
{
    public class RateUsPopup : MonoBehaviour
    {
        private MapMediator m_mediator;

        public void Initialise(MapMediator mediator)
        {
            m_mediator = mediator;
        }        

        public void OnCloseButtonClicked()
        {
            m_mediator.OnPopupCloseButtonClicked();
        }

        /// <summary>
        /// Each option button is reported by number, so the mediator decides what each choice does.
        /// </summary>
        public void OnPopupButton01Clicked()
        {
            m_mediator.OnPopupButton01Clicked();
        }
        
        public void OnPopupButton02Clicked()
        {
            m_mediator.OnPopupButton02Clicked();
        }
    }
}
