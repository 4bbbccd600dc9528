/*
 * Fills one shop entry from a ShopItemData and the store's state, then forwards clicks on it to
 * the owning ShopPopup. Initialise sets the title and description through localisation, picks the
 * number badge and its icon, and works out the price text. It then hides every banner and button
 * and turns on one background, at most one banner, and the single button or owned marker that fits
 * the payment type and availability. It also writes the chosen price text back into the data
 * object. OnBuyItem reads the data and owned flag that Initialise stored, so Initialise must run
 * first.
 */
using Belviro;
using Belviro.Core;
using Belviro.InAppPurchasing;
using Belviro.Localisation;
using UnityEngine;

namespace HSecrets.Shop.ShopItems
{
    public class ShopItem : MonoBehaviour
    {
        public delegate void OnPurchaseFinishedHandler(bool succeeded);

        [SerializeField]
        private UILabel m_titleLabel;

        [SerializeField]
        private UILabel m_descriptionLabel;

        // Number icon variables
        [SerializeField]
        private GameObject m_numberFrame;

        [SerializeField]
        private GameObject m_numberFrameWithIcon;

        [SerializeField]
        private GameObject m_numberFrameWithoutIcon;

        [SerializeField]
        private UILabel m_numberLabelWithIcon;

        [SerializeField]
        private UILabel m_numberLabelWithoutIcon;

        [SerializeField]
        private UISprite m_numberFrameIcon;

        // Button types
        [SerializeField]
        private GameObject m_premiumCurrencyButton;

        [SerializeField]
        private UILabel m_premiumCurrencyLabel;

        [SerializeField]
        private GameObject m_realMoneyButton;

        [SerializeField]
        private GameObject m_socialButton;

        [SerializeField]
        private UILabel m_socialButtonLabel;

        [SerializeField]
        private GameObject m_itemOwned;

        [SerializeField]
        private UILabel m_realMoneyLabel;

        [SerializeField]
        private UISprite m_itemSprite;

        [SerializeField]
        private GameObject m_bannerBestValue;

        [SerializeField]
        private GameObject m_bannerMostPopular;

        [SerializeField]
        private GameObject m_blueBackgroundFrame;

        [SerializeField]
        private GameObject m_redBackgroundFrame;

        // Item Amount
        [SerializeField]
        private GameObject m_itemInventory;

        [SerializeField]
        private UILabel m_itemInventoryLabel;

        [SerializeField]
        private UIButton m_itemButton;

        /// <summary>
        /// Set by Initialise; OnBuyItem sends restore and purchase requests to it.
        /// </summary>
        protected ShopPopup m_shopPopup;
        
        private ShopItemData m_shopItemData;
        /// <summary>
        /// True only for a non-consumable product the store reports as bought at least once. It
        /// disables the button and makes OnBuyItem ignore clicks, except on restore items.
        /// </summary>
        private bool m_isItemOwned;

