/*
 * Routes the close button and four game-mode buttons of a popup to whichever mediator it was
 * given: the map mediator receives a numbered button call, and the HOS mediator receives a typed
 * button value. Each handler checks both mediators separately, so the same popup works on the map
 * screen and inside a HOS scene. If both Initialise overloads have been called, a click reaches
 * the map mediator first and then the HOS mediator.
 */
using UnityEngine;
using Belviro;

namespace HSecrets
{
    public class GameModePopup : MonoBehaviour
    {        
        /// <summary>
        /// Set by the MapMediator overload of Initialise. It stays null when only the HOS overload
        /// is used.
        /// </summary>
        private MapMediator m_mapMediator;
        /// <summary>
        /// Set by the HOSMediator overload of Initialise. It stays null when only the map overload
        /// is used.
        /// </summary>
        private HOSMediator m_hosMediator;

        public void Initialise(MapMediator mediator)
        {
            m_mapMediator = mediator;
        }

        public void Initialise(HOSMediator mediator)
        {
            m_hosMediator = mediator;
        }

        public void OnPopupCloseButtonClicked()
        {
            if (m_mapMediator != null)
            {
                m_mapMediator.OnPopupCloseButtonClicked();
            }            
            
            if (m_hosMediator != null)
            {
                m_hosMediator.OnButtonClicked(HOSMediator.HOSButtonType.ClosePopup);
            }
        }

        /// <summary>
        /// Button 01 selects Combo. Buttons 02, 03 and 04 below select ChainReaction, Selection and
        /// Cascade in that order, so the button numbering has to stay in line with the
        /// HOSButtonType values.
        /// </summary>
        public void OnPopupButton01Clicked()
        {
            if (m_mapMediator != null)
            {
                m_mapMediator.OnPopupButton01Clicked();
            }

            if (m_hosMediator != null)
            {
                m_hosMediator.OnButtonClicked(HOSMediator.HOSButtonType.SelectComboMode);
            }
        }

        public void OnPopupButton02Clicked()
        {
            if (m_mapMediator != null)
            {
                m_mapMediator.OnPopupButton02Clicked();
            }

            if (m_hosMediator != null)
            {
                m_hosMediator.OnButtonClicked(HOSMediator.HOSButtonType.SelectChainReactionMode);
            }
        }

        public void OnPopupButton03Clicked()
        {
            if (m_mapMediator != null)
            {
                m_mapMediator.OnPopupButton03Clicked();
            }

            if (m_hosMediator != null)
            {
                m_hosMediator.OnButtonClicked(HOSMediator.HOSButtonType.SelectSelectionMode);
            }
        }

        public void OnPopupButton04Clicked()
        {
            if (m_mapMediator != null)
            {
                m_mapMediator.OnPopupButton04Clicked();
            }

            if (m_hosMediator != null)
            {
                m_hosMediator.OnButtonClicked(HOSMediator.HOSButtonType.SelectCascadeMode);
            }
        }
    }
}
