/*
 * Keeps a combo multiplier, its countdown timer and the highest multiplier reached, using limits
 * read from the mediator on each call. Increasing adds the item's boost, caps it at the mediator's
 * limit and refills the timer. Decreasing subtracts but never goes below the initial value.
 * UpdateComboTimer counts the timer down by Time.deltaTime and, when it runs out, sends
 * ComboTimedOut and resets. Every multiplier change goes through SetComboMultiplier, so the peak
 * stays current.
 */
using HSecrets;
using UnityEngine;

public class HOSComboBarLogic
{
    private int m_comboMultiplier = 0;
    private float m_comboTimer = 0;

    /// <summary>
    /// Reset never lowers this, so the peak survives timeouts and resets for the life of the
    /// instance.
    /// </summary>
    private int m_highestComboMultiplier;

    public void Reset(HOSMediator mediator)
    {
        SetComboMultiplier(mediator.GetInitialComboValue());
        m_comboTimer = 0f;
    }

    public int GetHighestComboMultiplier()
    {
        return m_highestComboMultiplier;
    }

    private void SetComboMultiplier(int comboMultiplier)
    {
        m_comboMultiplier = comboMultiplier;
        if (m_comboMultiplier > m_highestComboMultiplier)
        {
            m_highestComboMultiplier = m_comboMultiplier;
        }
    }

    public int GetComboMultiplier()
    {
        return m_comboMultiplier;
    }

    public float GetNormalisedComboTimer(float comboTimeSeconds)
    {
        // A zero duration would divide by zero, so the bar reads as full instead; otherwise 1.5 s
        // left of 3 s gives 0.5.
        if (comboTimeSeconds == 0)
        {
            return 1f;
        }

        return m_comboTimer / comboTimeSeconds;
    }

    public void IncreaseComboMultiplier(HOSMediator mediator, HOSItem item)
    {
        int newCombo = m_comboMultiplier + item.GetComboBoost();
        int comboLimit = mediator.GetComboLimit();
        // Example: multiplier 4 plus boost 3 is 7, which a limit of 5 cuts to 5.
        if (newCombo>comboLimit)
            newCombo = comboLimit;

        SetComboMultiplier(newCombo);
        m_comboTimer = mediator.GetComboTimeSeconds();
    }

    public void DecreaseComboMultiplier(HOSMediator mediator, int decrease)
    {
        int newCombo = m_comboMultiplier - decrease;
        int initalComboValue = mediator.GetInitialComboValue();
        if (newCombo < initalComboValue)
            newCombo = initalComboValue;

        SetComboMultiplier(newCombo);
    }

    public void UpdateComboTimer(HOSMediator mediator)
    {
        if (mediator.ShouldUseComboTimer() && mediator.IsTimeFreezeActive()==false)
        {
            // The countdown only runs while time remains, so once a timeout or Reset sets it to 0
            // it stays idle until the next increase.
            if (m_comboTimer > 0f)
            {
                m_comboTimer -= Time.deltaTime;
                if (m_comboTimer <= 0f)
                {
                    mediator.SendGameEvent(HOSGameEvent.ComboTimedOut);
                    Reset(mediator);
                }
            }
        }
    }
}