        public void Initialise(ShopPopup shopPopup, ShopItemData shopItemData)
        {
            m_shopPopup = shopPopup;
            m_shopItemData = shopItemData;
            // Reset on each call so a previous item's owned state does not carry over.
            m_isItemOwned = false;

            LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
            StoreManager storeManager = SingletonManager.Get<StoreManager>();

            if (m_titleLabel != null)
            {
                m_titleLabel.text = localisation.GetText(shopItemData.Title);
            }

            if (m_descriptionLabel != null)
            {
                if (!string.IsNullOrEmpty(shopItemData.Description))
                {
                    // The item count is passed as a format argument to the localised description.
                    m_descriptionLabel.text = localisation.GetFormattedText(shopItemData.Description, shopItemData.NumberOfItems);
                }
                else
                {
                    m_descriptionLabel.text = string.Empty;
                }
            }

            // A count of zero or less hides the number badge entirely.
            if (shopItemData.NumberOfItems > 0)
            {
                // Only energy and premium currency rewards get an icon; every other reward type
                // uses the plain frame.
                bool withIcon = false;
                string iconSpriteName = string.Empty;
                switch (shopItemData.RewardType)
                {
                    case ShopItemRewardType.Energy:
                        withIcon = true;
                        iconSpriteName = "GUI_map_iconEnergy";
                        break;

                    case ShopItemRewardType.PremiumCurrency:
                        withIcon = true;
                        iconSpriteName = "GUI_coin";
                        break;
                }

                if (m_numberFrame != null)
                {
                    m_numberFrame.SetActive(true);
                }
                    
                string numberLabelText;
                // Powerups show a multiplier and others the bare number: a count of 3 becomes x3
                // for a powerup and 3 for energy.
                if(shopItemData.RewardType == ShopItemRewardType.Powerup)
                {
                    numberLabelText = string.Format("x{0}", shopItemData.NumberOfItems);
                }
                else
                {
                    numberLabelText = string.Format("{0}", shopItemData.NumberOfItems);
                }
                // Exactly one of the two frames is shown, and the label is written into the one
                // that is active.
                if (withIcon)
                {
                    if (m_numberLabelWithIcon != null)
                    {
                        m_numberLabelWithIcon.text = numberLabelText;
                    }

                    if (m_numberFrameWithIcon != null)
                    {
                        m_numberFrameWithIcon.SetActive(true);
                    }

                    if (m_numberFrameIcon != null)
                    {
                        m_numberFrameIcon.spriteName = iconSpriteName;
                    }

                    if (m_numberFrameWithoutIcon != null)
                    {
                        m_numberFrameWithoutIcon.SetActive(false);
                    }
                }
                else
                {
                    if (m_numberLabelWithoutIcon != null)
                    {
                        m_numberLabelWithoutIcon.text = numberLabelText;
                    }

                    if (m_numberFrameWithoutIcon != null)
                    {
                        m_numberFrameWithoutIcon.SetActive(true);
                    }

                    if (m_numberFrameWithIcon != null)
                    {
                        m_numberFrameWithIcon.SetActive(false);
                    }
                }
            }
            else
            {
                if (m_numberFrame != null)
                {
                    m_numberFrame.SetActive(false);
                }
            }

            // Later steps override earlier ones when choosing the price text: first the raw price,
            // then the localised STORE_AdFree text for a price of zero or less, then the payment
            // type's own text.
            bool isItemAvailable = true;
            string itemPrice = shopItemData.Price.ToString();

            if (shopItemData.Price <= 0)
            {
                itemPrice = localisation.GetText("STORE_AdFree");
            }

            if (shopItemData.ShopItemPaymentType == ShopItemPaymentType.RealCurrency)
            {
                if (string.IsNullOrEmpty(shopItemData.ProductId) == false)
                {
                    // Only a real-currency item with a product id is checked against the store;
                    // every other item stays available.
                    isItemAvailable = storeManager.IsItemAvailable(shopItemData.ProductId);

                    if (isItemAvailable)
                    {
                        // The store's price string replaces the numeric price, so this text comes
                        // from the store rather than from Price.
                        itemPrice = storeManager.GetItemPriceAsString(shopItemData.ProductId);

                        // figure out if it's already owned
                        int purchaseCount = storeManager.GetPurchaseCountForItem(shopItemData.ProductId);
                        Belviro.InAppPurchasing.PurchaseType purchaseType = storeManager.GetPurchaseTypeForItem(shopItemData.ProductId);
                        // Consumable products are never marked owned, however many times they were
                        // bought.
                        if (purchaseType == Belviro.InAppPurchasing.PurchaseType.NonConsumable && purchaseCount > 0)
                        {
                            m_isItemOwned = true;
                        }
                    }
                    else
                    {
                        Logging.LogError("ShopItem: Item not available in Store, shopItemData.ProductId=" + shopItemData.ProductId);
                    }
                }
                else
                {
                    Logging.LogError("ShopItem: Invalid productId for ShopItem that uses real currency");
                }
            }
            else if (shopItemData.ShopItemPaymentType == ShopItemPaymentType.Social)
            {
                // Social and restore items hide the number badge here, even if the count logic
                // above has shown it.
                itemPrice = localisation.GetText("GUI_AskFriendsEnergy_Title");
                if (m_numberFrame != null)
                {
                    m_numberFrame.SetActive(false);
                }
            }
            else if (shopItemData.ShopItemPaymentType == ShopItemPaymentType.RestorePurchases)
            {
                itemPrice = localisation.GetText("STORE_RestorePurchasesButton");
                if (m_numberFrame != null)
                {
                    m_numberFrame.SetActive(false);
                }
            }

            // The inventory display is always hidden by this method.
            if (m_itemInventory != null)
            {
                m_itemInventory.SetActive(false);
            }

            // The same text goes into all three button labels; only one of those buttons is shown
            // later.
            if (m_premiumCurrencyLabel != null)
            {
                m_premiumCurrencyLabel.text = itemPrice;
            }

            if (m_realMoneyLabel != null)
            {
                m_realMoneyLabel.text = itemPrice;
            }

            if (m_socialButtonLabel != null)
            {
                m_socialButtonLabel.text = itemPrice;
            }

            // Stored on the data object itself, so other code holding the same ShopItemData sees
            // the text shown here.
            shopItemData.TransientPriceLabel = itemPrice;

            // Clears the banners, buttons and owned marker before at most one of each is turned on
            // below.
            HideAllNonTrivialGameObjects();

            // Advertising items get the red frame, and every other payment type gets the blue one.
            bool isSpecial = (shopItemData.ShopItemPaymentType == ShopItemPaymentType.Advertising);
            if (isSpecial)
            {
                if (m_redBackgroundFrame != null)
                {
                    m_redBackgroundFrame.SetActive(true);
                }

                if (m_blueBackgroundFrame != null)
                {
                    m_blueBackgroundFrame.SetActive(false);
                }
            }
            else
            {
                if (m_redBackgroundFrame != null)
                {
                    m_redBackgroundFrame.SetActive(false);
                }

                if (m_blueBackgroundFrame != null)
                {
                    m_blueBackgroundFrame.SetActive(true);
                }
            }

            // Banner values other than the two handled here leave both banners hidden.
            switch (shopItemData.ShopItemBanner)
            {
                case ShopItemBanner.BestValue:
                    if (m_bannerBestValue != null)
                    {
                        m_bannerBestValue.SetActive(true);
                    }
                    break;

                case ShopItemBanner.MostPopular:
                    if (m_bannerMostPopular != null)
                    {
                        m_bannerMostPopular.SetActive(true);
                    }
                    break;
            }

            // An owned item shows the owned marker and a disabled button instead of any buy
            // button.
            if (isItemAvailable)
            {
                if (m_isItemOwned)
                {
                    if (m_itemOwned != null)
                    {
                        m_itemOwned.SetActive(true);
                    }

                    if (m_itemButton != null)
                    {
                        m_itemButton.isEnabled = false;
                    }
                }
                else
                {
                    switch (shopItemData.ShopItemPaymentType)
                    {
                        case ShopItemPaymentType.PremiumCurrency:
                            if (m_premiumCurrencyButton != null)
                            {
                                m_premiumCurrencyButton.SetActive(true);
                            }
                            break;

                        case ShopItemPaymentType.Social:
                            if (m_socialButton != null)
                            {
                                m_socialButton.SetActive(true);
                            }
                            break;

                        // Real-currency, restore and any unlisted payment type, such as
                        // advertising, all use the real-money button.
                        case ShopItemPaymentType.RealCurrency:
                        case ShopItemPaymentType.RestorePurchases:

                        default:
                            if (m_realMoneyButton != null)
                            {
                                m_realMoneyButton.SetActive(true);
                            }
                            break;
                    }
                }
            }
            else
            {
                // When the store lacks the product, the real-money button is shown, and the
                // generic buy text overwrites the price written above.
                if (m_realMoneyLabel != null)
                {
                    m_realMoneyLabel.text = localisation.GetText("IAP_Generic_Buy");
                }

                if (m_realMoneyButton != null)
                {
                    m_realMoneyButton.SetActive(true);
                }
            }

            if (m_itemSprite != null)
            {
                m_itemSprite.spriteName = shopItemData.IconSpriteName;
            }
        }

