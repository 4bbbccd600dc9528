namespace HSecrets.Shop
{
    using HSecrets.PowerUps;
    using HSecrets.Shop.ShopItems;
    using Belviro;
    using Belviro.Core;
    using Belviro.Localisation;
    using Belviro.Network.Advertising.AdvertProvider;
    using System;
    using System.Collections;
    using System.Collections.Generic;    
    using System.Globalization;
    using UnityEngine;
    using GameEvents = Belviro.GameEvents;
    using Network = Belviro.Network;
    using Log = Belviro.Logging;

    /// <summary>
    /// the main HO' Secrets shop popup
    /// </summary>
    public class ShopPopup : MonoBehaviour
    {
        /// <summary>
        /// how many gameobjects the shop item pool should hold
        /// </summary>
        private const int SHOPITEM_POOL_SIZE = 15;

        /// <summary>
        /// Simple call back to say when the window was closed
        /// </summary>
        public delegate void OnCloseButtonClickedHandler();

        /// <summary>
        /// The stack of sections, used to know where to go when going go back
        /// </summary>
        private Stack<ShopSection> m_sectionStack = new Stack<ShopSection>();

        /// <summary>
        /// The shop item pool
        /// </summary>
        private HOSGameObjectPool m_shopItemPool = new HOSGameObjectPool();

        /// <summary>
        /// <c>true</c>  if the buy button has been pressed; otherwise  <c>false</c> .
        /// </summary>
        private bool m_buyButtonPressed;

        /// <summary>
        /// <c>true</c>  if we're connected to the store manager; otherwise  <c>false</c> .
        /// </summary>
        private bool m_connectedToStoreManager;

        /// <summary>
        /// <c>true</c>  if we're connected to the advert manager; otherwise  <c>false</c> .
        /// </summary>
        private bool m_connectedToAdManager;

        /// <summary>
        /// instance of the restore purchases popup
        /// </summary>
        private GameObject m_shopRestorePurchasesPopupInstance;

        /// <summary>
        /// instance of the purchase confirmation popup
        /// </summary>
        private GameObject m_shopPurchaseConfirmationPopupInstance;

        /// <summary>
        /// Shop confirmation window class
        /// </summary>
        private ShopPurchaseConfirmationPopup m_shopPurchaseConfirmationPopup;

        /// <summary>
        /// The close button callback
        /// </summary>
        private ShopPopup.OnCloseButtonClickedHandler m_closeCallback;

        /// <summary>
        /// The shop item data we're currently trying to purchase
        /// </summary>
        private ShopItemData m_currentItemBeingBought;

        /// <summary>
        /// The current section being displayed
        /// </summary>
        private ShopSection m_currentSection;

        /// <summary>
        /// The title of the section for the store label
        /// </summary>
        [SerializeField]
        private UILabel m_shopTitleLabel;

        /// <summary>
        /// The label displaying how much energy we have
        /// </summary>
        [SerializeField]
        private UILabel m_hudEnergyLabel;

        /// <summary>
        /// The label displaying how much premium currency we have
        /// </summary>
        [SerializeField]
        private UILabel m_hudPremiumCurrencyLabel;

        /// <summary>
        /// The frontpage object
        /// </summary>
        [SerializeField]
        private GameObject m_shopFront;

        /// <summary>
        /// The shop carousel object
        /// </summary>
        [SerializeField]
        private GameObject m_shopCarousel;

        /// <summary>
        /// The grid for the items
        /// </summary>
        [SerializeField]
        private UIGrid m_itemGrid;

        /// <summary>
        /// The draggable panel for allowing to scroll through the shop items
        /// </summary>
        [SerializeField]
        private UIDraggablePanel m_draggablePanel;

        /// <summary>
        /// The close button
        /// </summary>
        [SerializeField]
        private GameObject m_closeButton;

        /// <summary>
        /// The go back button
        /// </summary>
        [SerializeField]
        private GameObject m_backButton;

        /// <summary>
        /// Prefab for the restore purchases popup
        /// </summary>
        [SerializeField]
        private GameObject m_shopRestorePurchasesPopupPrefab;

        /// <summary>
        /// restore purchases item
        /// </summary>
        private ShopItemData m_restorePurchasesItemData = new ShopItemData
        {
            Title = "STORE_RestorePurchasesTitle",
            TitleMixedCase = "STORE_SpecialShopItem_RestorePurchases",
            Description = "STORE_RestorePurchasesDescription",
            IconSpriteName = "GUI_restorePurchase",
            Order = "0",
            NumberOfItems = 0,
            Price = 0,
            ProductId = string.Empty,
            Enabled = true,
            ShopSection = ShopSection.Special,
            ShopItemPaymentType = ShopItemPaymentType.RestorePurchases,
            ShopItemBanner = ShopItemBanner.None,
            ValidPlatform = ShopItemPlatform.All,
            RewardType = ShopItemRewardType.None
        };

        /// <summary>
        /// purchase confirm window prefab
        /// </summary>
        [SerializeField]
        private GameObject m_shopPurchaseConfirmationPopupPrefab;

        /// <summary>
        /// Prefab for the shop item
        /// </summary>
        [SerializeField]
        private GameObject m_shopItemPrefab;

        /// <summary>
        /// indicates if we are on the map or not, which affects how events get sent
        /// </summary>
        private bool m_isOnMap = true;

        private void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                // When the app resumes (for example after an external store or advert screen), the
                // buy lock is released so the shop can't stay stuck with its buttons hidden.
                UpdateBuyButtonState(false);
            }
        }

        /// <summary>
        /// Called when shop is destroyed
        /// </summary>
        private void OnDestroy()
        {
            // Unsubscribes only what Initialise subscribed; without this the singleton managers
            // would keep calling handlers on a destroyed popup.
            if (m_connectedToStoreManager)
            {
                StoreManager storeManager = SingletonManager.Get<StoreManager>();
                if (storeManager != null)
                {
                    storeManager.OnPurchaseFailed -= storeManager_OnPurchaseFailed;
                    storeManager.OnPurchaseCancelled -= storeManager_OnPurchaseCancelled;
                    storeManager.OnPurchaseCompleteWithReceiptValidationFailed -= storeManager_OnPurchaseCompleteWithReceiptValidationFailed;
                    storeManager.OnPurchaseCompleteWithReceiptValidationSucceeded -= storeManager_OnPurchaseCompleteWithReceiptValidationSucceeded;
                    storeManager.OnPurchaseCompleteWithReceiptValidationUnresolved -= storeManager_OnPurchaseCompleteWithReceiptValidationUnresolved;
                    storeManager.OnPurchasesRestored -= storeManager_OnPurchasesRestored;
                }
                m_connectedToStoreManager = false;
            }

            if (m_connectedToAdManager)
            {
                AdvertProviderManager advertManager = SingletonManager.Get<AdvertProviderManager>();
                if (advertManager != null)
                {
                    advertManager.OnAdvertWatchedSuccessfully -= advertManager_OnAdvertSuccess;
                    advertManager.OnAdvertWatchedFailed -= advertManager_OnAdvertFailed;
                    advertManager.OnAdvertCouldNotBeServed -= advertManager_OnFailedToBeServed;
                }
                m_connectedToAdManager = false;
            }

            // Dropping the references lets the popups and callback be collected once this object
            // is gone.
            m_closeCallback = null;
            m_shopRestorePurchasesPopupInstance = null;
            m_shopPurchaseConfirmationPopup = null;
            m_shopPurchaseConfirmationPopupInstance = null;
        }

        /// <summary>
        /// Initialise the instance with the data
        /// </summary>
        /// <param name="section">what section to start on</param>
        /// <param name="isOnMap">Indicates if we are on the map or not, which affects how events get sent</param>
        /// <param name="closeCallback">The close button callback</param>
        public void Initialise(ShopSection section, bool isOnMap, ShopPopup.OnCloseButtonClickedHandler closeCallback)
        {
            m_isOnMap = isOnMap;

            Log.Log("ShopPopup: Initialise( " + section + " )");
            m_closeCallback = closeCallback;

            bool storeAvailable = SingletonManager.Get<StoreManager>().IsAvailable;
            // Network readiness overrides the store's own availability, so with no network the
            // store handlers are not hooked up and no receipts are revalidated.
            if (!SetupNetworking.IsNetworkReady)
            {
                Log.LogWarning("ShopPopup: Networking not available, so disabling store for now");
                // If networking isn't available then we can't do app stuff
                storeAvailable = false;
            }

            if (storeAvailable)
            {
                Log.Log("ShopPopup: Store available");
            }
            else
            {
                Log.Log("ShopPopup: Store not available");
            }

            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            SettingData settingData = SingletonManager.Get<SettingData>();
            Belviro.Network.Analytics.TelemetryParams telemetryParams = new Belviro.Network.Analytics.TelemetryParams("CurrentLocation", saveGame.CurrentLocationName);
            telemetryParams.Add("StoreAvailable", storeAvailable.ToString(CultureInfo.InvariantCulture));
            telemetryParams.Add("StoreSectionAtLaunch", section.ToString());
            HSecretsTelemetry.AddCurrentInGameCurrencyLevels(telemetryParams, saveGame, settingData);
            SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("ShopLaunched", telemetryParams);

            if (storeAvailable)
            {
                // The connected flags make repeated Initialise calls safe: handlers are added
                // once, so events don't fire twice.
                if (!m_connectedToStoreManager)
                {
                    StoreManager storeManager = SingletonManager.Get<StoreManager>();
                    storeManager.OnPurchaseFailed += storeManager_OnPurchaseFailed;
                    storeManager.OnPurchaseCancelled += storeManager_OnPurchaseCancelled;
                    storeManager.OnPurchaseCompleteWithReceiptValidationFailed += storeManager_OnPurchaseCompleteWithReceiptValidationFailed;
                    storeManager.OnPurchaseCompleteWithReceiptValidationSucceeded += storeManager_OnPurchaseCompleteWithReceiptValidationSucceeded;
                    storeManager.OnPurchaseCompleteWithReceiptValidationUnresolved += storeManager_OnPurchaseCompleteWithReceiptValidationUnresolved;
                    storeManager.OnPurchasesRestored += storeManager_OnPurchasesRestored;
                    m_connectedToStoreManager = true;

                }

                // Receipts left unresolved by an earlier session are retried each time the store
                // is opened and available; results come back through the handlers just subscribed.
                RevalidateAllUnresolvedReceipts();
            }

            if (!m_connectedToAdManager)
            {
                AdvertProviderManager advertManager = SingletonManager.Get<AdvertProviderManager>();
                advertManager.OnAdvertWatchedSuccessfully += advertManager_OnAdvertSuccess;
                advertManager.OnAdvertWatchedFailed += advertManager_OnAdvertFailed;
                advertManager.OnAdvertCouldNotBeServed += advertManager_OnFailedToBeServed;
                m_connectedToAdManager = true;
            }

            if (m_shopFront != null)
            {
                ShopFrontEndItem[] shopFrontItems = m_shopFront.GetComponentsInChildren<ShopFrontEndItem>(true);
                foreach (ShopFrontEndItem item in shopFrontItems)
                {
                    item.Initialise(this);
                }
            }

            if (m_shopItemPrefab != null && m_itemGrid != null)
            {
                // The pool must exist before ShowSection, since item sections take their item
                // objects from it.
                m_shopItemPool.Initialise(SHOPITEM_POOL_SIZE, m_shopItemPrefab, m_itemGrid.gameObject);
            }

            ShowSection(section);

            UpdateHUD();
        }

        /// <summary>
        /// Send the premium currency button pressed event
        /// </summary>
        private void SendPremiumCurrencyButtonPressedEvent()
        {
            if (m_isOnMap)
            {
                SendGameEvent(MapGameEvent.DialogPremiumCurrencyButtonPressed);
            }
            else
            {
                SendGameEvent(HOSGameEvent.ShopPremiumCurrencyButtonPressed);
            }
        }

        /// <summary>
        /// Send the generic button pressed event
        /// </summary>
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

        /// <summary>
        /// Send dialog pressed close button event
        /// </summary>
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

        /// <summary>
        /// Starts the purchase process for the shopItemData
        /// </summary>
        /// <param name="shopItemData">The shop item data we're using</param>
        public void StartPurchase(ShopItemData shopItemData)
        {
            // Guards against a second purchase or restore while one is in progress; the flag also
            // hides the close and back buttons so the popup can't be left mid-purchase.
            if (m_buyButtonPressed)
            {
                Log.LogError("ShopPopup: StartPurchase: preventing multiple presses. Doing nothing.");
                return;
            }

            UpdateBuyButtonState(true);

            m_currentItemBeingBought = shopItemData;

            SendPremiumCurrencyButtonPressedEvent();

            if (m_shopPurchaseConfirmationPopupPrefab == null)
            {
                Log.LogError("ShopPopup: StartPurchase: m_shopPurchaseConfirmationPopupPrefab == null");
                UpdateBuyButtonState(false);
                return;
            }

            m_shopPurchaseConfirmationPopupInstance = InstanciatePrefab(m_shopPurchaseConfirmationPopupPrefab, gameObject);
            if (m_shopPurchaseConfirmationPopupInstance == null)
            {
                Log.LogError("ShopPopup: StartPurchase: Failed to instantiate PurchaseConfirmationPopup");
                UpdateBuyButtonState(false);
                return;
            }

            m_shopPurchaseConfirmationPopup = m_shopPurchaseConfirmationPopupInstance.GetComponent<ShopPurchaseConfirmationPopup>();
            if (m_shopPurchaseConfirmationPopup == null)
            {
                Log.LogError("ShopPopup: StartPurchase: Failed to find component ShopPurchaseConfirmationPopup on instance of prefab");
                DestroyConfirmationPopup();
                return;
            }

            LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
            switch (shopItemData.ShopItemPaymentType)
            {
                case ShopItemPaymentType.Social:
                    {
                        string confirmMessage = localisation.GetText("GUI_FriendRequestEnergyConfirm_Body");
                        m_shopPurchaseConfirmationPopup.Initialise(confirmMessage, m_isOnMap, shopItemData, ConfirmationPopup_Confirm, ConfirmationPopup_Finished);
                    }
                    break;
                case ShopItemPaymentType.Advertising:
                    {
                        string adMessage = localisation.GetText("GUI_ConnectingWithStore");
                        m_shopPurchaseConfirmationPopup.Initialise(adMessage, m_isOnMap, shopItemData, null, ConfirmationPopup_Finished);
                        // Adverts skip the confirm step: the popup is initialised with no confirm
                        // callback and the purchase is started at once, as if the player had
                        // already confirmed.
                        ConfirmationPopup_Confirm(shopItemData, false);
                    }
                    break;
                case ShopItemPaymentType.RealCurrency:
                case ShopItemPaymentType.PremiumCurrency:
                    m_shopPurchaseConfirmationPopup.Initialise(shopItemData, m_isOnMap, ConfirmationPopup_Confirm, ConfirmationPopup_Finished);
                    break;
                default:
                    Log.LogError("ShopPopup: StartPurchase: Invalid Purchase type");
                    DestroyConfirmationPopup();
                    break;
            }
        }

        /// <summary>
        /// Handles the restore purchases button being clicked
        /// </summary>
        public void OnRestorePurchasesButtonClicked()
        {
            if (m_buyButtonPressed)
            {
                Log.LogError("ShopPopup: OnRestorePurchasesButtonClicked: preventing multiple presses. Doing nothing.");
                return;
            }

            UpdateBuyButtonState(true);

            SendGenericButtonPressedEvent();

            if (m_shopRestorePurchasesPopupPrefab == null)
            {
                Log.LogError("ShopPopup: m_shopRestorePurchasesPopupPrefab == null");
                // The buy state stays locked on this and the next two early returns, so close and
                // back remain hidden until something else unlocks them.
                return;
            }

            m_shopRestorePurchasesPopupInstance = Instantiate(m_shopRestorePurchasesPopupPrefab) as GameObject;
            if (m_shopRestorePurchasesPopupInstance == null)
            {
                Log.LogError("ShopPopup: OnRestorePurchasesButtonClicked: Failed to create instance of the Restore Dialog");
                return;
            }

            m_shopRestorePurchasesPopupInstance.SetParentTransformIdentityLocalTransforms(gameObject.transform);

            ShopRestorePurchasesPopup window = m_shopRestorePurchasesPopupInstance.GetComponent<ShopRestorePurchasesPopup>();

            if (window == null)
            {
                Log.LogError(": OnRestorePurchasesButtonClicked: Failed to find script RestorePurchasesPopup the Restore Dialog");
                return;
            }

            window.Initialise(m_isOnMap, RestorePurchases_Confirm);
            m_shopRestorePurchasesPopupInstance.SetActive(true);
        }

        /// <summary>
        /// Handles the close button being clicked
        /// </summary>
        public void OnCloseButtonClicked()
        {
            Log.Log("Shop: OnCloseButtonClicked");

            SendDialogueCloseButtonPressedEvent();

            SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("ShopClosed");

            if (m_closeCallback != null)
            {
                m_closeCallback();
                m_closeCallback = null;
            }
        }

        /// <summary>
        /// Handles the go back button being pressed
        /// </summary>
        public void OnGoBackButtonPressed()
        {
            Log.Log("Shop: OnGoBackButtonPressed");

            SendGenericButtonPressedEvent();

            OnGoBack(true);
        }

        /// <summary>
        /// Handles the In Game Currency button being clicked
        /// </summary>
        /// <param name="shopSection">The section we wanted to view</param>
        public void OnSectionButtonClicked(ShopSection shopSection)
        {
            SendGenericButtonPressedEvent();

            ShowSection(shopSection);
        }

        /// <summary>
        /// Returns the list of shop items we should use for the given section
        /// </summary>
        /// <returns>The list of shop items for the section</returns>
        /// <param name="section">The section we're interested in</param>
        public List<ShopItemData> GetShopItemsFor(ShopSection section)
        {
            List<ShopItemData> itemDatas = new List<ShopItemData>();

            if (section == ShopSection.PowerUps)
            {
                SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
                if (!saveGame.ArePowerUpsAvailable())
                {
                    Log.Log("Shop: Powerups not available");
                    // Power-ups locked in the save game give an empty section rather than hiding
                    // it.
                    return itemDatas;
                }
            }
            else if (section == ShopSection.Special)
            {
                // The restore-purchases entry is built locally rather than read from the server
                // data and always comes first in the special section, if the platform allows it.
                if (IsValidPlatformForItem(m_restorePurchasesItemData))
                {
                    itemDatas.Add(m_restorePurchasesItemData);
                }
            }

            //try and get the items from the server
            SettingData settingData = SingletonManager.Get<SettingData>();

            // An item is listed only if it is enabled, in the requested section and valid for the
            // running platform; the order of the server list is kept.
            foreach (ShopItemData singleItemData in settingData.ShopItemData)
            {
                if (!singleItemData.Enabled)
                {
                    continue;
                }

                if (singleItemData.ShopSection != section)
                {
                    continue;
                }

                if (!IsValidPlatformForItem(singleItemData))
                {
                    continue;
                }

                itemDatas.Add(singleItemData);
            }

            return itemDatas;
        }

        #region RestorePurchases
        /// <summary>
        /// user has made a decision for restoring purchases
        /// </summary>
        /// <param name="shouldRestore">indicates if the user wants to restore or not</param>
        private void RestorePurchases_Confirm(bool shouldRestore)
        {
            Belviro.Network.Analytics.TelemetryParams telemetryParams = new Belviro.Network.Analytics.TelemetryParams("UserChoiceIs", shouldRestore.ToString());

            // A successful restore leaves the buttons locked until the purchases-restored event
            // unlocks them; a declined or failed start unlocks them now.
            bool shouldUnlockButton = true;
            if (shouldRestore)
            {
                // Start restoring purchases!
                bool success = SingletonManager.Get<StoreManager>().RestorePurchasedItems();
                if (!success)
                {
                    Log.LogError("ShopPopup: OnRestorePurchasesButtonClicked: Failed to start restoring");
                    telemetryParams.Add("HasStarted", "false");
                }
                else
                {
                    telemetryParams.Add("HasStarted", "true");
                    // We will wait for the request to finish before setting this back to false.
                    shouldUnlockButton = false;
                }
            }

            SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("ShopRestorePurchases", telemetryParams);

            if (shouldUnlockButton)
            {
                UpdateBuyButtonState(false);
            }

            if (m_shopRestorePurchasesPopupInstance != null)
            {
                Destroy(m_shopRestorePurchasesPopupInstance);
                m_shopRestorePurchasesPopupInstance = null;
            }
        }
        #endregion

        /// <summary>
        /// Go back should be pressed
        /// </summary>
        /// <param name="ifNoPreviousStateGoToFrontEnd">indicates if we should go to the front end if there are no further options</param>
        private void OnGoBack(bool ifNoPreviousStateGoToFrontEnd)
        {
            Log.Log("Shop: OnGoBack");

            if (m_sectionStack.Count > 0)
            {
                ShopSection previousSection = m_sectionStack.Pop();
                // Popping the front end does not redraw it, so the current view is kept on screen.
                if (previousSection != ShopSection.FrontEnd)
                {
                    ShowSection(previousSection);
                }
            }
            else
            {
                if (ifNoPreviousStateGoToFrontEnd)
                {
                    //we haven't opened any other sections so we will remain on the front end
                    ShowSection(ShopSection.FrontEnd);
                }
                else
                {
                    //we should redisplay the current section as a refresh
                    ShowSection(m_currentSection);
                }
            }
        }

        /// <summary>
        /// Destroys the confirmation popup.
        /// </summary>
        private void DestroyConfirmationPopup()
        {
            UpdateBuyButtonState(false);

            if (m_shopPurchaseConfirmationPopupInstance != null)
            {
                Destroy(m_shopPurchaseConfirmationPopupInstance);
            }
            m_shopPurchaseConfirmationPopupInstance = null;
            m_shopPurchaseConfirmationPopup = null;
        }

        /// <summary>
        /// Called when the confirm button is pressed on the popup
        /// </summary>
        /// <param name="shopItemData">The shop item being purchased</param>
        /// <param name="cancelPurchase">Did we actually want to cancel?</param>
        private void ConfirmationPopup_Confirm(ShopItemData shopItemData, bool cancelPurchase)
        {
            LocalisationBehaviour locale = SingletonManager.Get<LocalisationBehaviour>();
            // The mixed-case title is preferred; the plain title is the fallback when it is null
            // or empty. The same fallback is repeated wherever an item name is shown.
            string itemName = shopItemData.TitleMixedCase;
            if (string.IsNullOrEmpty(itemName))
            {
                itemName = shopItemData.Title;
            }
            string itemNameLocalised = locale.GetFormattedText(itemName, shopItemData.NumberOfItems);

            // Built up front so a false result from any buy method below can show it; payment
            // types with no case in the switch also end in this error.
            string purchaseErrorMessage = locale.GetFormattedText("IAP_PurchaseFailed_Body", itemNameLocalised);

            if (cancelPurchase)
            {
                DestroyConfirmationPopup();
            }
            else
            {
                bool success = false;

                switch (shopItemData.ShopItemPaymentType)
                {
                    case ShopItemPaymentType.Advertising:
                        success = BuyItemWithAdvertising(shopItemData);
                        break;
                    case ShopItemPaymentType.RealCurrency:
                        success = BuyItemWithRealMoney(shopItemData);
                        break;
                    case ShopItemPaymentType.PremiumCurrency:
                        success = BuyItemWithPremiumCurrency(shopItemData);
                        break;
                    case ShopItemPaymentType.Social:
                        success = LoginToSocialThenSendRequest(shopItemData);
                        break;
                }

                if (success)
                {
                    // If the purchase is asynchronous, tell the player we're trying to buy
                    string statusMessage = locale.GetFormattedText("GUI_ConnectingWithStore", itemNameLocalised);
                    if (m_shopPurchaseConfirmationPopup != null)
                    {
                        m_shopPurchaseConfirmationPopup.ShowInProgress(statusMessage);
                    }
                }
                else
                {
                    if (m_shopPurchaseConfirmationPopup != null)
                    {
                        m_shopPurchaseConfirmationPopup.ShowError(purchaseErrorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Finish button has been clicked on the purchase confirmation window
        /// </summary>
        /// <param name="shopItemData">The shop item being purchased</param>
        /// <param name="hadError">if set to <c>true</c> [had error].</param>
        /// <param name="goToSectionHandler">shoudl we go to another section?</param>
        private void ConfirmationPopup_Finished(ShopItemData shopItemData, bool hadError, ShopPurchaseConfirmationPopup.GoToSectionHandler goToSectionHandler)
        {
            Log.Log("Shop: ConfirmationPopup_Finished");

            DestroyConfirmationPopup();
            UpdateHUD();

            // A go-to-section action replaces the normal post-purchase navigation.
            if (goToSectionHandler != null)
            {
                goToSectionHandler();
            }
            else 
            {
                if (!hadError)
                {
                    SettingData settingData = SingletonManager.Get<SettingData>();
                    SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
                    // Close the payment section if we're watching ads.
                    if (shopItemData.ShopItemPaymentType == ShopItemPaymentType.Advertising)
                    {
                        // After an advert reward the section stays open for further watches until
                        // the saved watch count reaches the configured maximum, then the whole
                        // shop closes.
                        if (saveGame.AdvertWatches >= settingData.MaxAdvertWatchesAllowed)
                        {
                            Log.Log("Cannot watch more adverts, you've used them all!");
                            // We've watched the max adverts allowed for that session close.
                            OnCloseButtonClicked();
                        }
                    }
                    else
                    {
                        // A finished non-advert purchase redraws the previous or current section
                        // to refresh its contents.
                        OnGoBack(false);
                    }
                }
            }
        }

        #region Buy With Currency Types
        /// <summary>
        /// Buys item with real money.
        /// PurchaseSuccess_ requires comma format with the item name
        /// PurchaseCancel_ requires comma format with price and item name
        /// PurchaseFailed_ requires comma format with the item name
        /// </summary>
        /// <returns><c>true</c>, if item with real money was bought, <c>false</c> otherwise.</returns>
        /// <param name="shopItemData">Shop item data.</param>
        private bool BuyItemWithRealMoney(ShopItemData shopItemData)
        {
            // private real currency purchase

            Log.Log("ShopPopup: BuyItemWithRealMoney: productId = " + shopItemData.ProductId);

            StoreManager storeManager = SingletonManager.Get<StoreManager>();
            LocalisationBehaviour locale = SingletonManager.Get<LocalisationBehaviour>();
            string purchaseErrorMessage = locale.GetText("STORE_StoreServicesUnavailable");

            if (!SetupNetworking.IsNetworkReady)
            {
                if (m_shopPurchaseConfirmationPopup != null)
                {
                    m_shopPurchaseConfirmationPopup.ShowError(purchaseErrorMessage);
                }
                Log.LogError("ShopPopup: BuyItemWithRealMoney: IsNetworkReady == false");
                return false;
            }

            bool isItemAvailable = storeManager.IsItemAvailable(shopItemData.ProductId);

            if (!isItemAvailable)
            {
                if (m_shopPurchaseConfirmationPopup != null)
                {
                    m_shopPurchaseConfirmationPopup.ShowError(purchaseErrorMessage);
                }
                Log.LogError("ShopPopup: BuyItemWithRealMoney: IsItemAvailable == false");
                return false;
            }

            SendBuyStartTelemetry(shopItemData, true);

            bool startedBuyingItem = storeManager.AttemptToPurchaseItem(shopItemData.ProductId);
            if (!startedBuyingItem)
            {
                Log.LogError("ShopPopup: BuyItemWithRealMoney: Failed to purchase productId = " + shopItemData.ProductId);
                if (m_shopPurchaseConfirmationPopup != null)
                {
                    m_shopPurchaseConfirmationPopup.ShowError(purchaseErrorMessage);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Buys item with advertising.
        /// PurchaseSuccess_ requires comma format with the item name
        /// PurchaseCancel_ requires comma format with price and item name
        /// PurchaseFailed_ requires comma format with the item name
        /// </summary>
        /// <returns><c>true</c>, if item with advertising was bought, <c>false</c> otherwise.</returns>
        /// <param name="shopItemData">Shop item data.</param>
        private bool BuyItemWithAdvertising(ShopItemData shopItemData)
        {
            Log.Log("ShopPopup: BuyItemWithAdvertising: productId = " + shopItemData.ProductId);

            AdvertProviderManager advertManager = SingletonManager.Get<AdvertProviderManager>();
            LocalisationBehaviour locale = SingletonManager.Get<LocalisationBehaviour>();
            string purchaseErrorMessage = locale.GetText("ADDCREDIT_Message_SomethingWentWrong");

            if (advertManager == null)
            {
                Log.Log("ShopPopup: BuyItemWithAdvertising: Could not find advert provider manager, could not show advert");
                if (m_shopPurchaseConfirmationPopup != null)
                {
                    m_shopPurchaseConfirmationPopup.ShowError(purchaseErrorMessage);
                }
                return false;
            }

            // Advert purchases are only offered on Android; every other platform gets the generic
            // error.
            if (Application.platform != RuntimePlatform.Android)
            {
                Log.Log("ShopPopup: BuyItemWithAdvertising: Application.platform != RuntimePlatform.Android");
                if (m_shopPurchaseConfirmationPopup != null)
                {
                    m_shopPurchaseConfirmationPopup.ShowError(purchaseErrorMessage);
                }
                return false;
            }

            Network.Advertising.AdvertProvider.AdvertsAvailableEnum areAdvertsAvailable = advertManager.AreAdvertsAvailable(false);
            // Start telemetry is sent for every availability result, with Bought meaning only that
            // an advert could be shown.
            SendBuyStartTelemetry(shopItemData, areAdvertsAvailable == Network.Advertising.AdvertProvider.AdvertsAvailableEnum.Available);

            switch (areAdvertsAvailable)
            {
                case Network.Advertising.AdvertProvider.AdvertsAvailableEnum.Available:
                    break;
                case Network.Advertising.AdvertProvider.AdvertsAvailableEnum.OutOfWatches:
                    Log.Log("ShopPopup: BuyItemWithAdvertising: AdvertsAvailableEnum.OutOfWatches");
                    if (m_shopPurchaseConfirmationPopup != null)
                    {
                        m_shopPurchaseConfirmationPopup.ShowError(locale.GetText("STORE_Advertisingbody_NoneLeft"));
                    }
                    return false;
                case Network.Advertising.AdvertProvider.AdvertsAvailableEnum.Unavailable:
                    Log.Log("ShopPopup: BuyItemWithAdvertising: AdvertsAvailableEnum.Unavailable");
                    if (m_shopPurchaseConfirmationPopup != null)
                    {
                        m_shopPurchaseConfirmationPopup.ShowError(locale.GetText("STORE_Advertisingbody_NoneAvailable"));
                    }
                    return false;
                case Network.Advertising.AdvertProvider.AdvertsAvailableEnum.ManagerDisabled:
                default:
                    Log.Log("ShopPopup: BuyItemWithAdvertising: AdvertsAvailableEnum.ManagerDisabled");
                    if (m_shopPurchaseConfirmationPopup != null)
                    {
                        m_shopPurchaseConfirmationPopup.ShowError(purchaseErrorMessage);
                    }
                    return false;
            }

            // The reward is granted later in the advert success handler, using the item stored in
            // StartPurchase.
            advertManager.ShowAdvert("Shop", false);

            return true;
        }

        /// <summary>
        /// Buys item with premium currency.
        /// PurchaseSuccess_ requires comma format with the item name
        /// NotEnoughPremiumCurrency_ requires comma format with the amount of premium currency needed
        /// </summary>
        /// <returns><c>true</c>, if item with premium currency was bought, <c>false</c> otherwise.</returns>
        /// <param name="shopItemData">Shop item data.</param>
        private bool BuyItemWithPremiumCurrency(ShopItemData shopItemData)
        {
            // premium currency purchase
            Log.Log("ShopPopup: BuyItemWithPremiumCurrency: productId = " + shopItemData.ProductId);

            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            LocalisationBehaviour locale = SingletonManager.Get<LocalisationBehaviour>();

            string itemName = shopItemData.TitleMixedCase;
            if (string.IsNullOrEmpty(itemName))
            {
                itemName = shopItemData.Title;
            }
            string itemNameLocalised = locale.GetFormattedText(itemName, shopItemData.NumberOfItems);

            if (saveGame.PremiumCurrency >= shopItemData.Price)
            {
                SendBuyStartTelemetry(shopItemData, true);
                bool purchaseSuccessful = RewardPlayerAfterPurchase(shopItemData);

                if (purchaseSuccessful)
                {
                    // Currency is taken only after the reward was granted, so a reward that throws
                    // leaves the player's balance untouched.
                    saveGame.DecreasePremiumCurrency(shopItemData.Price);

                    string purchaseSuccessMessage = locale.GetFormattedText("IAP_PurchaseSuccess_Body", itemNameLocalised);
                    if (m_shopPurchaseConfirmationPopup != null)
                    {
                        m_shopPurchaseConfirmationPopup.ShowComplete(purchaseSuccessMessage);
                    }
                }
                else
                {
                    if (m_shopPurchaseConfirmationPopup != null)
                    {
                        m_shopPurchaseConfirmationPopup.ShowError();
                    }
                }
            }
            else
            {
                // Example: a price of 120 with 45 in the balance gives 75 needed, which is shown
                // in the not-enough message.
                int valueNeeded = shopItemData.Price - saveGame.PremiumCurrency;
                Log.Log("ShopPopup: BuyItemWithPremiumCurrency: Player does not have enough PremiumCurrency. Needed " + valueNeeded);
                SendBuyStartTelemetry(shopItemData, false);

                string notEnoughMessage = locale.GetFormattedText("STORE_Confirmation_Message_NotEnoughPremiumCurrency", valueNeeded);
                if (m_shopPurchaseConfirmationPopup != null)
                {
                    // The current section is pushed before jumping to the premium currency section
                    // so that going back returns the player to the item they were trying to buy.
                    m_shopPurchaseConfirmationPopup.ShowGoToSection(notEnoughMessage, () =>
                        {
                            m_sectionStack.Push(m_currentSection);
                            ShowItemSection(ShopSection.PremiumGameCurrency);
                        });
                }
            }

            // Returns true on both branches because the popup has already been switched to a
            // complete, error or go-to-section state here; a false would make the caller overwrite
            // it with the generic failure message.
            return true;
        }

        /// <summary>
        /// Sends buy start telemetry
        /// </summary>
        /// <param name="shopItemData">The shop item being purchased</param>
        /// <param name="bought">did the player buy the item?</param>
        private void SendBuyStartTelemetry(ShopItemData shopItemData, bool bought)
        {
            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            SettingData settingData = SingletonManager.Get<SettingData>();

            Belviro.Network.Analytics.TelemetryParams telemetryParams = new Belviro.Network.Analytics.TelemetryParams("productId", shopItemData.ProductId);
            telemetryParams.Add("RewardType", shopItemData.RewardType.ToString());
            telemetryParams.Add("NumberOfItems", shopItemData.NumberOfItems.ToString());
            telemetryParams.Add("ShopItemPaymentType", shopItemData.ShopItemPaymentType.ToString());
            telemetryParams.Add("Price", shopItemData.Price.ToString());
            telemetryParams.Add("PriceLabel", shopItemData.TransientPriceLabel);
            telemetryParams.Add("ShopSection", shopItemData.ShopSection.ToString());
            telemetryParams.Add("ShopItemBanner", shopItemData.ShopItemBanner.ToString());
            telemetryParams.Add("Bought", bought.ToString());

            HSecretsTelemetry.AddCurrentInGameCurrencyLevels(telemetryParams, saveGame, settingData);

            SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("ShopBuyStart", telemetryParams);
        }

        /// <summary>
        /// Sends buy complete telemetry.
        /// </summary>
        /// <param name="shopItemData">The shop item being purchased.</param>
        /// <param name="successfullyAddedReward">if set to <c>true</c> the purchasing was successful</param>
        private void SendBuyCompleteTelemetry(ShopItemData shopItemData, bool successfullyAddedReward)
        {
            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            SettingData settingData = SingletonManager.Get<SettingData>();

            Belviro.Network.Analytics.TelemetryParams telemetryParams = new Belviro.Network.Analytics.TelemetryParams("productId", shopItemData.ProductId);
            telemetryParams.Add("RewardType", shopItemData.RewardType.ToString());
            telemetryParams.Add("NumberOfItems", shopItemData.NumberOfItems.ToString());
            telemetryParams.Add("ShopItemPaymentType", shopItemData.ShopItemPaymentType.ToString());
            telemetryParams.Add("Price", shopItemData.Price.ToString());
            telemetryParams.Add("PriceLabel", shopItemData.TransientPriceLabel);
            telemetryParams.Add("ShopSection", shopItemData.ShopSection.ToString());
            telemetryParams.Add("ShopItemBanner", shopItemData.ShopItemBanner.ToString());
            telemetryParams.Add("SuccessfullyAddedReward", successfullyAddedReward.ToString());

            HSecretsTelemetry.AddCurrentInGameCurrencyLevels(telemetryParams, saveGame, settingData);

            SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("ShopBuyComplete", telemetryParams);
        }

        /// <summary>
        /// Reward the player after they've viewed advertising, purchased an item, etc
        /// </summary>
        /// <param name="shopItemData">Shop item data</param>
        /// <returns><c>true</c> if the purchase was successful</returns>
        private bool RewardPlayerAfterPurchase(ShopItemData shopItemData)
        {
            bool successfullyAddedReward = false;
            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            try
            {
                switch (shopItemData.RewardType)
                {
                    case ShopItemRewardType.Energy:
                        saveGame.BuyEnergy(shopItemData.NumberOfItems);
                        break;
                    case ShopItemRewardType.Powerup:
                        // ProductId doubles as the PowerUpType enum member name for power-up
                        // items; Enum.Parse throws on an unknown or null name, which the catch
                        // below turns into a failed reward rather than a crash.
                        PowerUpType powerUpType = (PowerUpType)Enum.Parse(typeof(PowerUpType), shopItemData.ProductId);
                        saveGame.IncreasePowerups(powerUpType, shopItemData.NumberOfItems);
                        break;
                    case ShopItemRewardType.RemoveAds:
                        saveGame.LastAdvertAmnestyParsedTime = DateTime.UtcNow;
                        saveGame.HasMadeAnyIAP = true;
                        saveGame.AdvertDisableIAP = true;
                        // Removing ads is saved straight away, unlike the other rewards, so the
                        // flag persists even if the app is closed before the next save.
                        SingletonManager.Get<SaveGameBehaviour>().Save();
                        break;
                    case ShopItemRewardType.PremiumCurrency:
                        // Premium currency earned by watching an advert is not treated as a paid
                        // purchase, so only other payment types mark the player as having made an
                        // IAP and reset the advert amnesty time.
                        if (shopItemData.ShopItemPaymentType != ShopItemPaymentType.Advertising)
                        {
                            saveGame.LastAdvertAmnestyParsedTime = DateTime.UtcNow;
                            saveGame.HasMadeAnyIAP = true;
                        }
                        saveGame.IncreasePremiumCurrency(shopItemData.NumberOfItems, false);
                        break;
                }

                // Reached only when the switch did not throw, so reward types with no case (None
                // and any others) still count as successfully rewarded.
                successfullyAddedReward = true;
            }
            catch (Exception exc)
            {
                Log.LogError("RewardPlayerAfterPurchase: Failed to add reward after purchase: " + exc.ToString());
            }

            UpdateHUD();

            SendBuyCompleteTelemetry(shopItemData, successfullyAddedReward);
            return successfullyAddedReward;
        }

        /// <summary>
        /// login to social then send request then purchase playermessage with specified energy
        /// </summary>
        /// <returns><c>true</c> if succesful</returns>
        /// <param name="shopItemData">Shop item data.</param>
        private bool LoginToSocialThenSendRequest(ShopItemData shopItemData)
        {
            Log.Log("ShopPopup: LoginToSocialThenSendRequest: productId = " + shopItemData.ProductId);

            LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
            string socialError = localisation.GetText("GUI_FriendRequestFailed_Body");
            SocialHelper.ShowSocialSelectFriendsPopup(SocialSelectFriendsPopup.HelpType.Energy, shopItemData.NumberOfItems, "Shop", string.Empty, (bool result) =>
                {
                    if (result)
                    {
                        string itemName = shopItemData.TitleMixedCase;
                        if (string.IsNullOrEmpty(itemName))
                        {
                            itemName = shopItemData.Title;
                        }
                        string itemNameLocalised = localisation.GetFormattedText(itemName, shopItemData.NumberOfItems);
                        string statusMessage = localisation.GetFormattedText("GUI_FriendRequestEnergySuccess_Body", itemNameLocalised);
                        if (m_shopPurchaseConfirmationPopup != null)
                        {
                            m_shopPurchaseConfirmationPopup.ShowComplete(statusMessage);
                        }
                    }
                    else
                    {
                        if (m_shopPurchaseConfirmationPopup != null)
                        {
                            m_shopPurchaseConfirmationPopup.ShowError(socialError);
                        }
                    }
                });
            
            // The friend request result arrives later through the callback, so true only means the
            // selection popup was opened; the callback fills in the final complete or error state.
            return true;
        }

        #endregion

        /// <summary>
        /// Instanciates the prefab.
        /// </summary>
        /// <returns>The prefab.</returns>
        /// <param name="prefab">Prefab.</param>
        /// <param name="parent">Parent.</param>
        private GameObject InstanciatePrefab(GameObject prefab, GameObject parent)
        {
            GameObject instance = Instantiate(prefab) as GameObject;
            if (instance == null)
            {
                Log.LogError("ShopPopup: InstanciatePrefab: Failed to create instance of the prefab");
                return null;
            }

            if (parent != null)
            {
                instance.SetParentTransformIdentityLocalTransforms(parent.transform);
            }

            return instance;
        }

        /// <summary>
        /// Update buy button state
        /// </summary>
        /// <param name="buyButtonPressedState">indicates what state we want the buy button to be</param>
        private void UpdateBuyButtonState(bool buyButtonPressedState)
        {
            if (buyButtonPressedState)
            {
                m_buyButtonPressed = true;

                if (m_closeButton != null)
                {
                    m_closeButton.SetActive(false);
                }

                if (m_backButton != null)
                {
                    m_backButton.SetActive(false);
                }
            }
            else
            {
                m_buyButtonPressed = false;

                if (m_closeButton != null)
                {
                    m_closeButton.SetActive(true);
                }

                // The back button is not restored on the front end, which has nowhere to go back
                // to.
                if (m_currentSection != ShopSection.FrontEnd && m_backButton != null)
                {
                    m_backButton.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Presents the section
        /// </summary>
        /// <param name="section">Section to show</param>
        private void ShowSection(ShopSection section)
        {
            Log.Log("ShopPopup: ShowSection " + section);

            m_currentSection = section;

            switch (section)
            {
                case ShopSection.FrontEnd:
                    ShowFrontEnd();
                    break;
                case ShopSection.PremiumGameCurrency:
                case ShopSection.Energy:
                case ShopSection.PowerUps:
                case ShopSection.Special:
                default:
                    ShowItemSection(section);
                    break;
            }
        }

        /// <summary>
        /// Show one of the items section
        /// </summary>
        /// <param name="section">Section to show</param>
        private void ShowItemSection(ShopSection section)
        {
            if (m_shopFront != null)
            {
                m_shopFront.SetActive(false);
            }

            if (m_backButton != null)
            {
                m_backButton.SetActive(true);
            }

            if (m_shopItemPrefab == null)
            {
                Log.LogError("Shop: m_shopItemPrefab == null");
                return;
            }

            if (m_itemGrid == null)
            {
                Log.LogError("Shop: m_itemGrid == null");
                return;
            }

            if (m_shopCarousel != null)
            {
                m_shopCarousel.SetActive(false);
            }

            SectionParameters sectionParameters = new SectionParameters
                {
                    Section = section
                };

            // Started by name so it can be stopped by name; the parameters are passed boxed
            // because that overload takes a single object.
            StartCoroutine("ShowItemSectionCoroutine", sectionParameters);
        }

        /// <summary>
        /// Fills the item grid with the items of a section
        /// </summary>
        /// <returns>The section coroutine</returns>
        /// <param name="sectionParametersObject">Section parameters boxed in an Object so we can send it to a StartCoroutine</param>
        private IEnumerator ShowItemSectionCoroutine(object sectionParametersObject)
        {
            SectionParameters sectionParameters = (SectionParameters)sectionParametersObject;

            //wait for the next frame to make sure our shop items have properly destroyed themselves and the active status updates correctly
            yield return null;

            // Pooled items stay children of the grid, so every child is returned here before the
            // new section is filled.
            if (m_itemGrid.gameObject.transform.childCount > 0)
            {
                //we're destroying items here which will automatically destroy themselves as well but we must
                //return each item to the pool manually
                foreach (Transform previousItem in m_itemGrid.gameObject.transform)
                {
                    //reset position and scale before putting it on the pool
                    previousItem.localPosition = Vector3.zero;
                    previousItem.localScale = Vector3.one;
                    m_shopItemPool.ReturnToPool(previousItem.gameObject);
                }
            }

            SetSectionTitleForShop(sectionParameters.Section);

            List<ShopItemData> items = GetShopItemsFor(sectionParameters.Section);
            Log.Log("Shop: found " + items.Count + " items for section " + sectionParameters.Section);

            // Collect objects, to reactivate after reposition
            List<GameObject> objectsInList = new List<GameObject>();

            foreach (ShopItemData shopItemData in items)
            {
                // Items are taken inactive and only activated after all are set up, so the grid
                // lays them out together.
                GameObject newItem = m_shopItemPool.GetObjectFromPool(false);
                if (newItem == null)
                {
                    Log.LogError("Shop: Failed to get a ShopItem gameobject from pool");
                    continue;
                }

                newItem.transform.localPosition = Vector3.zero;
                newItem.transform.localScale = Vector3.one;
                newItem.name = shopItemData.Order + "_" + shopItemData.IconSpriteName;
                ShopItem shopItem = newItem.GetComponent<ShopItem>();
                if (shopItem == null)
                {
                    Log.LogError("Shop: Failed to find ShopItem component on instantiated prefab");
                    continue;
                }

                shopItem.Initialise(this, shopItemData);

                objectsInList.Add(newItem);
            }

            // We hide inactive first to allow the reposition to take effect
            m_itemGrid.hideInactive = true;

            foreach (GameObject objectInList in objectsInList)
            {
                objectInList.SetActive(true);
            }

            if (m_shopCarousel != null)
            {
                m_shopCarousel.SetActive(true);
            }

            if (m_itemGrid != null)
            {
                m_itemGrid.Reposition();
            }

            //wait for a frame so that the prefabs have the correct width and position
            yield return null;

            // Reset after a second frame so the panel's scroll limits use the final item sizes and
            // positions.
            if (m_draggablePanel != null)
            {
                //update the constraints of the draggable panel
                m_draggablePanel.ResetPosition();
            }
        }

        /// <summary>
        /// Sets the section title for shop.
        /// </summary>
        /// <param name="section">the shop section we want to set the title of the header for</param>
        private void SetSectionTitleForShop(ShopSection section)
        {
            LocalisationBehaviour locale = SingletonManager.Get<LocalisationBehaviour>();
            string labelText = locale.GetText("STORE_Title");
            switch (section)
            {
                case ShopSection.PremiumGameCurrency:
                    labelText = locale.GetText("STORE_Area_Coins");
                    break;
                case ShopSection.Energy:
                    labelText = locale.GetText("STORE_Area_Energy");
                    break;
                case ShopSection.PowerUps:
                    labelText = locale.GetText("STORE_Area_PowerUps");
                    break;
                case ShopSection.Special:
                    labelText = locale.GetText("STORE_Area_Special");
                    break;
                case ShopSection.FrontEnd:
                    break;
            }

            if (m_shopTitleLabel != null)
            {
                m_shopTitleLabel.text = labelText;
            }
        }

        /// <summary>
        /// Determines whether this shop item should be available on this platform
        /// </summary>
        /// <returns><c>true</c> if this instance is valid for platform the specified shopItemData; otherwise, <c>false</c>.</returns>
        /// <param name="shopItemData">The shop item we want to check out</param>
        private bool IsValidPlatformForItem(ShopItemData shopItemData)
        {
            ProviderDevices device = ProviderDevicesHelper.GetDevice();

            switch (shopItemData.ValidPlatform)
            {
                case ShopItemPlatform.All:
                    return true;
                case ShopItemPlatform.iOsOnly:
                    return Application.platform == RuntimePlatform.IPhonePlayer;
                case ShopItemPlatform.AndroidGooglePlayOnly:
                    if (Application.platform != RuntimePlatform.Android)
                    {
                        return false;
                    }

                    // Kindle Fire runs Android but is excluded from Google Play items, and the
                    // next case is the reverse; any unknown platform value hides the item.
                    if (device == ProviderDevices.KindleFire)
                    {
                        return false;
                    }
                    return true;
                case ShopItemPlatform.AndroidKindlePlayOnly:
                    if (Application.platform != RuntimePlatform.Android)
                    {
                        return false;
                    }

                    if (device != ProviderDevices.KindleFire)
                    {
                        return false;
                    }

                    return true;
                case ShopItemPlatform.AndroidOnly:
                    return Application.platform == RuntimePlatform.Android;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Show the front end content
        /// </summary>
        private void ShowFrontEnd()
        {
            Log.Log("ShopPopup: ShowFrontEnd");
            if (m_shopCarousel != null)
            {
                m_shopCarousel.SetActive(false);
            }

            if (m_shopFront != null)
            {
                m_shopFront.SetActive(true);
            }

            if (m_backButton != null)
            {
                m_backButton.SetActive(false);
            }

            SetSectionTitleForShop(ShopSection.FrontEnd);
        }

        /// <summary>
        /// Revalidates all unresolved receipts
        /// </summary>
        private void RevalidateAllUnresolvedReceipts()
        {
            if (!SingletonManager.Get<StoreManager>().RevalidateAllUnresolvedReceipts())
            {
                Log.LogError("ShopPopup: RevalidateAllUnresolvedReceipts: Failed to revalidate unresolved receipts");
            }
        }

        /// <summary>
        /// Updates the HUD.
        /// </summary>
        protected void UpdateHUD()
        {
            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            if (m_hudEnergyLabel != null)
            {
                m_hudEnergyLabel.text = saveGame.Energy.ToString();
            }

            if (m_hudPremiumCurrencyLabel != null)
            {
                m_hudPremiumCurrencyLabel.text = saveGame.PremiumCurrency.ToString();
            }
        }        
        #region Store Manager events
        /// <summary>
        /// The purchases that have been restored
        /// </summary>
        /// <param name="succeeded">did it succeed?</param>
        private void storeManager_OnPurchasesRestored(bool succeeded)
        {
            Log.Log("ShopPopup: OnPurchasesRestored");
            UpdateBuyButtonState(false);

            // Refresh the section to refresh energy levels.
            OnGoBack(false);
        }

        /// <summary>
        /// A purchase of the given id resulted in a receipt that was unresolved and could not be revalidated
        /// </summary>
        /// <param name="itemId">The item that was purchased that resulted in the receipt</param>
        private void storeManager_OnPurchaseCompleteWithReceiptValidationUnresolved(string itemId)
        {
            Log.Log("ShopPopup: OnPurchaseCompleteWithReceiptValidationUnresolved itemId = " + itemId);
            if (m_shopPurchaseConfirmationPopup != null)
            {
                m_shopPurchaseConfirmationPopup.ShowError(SingletonManager.Get<LocalisationBehaviour>().GetText("IAP_PurchaseFailed_Body"));
            }
        }

        /// <summary>
        /// A purchase of the given id resulted in a receipt failed revalidation
        /// </summary>
        /// <param name="itemId">The item that was purchased that resulted in the receipt</param>
        private void storeManager_OnPurchaseCompleteWithReceiptValidationFailed(string itemId)
        {
            Log.Log("ShopPopup: OnPurchaseCompleteWithReceiptValidationFailed itemId = " + itemId);
            if (m_shopPurchaseConfirmationPopup != null)
            {
                // While the confirmation popup is open the unlock happens when it is finished;
                // without it the buttons must be unlocked here. The same pattern applies to the
                // other failure handlers.
                m_shopPurchaseConfirmationPopup.ShowError(SingletonManager.Get<LocalisationBehaviour>().GetText("IAP_PurchaseFailed_Body"));
            }
            else
            {
                UpdateBuyButtonState(false);
            }
        }

        /// <summary>
        /// A purchase of the given id resulted in a receipt which passed successfully revalidation
        /// </summary>
        /// <param name="itemId">The item that was purchased that resulted in the receipt</param>
        private void storeManager_OnPurchaseCompleteWithReceiptValidationSucceeded(string itemId)
        {
            Log.Log("ShopPopup: OnPurchaseCompleteWithReceiptValidationSucceeded itemId = " + itemId);

            SettingData settingData = SingletonManager.Get<SettingData>();
            LocalisationBehaviour locale = SingletonManager.Get<LocalisationBehaviour>();

            // The item is looked up by the store's id instead of using the item stored in
            // StartPurchase, because this event can also come from revalidated receipts of earlier
            // sessions.
            ShopItemData currentItemBeingBought = settingData.FindShopItem(itemId);

            if (currentItemBeingBought == null)
            {
                Log.LogError("ShopPopup: OnPurchaseCompleteWithReceiptValidationSucceeded: FAILED to find item " + itemId + " in data");
                if (m_shopPurchaseConfirmationPopup != null)
                {
                    m_shopPurchaseConfirmationPopup.ShowError();
                }
                else
                {
                    // With no popup to report the missing item, the buttons are unlocked and the
                    // shop is closed.
                    UpdateBuyButtonState(false);
                    OnCloseButtonClicked();
                }
                return;
            }

            bool success = RewardPlayerAfterPurchase(currentItemBeingBought);

            string itemName = currentItemBeingBought.TitleMixedCase;
            if (string.IsNullOrEmpty(itemName))
            {
                itemName = currentItemBeingBought.Title;
            }
            string itemNameLocalised = locale.GetFormattedText(itemName, currentItemBeingBought.NumberOfItems);

            if (success)
            {
                string purchaseStatusMessage = locale.GetFormattedText("IAP_PurchaseSuccess_Body", itemNameLocalised);
                if (m_shopPurchaseConfirmationPopup != null)
                {
                    m_shopPurchaseConfirmationPopup.ShowComplete(purchaseStatusMessage);
                }
            }
            else
            {
                if (m_shopPurchaseConfirmationPopup != null)
                {
                    m_shopPurchaseConfirmationPopup.ShowError();
                }
            }
        }

        /// <summary>
        /// The purchase process has been cancelled for the given id
        /// </summary>
        /// <param name="itemId">The item that was cancelled</param>
        private void storeManager_OnPurchaseCancelled(string itemId)
        {
            Log.Log("ShopPopup: OnPurchaseCancelled itemId = " + itemId);
            if (m_shopPurchaseConfirmationPopup != null)
            {
                m_shopPurchaseConfirmationPopup.ShowError(SingletonManager.Get<LocalisationBehaviour>().GetText("IAP_PurchaseCancelled_Body"));
            }
            else
            {
                UpdateBuyButtonState(false);
            }
        }

        /// <summary>
        /// The given item id purchase has failed
        /// </summary>
        /// <param name="itemId">The item that failed</param>
        private void storeManager_OnPurchaseFailed(string itemId)
        {
            Log.Log("ShopPopup: OnPurchaseFailed itemId = " + itemId);
            if (m_shopPurchaseConfirmationPopup != null)
            {
                m_shopPurchaseConfirmationPopup.ShowError(SingletonManager.Get<LocalisationBehaviour>().GetText("IAP_PurchaseFailed_Body"));
            }
            else
            {
                UpdateBuyButtonState(false);
            }
        }
        #endregion

        #region Advert Manager events

        /// <summary>
        /// The advert failed to get served, so show an error message
        /// </summary>
        private void advertManager_OnFailedToBeServed()
        {
            if (m_shopPurchaseConfirmationPopup != null)
            {
                m_shopPurchaseConfirmationPopup.ShowError(SingletonManager.Get<LocalisationBehaviour>().GetText("ADDCREDIT_Message_SomethingWentWrong"));
            }
            else
            {
                UpdateBuyButtonState(false);
            }
        }

        /// <summary>
        /// The given video advert has successfully been watched
        /// </summary>
        /// <param name="duration">How much of the video was watched prior to this event firing. Its value should be equal to the Total Video Length</param>
        private void advertManager_OnAdvertSuccess(float duration)
        {
            Log.Log("ShopPopup: OnAdvertSuccess");

            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            LocalisationBehaviour locale = SingletonManager.Get<LocalisationBehaviour>();

            // Advert events can fire with no purchase started from this shop, in which case
            // nothing is rewarded.
            if (m_currentItemBeingBought == null)
            {
                Log.LogError("ShopPopup: OnAdvertSuccess: m_currentItemBeingBought == null");
                return;
            }

            bool success = RewardPlayerAfterPurchase(m_currentItemBeingBought);

            string itemName = m_currentItemBeingBought.TitleMixedCase;
            if (string.IsNullOrEmpty(itemName))
            {
                itemName = m_currentItemBeingBought.Title;
            }
            string itemNameLocalised = locale.GetFormattedText(itemName, m_currentItemBeingBought.NumberOfItems);

            if (success)
            {
                // Register that an advert has been successfully watched!
                saveGame.RegisterAdvertWatch();

                string purchaseStatusMessage = locale.GetFormattedText("ADDCREDIT_Message_WatchedAd", itemNameLocalised);
                if (m_shopPurchaseConfirmationPopup != null)
                {
                    m_shopPurchaseConfirmationPopup.ShowComplete(purchaseStatusMessage);
                }
            }
            else
            {
                string somethingWentWrongMessage = locale.GetFormattedText("ADDCREDIT_Message_SomethingWentWrong", itemNameLocalised);
                if (m_shopPurchaseConfirmationPopup != null)
                {
                    m_shopPurchaseConfirmationPopup.ShowError(somethingWentWrongMessage);
                }
            }
        }

        /// <summary>
        /// The given video advert failed to watch completed
        /// </summary>
        /// <param name="duration">How much of the video was watched prior to this event firing. Its value should be less than the Total Video Length</param>
        private void advertManager_OnAdvertFailed(float duration)
        {
            SettingData settingData = SingletonManager.Get<SettingData>();
            Log.Log("ShopPopup: OnAdvertWatched: user failed to watch an advert. They watched " + duration + " of " + settingData.TemporaryWaitTimeUntilVideoIsWatched);

            if (m_shopPurchaseConfirmationPopup != null)
            {
                string purchaseFailedMessage = SingletonManager.Get<LocalisationBehaviour>().GetText("ADDCREDIT_Message_Incomplete");
                m_shopPurchaseConfirmationPopup.ShowError(purchaseFailedMessage);
            }
        }

        #endregion

        #region Event Dispatching Convenience Wrappers
        /// <summary>
        /// Sends a game event to the event router if it is ready.
        /// </summary>
        /// <param name="eventType">Event type to be sent.</param>
        private void SendGameEvent(Enum eventType)
        {
            // Event sending must never break the shop flow, so any exception from the router is
            // logged and swallowed.
            try
            {
                if (SingletonManager.IsReady<GameEvents.GameEventRouter>())
                {
                    SingletonManager.Get<GameEvents.GameEventRouter>().SendEvent(eventType, gameObject);
                }
                else
                {
                    DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
                }
            }
            catch (Exception exc)
            {
                Log.LogError("ShopPopup: SendGameEvent: exception: " + exc.ToString());
            }
        }
        #endregion
    }
}
