/*
 * Forwards the two buttons of a clue-pieces prompt popup to the map mediator, which must be
 * supplied through Initialise before either button is pressed.
 */
using UnityEngine;
using Belviro;

namespace HSecrets
{
    public class CluePiecesPromptPopup : MonoBehaviour
    {
        private MapMediator m_mediator;

        public void Initialise(MapMediator mediator)
        {
            m_mediator = mediator;
        }        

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
