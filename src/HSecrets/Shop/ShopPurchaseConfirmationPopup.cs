/*
 * Runs a shop purchase dialog as a small state machine with Confirmation, InProgress, Complete,
 * GoToSection and Error states. Initialise sets the title, message, icon and starting state, and
 * the caller then moves the dialog with ShowInProgress, ShowComplete, ShowError and
 * ShowGoToSection. UpdateUI maps each state to which buttons are shown and sets the message label.
 * OK and close clicks go to the confirm handler while confirming, and to the finished handler
 * otherwise. Each game event comes from the map set or the other set depending on the isOnMap
 * flag.
 */
using System;
using HSecrets;
using HSecrets.Shop.ShopItems;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Localisation;
using UnityEngine;

namespace HSecrets.Shop
{
    public class ShopPurchaseConfirmationPopup : MonoBehaviour
    {
        /// <summary>
        /// cancelPurchase is true when the close button is used while confirming, and false for OK.
        /// </summary>
        public delegate void ConfirmPurchaseHandler(ShopItemData item, bool cancelPurchase);
        /// <summary>
        /// hadError is true only when the dialog is in the Error state at the click.
        /// </summary>
        public delegate void FinishedPurchaseHandler(ShopItemData item, bool hadError, GoToSectionHandler goToSectionHandler);
        /// <summary>
        /// Passed through to the finished handler so the caller can send the player to another shop
        /// section.
        /// </summary>
        public delegate void GoToSectionHandler();

        private ConfirmPurchaseHandler m_confirmPurchaseHandler;
        private FinishedPurchaseHandler m_finishedPurchaseHandler;
        private GoToSectionHandler m_goToSectionHandler;
        private ShopPurchaseState m_state;
        private ShopItemData m_shopItemData;
        /// <summary>
        /// Text shown by UpdateUI; an empty value is replaced there by the generic purchase-failed
        /// text.
        /// </summary>
        private string m_localisedMessageText;
        private bool m_isOnMap;

        [SerializeField]
        private GameObject m_closeButton;
        [SerializeField]
        private GameObject m_okButton;
        [SerializeField]
        private GameObject m_okCancelButtons;
        [SerializeField]
        private UILabel m_titleLabel;
        [SerializeField]
        private UILabel m_messageLabel;
        [SerializeField]
        private UISprite m_itemSprite;

        /// <summary>
        /// Builds the body text from the item's mixed-case title, or from its plain title when that
        /// is empty. The title is used as a format key filled with NumberOfItems, then wrapped in
        /// the IAP_PurchaseConfirm_Body text. The item must not be null.
        /// </summary>
        public void Initialise(ShopItemData item, bool isOnMap, ConfirmPurchaseHandler confirmPurchaseHandler, FinishedPurchaseHandler finishedPurchaseHandler)
        {
            LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
            string title = item.TitleMixedCase;
            if (string.IsNullOrEmpty(title))
            {
                title = item.Title;
            }
            string itemText = localisation.GetFormattedText(title, item.NumberOfItems);
            string bodyText = SingletonManager.Get<LocalisationBehaviour>().GetFormattedText("IAP_PurchaseConfirm_Body", itemText);

            Initialise(bodyText, isOnMap, item, confirmPurchaseHandler, finishedPurchaseHandler);
        }

        private void SendShopPopupStartedEvent()
        {
            // Reads m_isOnMap, so the flag must be set before this is called.
            if (m_isOnMap)
            {
                SendGameEvent(MapGameEvent.MapShopPopupStarted);
            }
            else
            {
                SendGameEvent(HOSGameEvent.ShopPopupStarted);
            }
        }

