/*
 * Represents one shop section entry. Initialise asks the popup for that section's items; when the
 * list is empty, it shows the coming-soon marker and marks the entry disabled. Clicks are
 * forwarded to the popup only for non-empty sections, and only after Initialise has run.
 */
using Belviro;
using UnityEngine;

namespace HSecrets.Shop.ShopItems
{
    public class ShopFrontEndItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_comingSoonRoot;

        [SerializeField]
        private ShopSection m_shopSection;

        private bool m_comingSoonEnabled;

        private ShopPopup m_shopPopup;

        public void Initialise(ShopPopup shopPopup)
        {
            m_shopPopup = shopPopup;

            var shopItemDataList = m_shopPopup.GetShopItemsFor(m_shopSection);
            m_comingSoonEnabled = (shopItemDataList.Count == 0);

            if (m_comingSoonRoot != null)
            {
                m_comingSoonRoot.SetActive(m_comingSoonEnabled);
            }
        }

        public void OnSectionButtonClicked()
        {
            Logging.Log("ShopFrontEndItem: OnSectionButtonClicked");

            if (m_comingSoonEnabled == false && m_shopPopup != null)
            {
                m_shopPopup.OnSectionButtonClicked(m_shopSection);
            }
        }
    }
}
