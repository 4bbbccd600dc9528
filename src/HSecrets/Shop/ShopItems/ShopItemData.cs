/*
 * Holds the settings for one shop entry as plain mutable properties. ShopItem.Initialise reads
 * them to build its display. It also writes TransientPriceLabel with the price text it chose, so
 * that property is filled at display time rather than with the rest.
 */
using UnityEngine;

namespace HSecrets.Shop.ShopItems
{
    public class ShopItemData
    {
        public string Title { get; set; }
        public string TitleMixedCase { get; set; }
        public string Description { get; set; }

        public int NumberOfItems { get; set; }

        public int Price { get; set; }

        public string ProductId { get; set; }

        public bool Enabled { get; set; }

        public string IconSpriteName { get; set; }

        public string Order { get; set; }

        public ShopSection ShopSection { get; set; }

        public ShopItemPaymentType ShopItemPaymentType { get; set; }

        public ShopItemBanner ShopItemBanner { get; set; }

        public ShopItemPlatform ValidPlatform { get; set; }

		public ShopItemRewardType RewardType { get; set; }

        public string TransientPriceLabel { get; set; }
    }
}
