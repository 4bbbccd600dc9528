/*
 * Drives one power-up button. Initialise binds it to a mediator and a power-up type, and the
 * button then either activates at once, when the mediator says so, or waits for a click.
 * Activation tells the mediator, shows the border and highlight, and plays a start animation
 * followed by a looping one. Each frame while active, Update checks the mediator, and once the
 * power-up stops or results are showing it deactivates the power-up and plays a removal animation
 * before hiding the button.
 */
using UnityEngine;
using System.Collections;

public class HOSPowerUpButton : MonoBehaviour
{
  [SerializeField]
  private UISprite       m_gadgetIcon           = null;
  [SerializeField]
  private UISprite       m_whiteBorder          = null;
  [SerializeField]
  private GameObject     m_highlightRoot        = null;
  [SerializeField]
  private Animation      m_animationRoot        = null;

  private HSecrets.HOSMediator                  m_mediator             = null;
  private HSecrets.PowerUps.PowerUpType         m_powerUpType;

  private bool           m_isActive             = false;
  
  public void Initialise(HSecrets.HOSMediator mediator, HSecrets.PowerUps.PowerUpType powerUpType)
  {
    m_mediator     = mediator;
    m_powerUpType  = powerUpType;

    m_gadgetIcon.gameObject.SetActive(true);
    // The enum's name is appended, so TimeFreeze gives GUI_powerUp_iconTimeFreeze.
    m_gadgetIcon.spriteName = "GUI_powerUp_icon" + powerUpType;
    m_whiteBorder.gameObject.SetActive(false);
    m_highlightRoot.SetActive(false);

    m_isActive = false;

    if (mediator.ShouldAutoActivatePowerUp(powerUpType))
    {
      Activate();
      gameObject.SetActive(false);
    }
  }
  
  public void Activate()
  {
    m_mediator.ActivatePowerUp(m_powerUpType);
    m_whiteBorder.gameObject.SetActive(true);
    m_highlightRoot.SetActive(true);
    m_isActive = true;

    StartCoroutine(PlayHighlightAnimations());
  }

  private IEnumerator PlayHighlightAnimations()
  {
    m_highlightRoot.animation.Play("VFX_PowerUpSelectionStart");

    while (m_highlightRoot.animation.IsPlaying("VFX_PowerUpSelectionStart")) yield return null;

    m_highlightRoot.animation.Play("VFX_PowerUpSelectionLoop");
  }

  //--------------------------------------------------------------------------------
  // UGUI hookups
  //--------------------------------------------------------------------------------

  public void OnClicked()
  {
    // Repeat clicks are ignored once activated, so the button-press event and the activation are
    // sent only once.
    if (m_isActive) return;

    m_mediator.SendGameEvent(HSecrets.HOSGameEvent.GenericButtonPressed);

    Activate();
  }

  public void Update()
  {
    if (m_isActive)
    {
      if (!m_mediator.IsPowerUpActive(m_powerUpType) || m_mediator.IsInShowingResultsState() == true)
      {
        StartCoroutine(RemoveFromScreen());
      }
    }
  }

  private IEnumerator RemoveFromScreen()
  {
    m_mediator.DeactivatePowerUp(m_powerUpType);
    // The flag is cleared before the first yield, so Update starts this coroutine only once. The
    // collider is disabled so the button cannot be clicked while it is being removed.
    m_isActive     = false;
    collider.enabled = false;

    m_animationRoot.Play("GUI_GadgetRemove");

    while (m_animationRoot.IsPlaying("GUI_GadgetRemove")) yield return null;

    m_animationRoot.gameObject.SetActive(false);
  }
}
