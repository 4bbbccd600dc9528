/*
 * Represents one listed power-up in the selection popup. It starts as an empty, unavailable frame,
 * displays a power-up's icon and owned count once a type is assigned, and reports clicks on filled
 * slots back to the popup along with ownership and availability.
 */
using UnityEngine;
using Belviro;

public class PowerUpSelectionItem : MonoBehaviour
{    
    [SerializeField] private UISprite m_gadgetIcon = null;
    [SerializeField] private GameObject m_inventoryRoot = null;
    [SerializeField] private UILabel m_inventoryLabel = null;
    [SerializeField] private UISprite m_frameFull = null;
    [SerializeField] private UISprite m_frameEmpty = null;

    private HSecrets.PowerUpSelectionPopup m_powerUpSelectionPopup;
    private HSecrets.PowerUps.PowerUpType m_powerUpType;
    /// <summary>
    /// Computed only inside SetInventoryLabel, so it reflects the save data at the moment
    /// SetPowerUpType ran.
    /// </summary>
    private bool m_hasSomeOfThisPowerUp;
    private bool m_isEmpty = true;
    private bool m_isAvailable = true;
    
    /// <summary>
    /// Puts the slot back into its empty state and records the popup that receives clicks.
    /// Availability is false until SetPowerUpType assigns a type.
    /// </summary>
    public void Initialise(HSecrets.PowerUpSelectionPopup powerUpSelectionPopup)
    {
        m_powerUpSelectionPopup = powerUpSelectionPopup;

        m_isEmpty = true;
        m_isAvailable = false;
        m_gadgetIcon.gameObject.SetActive(false);
        m_inventoryRoot.SetActive(false);
        m_frameFull.gameObject.SetActive(false);
        m_frameEmpty.gameObject.SetActive(true);
    }

    public bool IsEmpty()
    {
        return m_isEmpty;
    }

    public void SetPowerUpType(HSecrets.PowerUps.PowerUpType powerUpType, bool isAvailable)
    {
        m_isEmpty = false;
        m_isAvailable = isAvailable;
        m_powerUpType = powerUpType;
        m_gadgetIcon.gameObject.SetActive(true);
        // The sprite name is built from the enum name, so each power-up type needs a matching
        // "GUI_powerUp_icon" sprite.
        m_gadgetIcon.spriteName = "GUI_powerUp_icon" + powerUpType.ToString();
        if (isAvailable)
        {
            m_gadgetIcon.alpha = 1.0f;
        }
        else
        {
            // Unavailable power-ups stay visible but are drawn at 20% opacity.
            m_gadgetIcon.alpha = 0.2f;
        }

        SetInventoryLabel();
        m_frameFull.gameObject.SetActive(true);
        m_frameEmpty.gameObject.SetActive(false);
    }

    /// <summary>
    /// The owned count is read from the saved game. A positive count is shown as a number, while
    /// zero shows "+" and marks the slot so a click opens the shop.
    /// </summary>
    private void SetInventoryLabel()
    {
        m_inventoryRoot.SetActive(true);
        int numberAvailable = Belviro.Core.SingletonManager.Get<HSecrets.SaveGameBehaviour>().Data.GetNumberOfPowerUpsAvaliable(m_powerUpType);
        if (numberAvailable > 0)
        {
            m_inventoryLabel.text = numberAvailable.ToString();
            m_hasSomeOfThisPowerUp = true;
        }
        else
        {
            m_inventoryLabel.text = "+";
            m_hasSomeOfThisPowerUp = false;
        }
    }

    public HSecrets.PowerUps.PowerUpType GetPowerUpType()
    {
        return m_powerUpType;
    }

    /// <summary>
    /// Empty slots ignore clicks. Otherwise the popup receives the cached ownership and
    /// availability values.
    /// </summary>
    public void OnClicked()
    {
        if (m_isEmpty)
        {
            return;
        }
        m_powerUpSelectionPopup.OnPowerUpSlotClicked(m_powerUpType, m_hasSomeOfThisPowerUp, m_isAvailable);
    }
}
