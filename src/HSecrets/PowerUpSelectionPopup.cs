/*
 * Runs the pre-game screen where the player picks power-ups. It creates one marble per marble slot
 * and one item per item slot, fills the items with five fixed power-ups, and toggles a power-up
 * into or out of the marbles when an owned item is clicked. Unowned power-ups open the shop, and
 * unavailable ones only show their locked description. On confirm, the chosen marbles are written
 * into GameState.CurrentPowerUps and each is deducted through the mediator before the mediator
 * continues. Initialise must run first, because every other method uses the marble and item arrays
 * it builds.
 */
using UnityEngine;
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using HSecrets.PowerUps;
using HSecrets.Shop;

namespace HSecrets
{    
    public class PowerUpSelectionPopup : MonoBehaviour
    {        
        [SerializeField] private UILabel m_titleLabel = null;
        [SerializeField] private UILabel m_infoTitleLabel = null;
        [SerializeField] private UILabel m_infoDescriptionLabel = null;

        [SerializeField] private GameObject m_chooseGadgetMarblePrefab = null;
        [SerializeField] private GameObject m_chooseGadgetListButtonPrefab = null;

        /// <summary>
        /// Marble slots set how many power-ups can be chosen. Item slots set how many power-ups can
        /// be listed, and m_pointers is indexed by item slot, so it needs at least as many entries
        /// as m_itemSlots.
        /// </summary>
        [SerializeField] private GameObject[] m_marbleSlots = null;
        [SerializeField] private GameObject[] m_itemSlots = null;
        [SerializeField] private UISprite[] m_pointers = null;

        private HOSMediator m_mediator;
        private PowerUpSelectionMarble[] m_marbles;
        private PowerUpSelectionItem[] m_items;

        public void Initialise(HOSMediator mediator)
        {
            m_mediator = mediator;            
            // The mediator's location display name is used as a localisation key here, not as
            // finished text.
            SetTitleLocalised(mediator.GetLocationDisplayName());
            InstantiateMarbles();
            InstantiateSlots();
            // Items must be created before this, and at least one item slot is required. The first
            // listed power-up is described as available, whatever its real availability.
            UpdateInfoText(m_items[0].GetPowerUpType(), true);
        }

        private void SetLocalisedText(UILabel label, string textKey)
        {
            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            label.text = localisationBehaviour.GetText(textKey);
        }

        private void SetTitleLocalised(string textKey)
        {
            SetLocalisedText(m_titleLabel, textKey);
        }

        private void InstantiateMarbles()
        {
            int count = m_marbleSlots.Length;
            m_marbles = new PowerUpSelectionMarble[count];
            for (int i = 0; i < count; i++)
            {
                GameObject instance = InstantiatePrefabAtRoot(m_chooseGadgetMarblePrefab, m_marbleSlots[i]);
                m_marbles[i] = instance.GetComponent<PowerUpSelectionMarble>();
                // Marbles are numbered from 1, so the marble at index 0 shows "1".
                m_marbles[i].Reset(i + 1, m_mediator);
            }
        }

        private void InstantiateSlots()
        {
            int count = m_itemSlots.Length;
            m_items = new PowerUpSelectionItem[count];
            for (int i = 0; i < count; i++)
            {
                GameObject instance = InstantiatePrefabAtRoot(m_chooseGadgetListButtonPrefab, m_itemSlots[i]);
                m_items[i] = instance.GetComponent<PowerUpSelectionItem>();
                m_items[i].Initialise(this);
            }            

            // The five power-ups fill item slots in this order. With fewer than five slots, the
            // later ones are dropped by AddPowerUp.
            AddPowerUp(PowerUpType.TimeFreeze);
            AddPowerUp(PowerUpType.HyperWatson);
            AddPowerUp(PowerUpType.CleanerSweep);
            AddPowerUp(PowerUpType.HeadStart);
            AddPowerUp(PowerUpType.TimeForScore);
        }

        /// <summary>
        /// HeadStart is usable only in Selection mode and TimeForScore only in Cascade. Every other
        /// type is always available. The power-up goes into the first empty item, and nothing
        /// happens when none is empty.
        /// </summary>
        private void AddPowerUp(PowerUpType powerUpType)
        {
            bool isAvailable = true;
            if (powerUpType == PowerUpType.HeadStart && GameModeHelper.GetCurrentGameMode() != HOSMediator.GameMode.Selection)
            {
                isAvailable = false;
            }

            if (powerUpType == PowerUpType.TimeForScore && GameModeHelper.GetCurrentGameMode() != HOSMediator.GameMode.Cascade)
            {
                isAvailable = false;
            }            
            
            int powerUpSlotCount = m_items.Length;
            for (int i = 0; i < powerUpSlotCount; i++) 
            {
                if (m_items[i].IsEmpty())
                {
                    m_items[i].SetPowerUpType(powerUpType, isAvailable);
                    break;
                }
            }
        }