        /// <summary>
        /// Leaves the backgrounds, number frames and inventory display untouched, because
        /// Initialise sets those itself.
        /// </summary>
        private void HideAllNonTrivialGameObjects()
        {
            if (m_bannerBestValue != null)
            {
                m_bannerBestValue.SetActive(false);
            }

            if (m_bannerMostPopular != null)
            {
                m_bannerMostPopular.SetActive(false);
            }

            if (m_itemOwned != null)
            {
                m_itemOwned.SetActive(false);
            }

            if (m_premiumCurrencyButton != null)
            {
                m_premiumCurrencyButton.SetActive(false);
            }

            if (m_socialButton != null)
            {
                m_socialButton.SetActive(false);
            }

            if (m_realMoneyButton != null)
            {
                m_realMoneyButton.SetActive(false);
            }
        }

        public void OnBuyItem()
        {
            Logging.Log("ShopItem: OnBuyItem");

            // Restore items are forwarded even when marked owned; the owned check guards only
            // purchases.
            if (m_shopItemData.ShopItemPaymentType == ShopItemPaymentType.RestorePurchases)
            {
                m_shopPopup.OnRestorePurchasesButtonClicked();
            }
            else
            {
                if (m_isItemOwned)
                {
                    return;
                }

                // A social item needs a social network login first. Without one, the connection
                // popup is shown and no purchase starts.
                if (m_shopItemData.ShopItemPaymentType == ShopItemPaymentType.Social && !SocialHelper.IsLoggedIntoASocialNetwork())
                {
                    SocialHelper.ShowSocialConnectionPopup("OnBuyItem", string.Empty, null);
                }
                else
                {
                    m_shopPopup.StartPurchase(m_shopItemData);
                }
            }
        }
    }
}
