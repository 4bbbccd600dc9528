/*
 * Shows the player's premium currency count on a label and gives the coin icon's world position. A
 * click sends a generic button event and notifies the mediator stored by Initialise.
 */
using UnityEngine;
using System;
using Belviro.Core;
using Belviro.GameEvents;

namespace HSecrets
{
    public class MapPremiumCurrencyDisplay : MonoBehaviour
    {
        #region Editor Variables

        [SerializeField]
        private UILabel m_label;

        [SerializeField]
        private UISprite m_coinIcon;

        #endregion Editor Variables

        private MapMediator m_mediator;
        
        private void OnDestroy()
        {
            m_mediator = null;
        }

        public void Initialise(MapMediator mediator, int premiumCurrency)
        {
            m_mediator = mediator;

            SetLabel(premiumCurrency, mediator);
        }

        public void SetLabel(int premiumCurrency, MapMediator mediator)
        {
            // The count is written as plain digits; for example, 1500 shows as "1500".
            m_label.text = premiumCurrency.ToString();
        }

        public Vector3 GetCoinPosition() {
            return m_coinIcon.transform.position;
        }

        public void SendGameEvent(Enum eventType)
        {
            // If the router is not ready, no event is sent and a debug assertion names the event
            // instead.
            if (SingletonManager.IsReady<GameEventRouter>())
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
            else
                DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
        }

        public void OnClick()
        {
            SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
            // Relies on Initialise having set m_mediator; OnDestroy clears it.
            m_mediator.OnPremiumCurrencyDisplayClicked(this);
        }
    }
}