        private GameObject InstantiatePrefabAtRoot(GameObject prefab, GameObject root)
        {
            GameObject instance = Instantiate(prefab) as GameObject;
            instance.SetParentTransformIdentityLocalTransforms(root.transform);            
            return instance;
        }
        
        public void OnPopupCloseButtonClicked()
        {
            m_mediator.OnPopupCloseButtonClicked();
        }

        /// <summary>
        /// CurrentPowerUps is rebuilt from scratch in marble order, and every chosen power-up is
        /// deducted from the stock through the mediator before the mediator is told to continue.
        /// </summary>
        public void OnMainButtonClicked()
        {
            GameState gameState = Belviro.Core.SingletonManager.Get<GameState>();
            gameState.CurrentPowerUps.Clear();

            int count = m_marbles.Length;
            for (int i = 0; i < count; i++)
            {
                if (m_marbles[i].IsEmpty() == false)
                {
                    gameState.CurrentPowerUps.Add(new GameState.PowerUpUsage { PowerUpType = m_marbles[i].GetPowerUpType() });
                    m_mediator.DecreasePowerUp(m_marbles[i].GetPowerUpType());
                }
            }

            // When exactly two entries were chosen and the second is Invalid, the first entry's
            // type moves to the second and the first becomes TimeFreeze: [HyperWatson, Invalid]
            // turns into [TimeFreeze, HyperWatson].
            if (gameState.CurrentPowerUps.Count == 2 && gameState.CurrentPowerUps[1].PowerUpType == PowerUpType.Invalid)
            {
                gameState.CurrentPowerUps[1].PowerUpType = gameState.CurrentPowerUps[0].PowerUpType;
                gameState.CurrentPowerUps[0].PowerUpType = PowerUpType.TimeFreeze;
            }            

            m_mediator.OnPopupMainButtonClicked();
        }

        /// <summary>
        /// A button sound is sent for every click. An unavailable power-up only updates the info
        /// text. An available one with none owned opens the shop's power-up section, and one that
        /// is owned toggles a marble. The info text is refreshed in all three cases.
        /// </summary>
        public void OnPowerUpSlotClicked(PowerUpType powerUpType, bool hasSomeOfThisPowerUp, bool isAvailable)
        {
            m_mediator.SendGameEvent(HOSGameEvent.GenericButtonPressed);
            if (isAvailable)
            {
                if (hasSomeOfThisPowerUp == false)
                {
                    // the player does not have any of these power ups so go to the shop
                    m_mediator.StartShopPopup(ShopSection.PowerUps);
                }
                else
                {
                    AddOrRemoveMarble(powerUpType);
                }
            }

            UpdateInfoText(powerUpType, isAvailable);
        }

        /// <summary>
        /// Localisation keys come from the enum name, so TimeFreeze reads
        /// "GUI_PowerUpTitle_TimeFreeze". Renaming an enum value therefore needs matching keys. A
        /// pointer is shown only under item slots holding this type.
        /// </summary>
        private void UpdateInfoText(PowerUpType powerUpType, bool isAvailable)
        {
            string powerUpName = powerUpType.ToString();
            SetLocalisedText(m_infoTitleLabel, "GUI_PowerUpTitle_" + powerUpName);
            if (isAvailable)
            {
                SetLocalisedText(m_infoDescriptionLabel, "GUI_PowerUpDescription_" + powerUpName);
            }
            else
            {
                SetLocalisedText(m_infoDescriptionLabel, "GUI_PowerUpDescription_Locked");
            }

            int slotCount = m_items.Length;
            for (int slotIndex = 0; slotIndex < slotCount; slotIndex++)
            {
                if (m_items[slotIndex].IsEmpty() == false && m_items[slotIndex].GetPowerUpType() == powerUpType)
                {
                    m_pointers[slotIndex].gameObject.SetActive(true);
                }
                else
                {
                    m_pointers[slotIndex].gameObject.SetActive(false);
                }
            }
        }
        
        /// <summary>
        /// Acts as a toggle. If a marble already holds the type, the first such marble is cleared
        /// and the method returns. Otherwise the type goes into the first empty marble. With three
        /// marbles holding [TimeFreeze, empty, HeadStart], clicking HeadStart clears index 2, and
        /// clicking CleanerSweep fills index 1. With all marbles full, a new type is ignored.
        /// </summary>
        private void AddOrRemoveMarble(PowerUpType powerUpType)
        {
            int firstEmptySlot = -1;
            int count = m_marbles.Length;
            for (int i = 0; i < count; i++)
            {
                PowerUpSelectionMarble marble = m_marbles[i];
                if (marble.IsEmpty() == false)
                {
                    if (marble.GetPowerUpType() == powerUpType)
                    {
                        marble.ClearSelection();
                        return;
                    }
                }
                else if (firstEmptySlot == -1)
                {
                    firstEmptySlot = i;
                }
            }
            
            if (firstEmptySlot != -1)
            {
                m_marbles[firstEmptySlot].SetPowerUp(powerUpType);
            }
        }
    }
}
