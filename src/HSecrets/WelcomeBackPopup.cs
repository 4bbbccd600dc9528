/*
 * Closing the welcome-back popup hands control back to the map mediator so the map flow can
 * continue.
 */
using UnityEngine;

namespace HSecrets
{
    public class WelcomeBackPopup : MonoBehaviour
    {
        private MapMediator m_mediator;        

        public void Initialise(MapMediator mediator)
        {
            m_mediator = mediator;
        }

        public void OnCloseButtonClicked()
        {
            m_mediator.ContinueAfterWelcomeBackPopup();
        }
    }
}
