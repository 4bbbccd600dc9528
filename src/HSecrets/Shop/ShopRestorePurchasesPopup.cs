/*
 * Asks the player whether to restore earlier purchases and reports the answer to a single handler.
 * Initialise stores the map flag and the handler. Each button click first sends a game event from
 * the map set or the other set, then calls the handler with true for yes or false for no. The
 * handler is not cleared after use, so repeated clicks call it again.
 */
using System;
using HSecrets;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Localisation;
using UnityEngine;

namespace HSecrets.Shop
{
    public class ShopRestorePurchasesPopup : MonoBehaviour
    {
        /// <summary>
        /// restorePurchases is true for the yes button and false for the no button.
        /// </summary>
        public delegate void OnDialogFinishedHandler(bool restorePurchases);
        private OnDialogFinishedHandler m_onDialogFinishedHandler;
        private bool m_isOnMap;

        public void Initialise(bool isOnMap, OnDialogFinishedHandler onDialogFinishedHandler)
        {
            m_isOnMap = isOnMap;
            m_onDialogFinishedHandler = onDialogFinishedHandler;
        }

        // "YES" button clicks
        //
        private void SendGenericButtonPressedEvent()
        {
            if (m_isOnMap)
            {
                SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            }
            else
            {
                SendGameEvent(HOSGameEvent.GenericButtonPressed);
            }
        }

        // Red cross button clicked
        //
        private void SendDialogueCloseButtonPressedEvent()
        {
            if (m_isOnMap)
            {
                SendGameEvent(MapGameEvent.DialogCloseButtonPressed);
            }
            else
            {
                SendGameEvent(HOSGameEvent.GenericButtonPressed);
            }
        }

        public void OnYesButtonClicked()
        {
            SendGenericButtonPressedEvent();

            if (m_onDialogFinishedHandler != null)
            {
                m_onDialogFinishedHandler(true);
            }
        }

        public void OnNoButtonClicked()
        {
            // The no button sends the close event rather than the generic button event.
            SendDialogueCloseButtonPressedEvent();

            if (m_onDialogFinishedHandler != null)
            {
                m_onDialogFinishedHandler(false);
            }
        }

        /// <summary>
        /// Exceptions from the router are logged and swallowed, so the dialog handler is still
        /// called after the event.
        /// </summary>
        private void SendGameEvent(Enum eventType)
        {
            try
            {
                if (SingletonManager.IsReady<GameEventRouter>())
                {
                    SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
                }
                else
                {
                    DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
                }
            }
            catch (Exception e)
            {
                Logging.LogError("ShopPopup: SendGameEvent: exception: " + e.ToString());
            }
        }
    }
}
