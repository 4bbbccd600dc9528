/*
 * Forwards a click on this object to the mediator's OnWrongClick; SetMediator must be called
 * first.
 */
using UnityEngine;

namespace HSecrets
{
  public class HOSWrongClick : MonoBehaviour
  {
    private HOSMediator                                   m_Mediator              = null;

    public void SetMediator(HOSMediator mediator)
    {
      m_Mediator = mediator;
    }

    private void OnClick()
    {
      m_Mediator.OnWrongClick(this);
    }
  }
}
