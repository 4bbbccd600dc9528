/*
 * Represents one chosen power-up marble. It shows its number while empty, and when filled it hides
 * the number, shows the power-up icon and highlight, and plays a start animation followed by a
 * looping one. Clearing reverses all of this and stops the animation coroutine. Reset must run
 * before ClearSelection, because ClearSelection sends its sound through the mediator that Reset
 * stores.
 */
using System.Collections;
using UnityEngine;

public class PowerUpSelectionMarble : MonoBehaviour
{
    [SerializeField] private GameObject m_selectionHighlight = null;
    [SerializeField] private UILabel m_marbleNumberLabel = null;
    [SerializeField] private UISprite m_gadgetIcon = null;

    [SerializeField] private Animation m_animation = null;

    private bool m_hasPowerUpSet = false;
    private HSecrets.PowerUps.PowerUpType m_powerUpType;
    private HSecrets.HOSMediator m_mediator;

    /// <summary>
    /// Sets the marble's number and mediator, then clears it without sending the button-press event
    /// that ClearSelection sends.
    /// </summary>
    public void Reset(int marbleNumber, HSecrets.HOSMediator mediator)
    {
        m_mediator = mediator;
        m_marbleNumberLabel.text = marbleNumber.ToString();
        ActuallyClearSelection();
    }

    public HSecrets.PowerUps.PowerUpType GetPowerUpType()
    {
        return m_powerUpType;
    }

    /// <summary>
    /// Sends the button-press event first, then clears, so only player-driven clears make a sound.
    /// </summary>
    public void ClearSelection()
    {
        m_mediator.SendGameEvent(HSecrets.HOSGameEvent.GenericButtonPressed);
        ActuallyClearSelection();
    }

    private void ActuallyClearSelection()
    {
        m_selectionHighlight.SetActive(false);
        m_gadgetIcon.gameObject.SetActive(false);
        m_marbleNumberLabel.gameObject.SetActive(true);
        m_hasPowerUpSet = false;
        // The coroutine is stopped by name, which works only because SetPowerUp starts it by the
        // same string name.
        StopCoroutine("PlayHighlightAnimations");
    }

    public bool IsEmpty()
    {
        return (m_hasPowerUpSet == false);
    }

    /// <summary>
    /// The icon sprite name comes from the enum name, the same way as in PowerUpSelectionItem, so
    /// both use the same icon set.
    /// </summary>
    public void SetPowerUp(HSecrets.PowerUps.PowerUpType powerUpType)
    {
        m_gadgetIcon.gameObject.SetActive(true);
        m_gadgetIcon.spriteName = "GUI_powerUp_icon" + powerUpType.ToString();
        m_hasPowerUpSet = true;
        m_powerUpType = powerUpType;
        m_marbleNumberLabel.gameObject.SetActive(false);
        m_selectionHighlight.SetActive(true);
        StartCoroutine("PlayHighlightAnimations");
    }

    /// <summary>
    /// Waits one frame at a time until the start clip stops playing, then starts the loop clip. If
    /// the marble is cleared before then, the coroutine is stopped and the loop clip never starts.
    /// </summary>
    private IEnumerator PlayHighlightAnimations()
    {
        m_animation.Play("VFX_PowerUpSelectionStart");

        while (m_animation.IsPlaying("VFX_PowerUpSelectionStart"))
        {
            yield return null;
        }

        m_animation.Play("VFX_PowerUpSelectionLoop");
    }
}