        // "Complete" and "Yes" button clicks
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
                // Off the map, close sends the same event as any other button.
                SendGameEvent(HOSGameEvent.GenericButtonPressed);
            }
        }

        public void Initialise(string localisedMessageText, bool isOnMap, ShopItemData item, ConfirmPurchaseHandler confirmPurchaseHandler, FinishedPurchaseHandler finishedPurchaseHandler)
        {
            // Must be set before SendShopPopupStartedEvent, which picks the event set from it.
            m_isOnMap = isOnMap;
            Logging.Log("ShopPurchaseConfirmationPopup: Initialising ShopPurchaseConfirmationPopup");
            SendShopPopupStartedEvent();

            m_shopItemData = item;
            m_confirmPurchaseHandler = confirmPurchaseHandler;
            m_finishedPurchaseHandler = finishedPurchaseHandler;
            m_localisedMessageText = localisedMessageText;

            LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();

            if (m_titleLabel != null)
            {
                string title;
                // The item title is a localisation key; an empty one falls back to the generic buy
                // text.
                if (String.IsNullOrEmpty(item.Title))
                {
                    title = localisation.GetText("IAP_Generic_Buy");
                }
                else
                {
                    title = localisation.GetText(item.Title);
                }

                m_titleLabel.text = title;
            }

            bool hasIconSprite = false;

            if (m_itemSprite != null)
            {
                // Icon precedence: an explicit sprite name first, then the energy icon, then the
                // coin icon, and otherwise the alert placeholder.
                if (!String.IsNullOrEmpty(item.IconSpriteName))
                {
                    m_itemSprite.spriteName = item.IconSpriteName;
                    hasIconSprite = true;
                }
                else if (item.RewardType == ShopItemRewardType.Energy)
                {
                    m_itemSprite.spriteName = "GUI_map_iconEnergy";
                    hasIconSprite = true;
                }
                else if (item.RewardType == ShopItemRewardType.PremiumCurrency)
                {
                    m_itemSprite.spriteName = "GUI_coin";
                    hasIconSprite = true;
                }

                //use a placeholder icon sprite if item has no icon sprite, otherwise
                //the icon in the prefab still shows
                if(!hasIconSprite)
                {
                    m_itemSprite.spriteName = "GUI_icon_alert";
                }
            }

            // Without a confirm handler the dialog starts in InProgress with no buttons, and it
            // waits for ShowComplete, ShowError or ShowGoToSection.
            if (confirmPurchaseHandler == null)
            {
                m_state = ShopPurchaseState.InProgress;
            }
            else
            {
                m_state = ShopPurchaseState.Confirmation;
            }

            UpdateUI();
        }

        public void ShowInProgress(string localisedMessageText)
        {
            // Only a dialog that is still confirming moves to InProgress; calls in any other state
            // are ignored.
            if (m_state != ShopPurchaseState.Confirmation)
            {
                return;
            }

            m_state = ShopPurchaseState.InProgress;
            UpdateUI();
        }

        public void ShowComplete(string localisedMessageText)
        {
            // There is no state guard, so this replaces any state, including Error.
            m_state = ShopPurchaseState.Complete;

            if (String.IsNullOrEmpty(localisedMessageText))
            {
                LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
                // Reads the stored item, so Initialise must have run first with a non-null item.
                string title = m_shopItemData.TitleMixedCase;
                if (string.IsNullOrEmpty(title))
                {
                    title = m_shopItemData.Title;
                }
                string itemText = localisation.GetFormattedText(title, m_shopItemData.NumberOfItems);
                m_localisedMessageText = SingletonManager.Get<LocalisationBehaviour>().GetFormattedText("IAP_PurchaseSuccess_Body", itemText);
            }
            else
            {
                m_localisedMessageText = localisedMessageText;
            }

            UpdateUI();
        }

        public void ShowError()
        {
            ShowError(String.Empty);
        }

        public void ShowError(string errorLocalisedText)
        {
            // The first error message stays; later ShowError calls cannot replace it.
            if (m_state == ShopPurchaseState.Error)
            {
                //already showing error, do nothing
                return;
            }

            if (String.IsNullOrEmpty(errorLocalisedText))
            {
                m_localisedMessageText = SingletonManager.Get<LocalisationBehaviour>().GetText("IAP_PurchaseFailed_Body");
            }
            else
            {
                m_localisedMessageText = errorLocalisedText;
            }

            m_state = ShopPurchaseState.Error;
            UpdateUI();
        }

        public void ShowGoToSection(string localisedMessageText, GoToSectionHandler goToSectionHandler)
        {
            // Any state other than Error, Complete included, switches to GoToSection.
            if (m_state == ShopPurchaseState.Error)
            {
                //already showing error, do nothing
                return;
            }

            if (String.IsNullOrEmpty(localisedMessageText))
            {
                m_localisedMessageText = SingletonManager.Get<LocalisationBehaviour>().GetText("IAP_PurchaseFailed_Body");
            }
            else
            {
                m_localisedMessageText = localisedMessageText;
            }
            // Kept until the OK click hands it to the finished handler.
            m_goToSectionHandler = goToSectionHandler;
            
            m_state = ShopPurchaseState.GoToSection;
            UpdateUI();
        }

        public void OnOkButtonClicked()
        {
            SendGenericButtonPressedEvent();

            // In InProgress the OK click only sends the button event.
            switch (m_state)
            {
                case ShopPurchaseState.Confirmation:
                {
                    if (m_confirmPurchaseHandler != null)
                    {
                        m_confirmPurchaseHandler(m_shopItemData, false);
                    }
                    break;
                }
                case ShopPurchaseState.Complete:
                case ShopPurchaseState.GoToSection:
                case ShopPurchaseState.Error:
                {
                    if (m_finishedPurchaseHandler != null)
                    {
                        // The section handler is passed in all three states and is null unless
                        // ShowGoToSection was called.
                        m_finishedPurchaseHandler(m_shopItemData, (m_state == ShopPurchaseState.Error), m_goToSectionHandler);
                    }
                    break;
                }
            }
        }

        public void OnCloseButtonClicked()
        {
            SendDialogueCloseButtonPressedEvent();

            // The default branch includes InProgress, so a close there reports to the finished
            // handler with hadError false.
            switch (m_state)
            {
                case ShopPurchaseState.Confirmation:
                {
                    if (m_confirmPurchaseHandler != null)
                    {
                        m_confirmPurchaseHandler(m_shopItemData, true);
                    }
                    break;
                }
                default:
                {
                    if (m_finishedPurchaseHandler != null)
                    {
                        // Passing null means closing from GoToSection does not send the player to
                        // the other section.
                        m_finishedPurchaseHandler(m_shopItemData, (m_state == ShopPurchaseState.Error), null);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Exceptions from the router are logged and swallowed, so the click handlers still run
        /// after the event.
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

        private void UpdateUI()
        {
            string statusLocalisedText = m_localisedMessageText;

            // Button sets: Confirmation shows OK and Close, InProgress shows none, Complete and
            // Error show OK, and GoToSection shows the OK plus Cancel pair.
            switch (m_state)
            {
                case ShopPurchaseState.Confirmation:
                {
                    ShowButtons(true /*OK*/, true /*Close*/, false /*OK+Cancel*/);
                    break;
                }
                case ShopPurchaseState.InProgress:
                {
                    ShowButtons(false /*OK*/, false /*Close*/, false /*OK+Cancel*/);
                    break;
                }
                case ShopPurchaseState.Complete:
                {
                    ShowButtons(true /*OK*/, false /*Close*/, false /*OK+Cancel*/);
                    break;
                }
                case ShopPurchaseState.GoToSection:
                {
                    ShowButtons(false /*OK*/, false /*Close*/, true /*OK+Cancel*/);
                    break;
                }
                case ShopPurchaseState.Error:
                {
                    ShowButtons(true /*OK*/, false /*Close*/, false /*OK+Cancel*/);
                    break;
                }
            }

            // An empty message shows the purchase-failed text in any state, so a dialog
            // initialised with empty text reads as a failure.
            if (String.IsNullOrEmpty(statusLocalisedText))
            {
                statusLocalisedText = SingletonManager.Get<LocalisationBehaviour>().GetText("IAP_PurchaseFailed_Body");
            }

            if (m_messageLabel != null)
            {
                m_messageLabel.text = statusLocalisedText;
            }
        }

        /// <summary>
        /// Each button object is optional; a missing one is skipped.
        /// </summary>
        private void ShowButtons(bool okVisible, bool closeVisible, bool okCancelVisible)
        {
            if (m_closeButton != null)
            {
                m_closeButton.SetActive(closeVisible);
            }

            if (m_okButton != null)
            {
                m_okButton.SetActive(okVisible);
            }

            if (m_okCancelButtons != null)
            {
                m_okCancelButtons.SetActive(okCancelVisible);
            }
        }
    }
}
