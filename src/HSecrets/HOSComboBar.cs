/*
 * Displays the combo state from HOSComboBarLogic on the HUD. It sets a localised label holding the
 * multiplier and a slider filled by the remaining normalised timer. The slider colour shifts
 * toward the high colour as the combo grows. In Combo mode a pulse plays when the multiplier
 * rises, and a particle object appears from a threshold combo. Start waits for the localisation
 * singleton before fetching the format text, and UpdateVisualState does nothing until that text
 * exists. The last text and fill are cached, so UI properties are written only when they change.
 */
using System.Collections;
using UnityEngine;
using Belviro.Core;
using Belviro.Localisation;

namespace HSecrets
{
public class HOSComboBar : HOSHUDDisplay
{
    [SerializeField]
    private UILabel m_label;

    [SerializeField]
    private UISprite m_slider;

    [SerializeField]
    private Color m_lowColor = Color.yellow;

    [SerializeField]
    private Color m_highColor = Color.red;

    [SerializeField]
    private GameObject m_particlesObject;
    /// <summary>
    /// Makes ComboIncreased fire once each time the combo crosses the particle threshold, not on
    /// every update above it.
    /// </summary>
    private bool m_particlesShown = false;

    [SerializeField]
    private int m_comboStart = 1;

    [SerializeField]
    private int m_comboHigh = 5;

    [SerializeField]
    private int m_comboParticles = 6;

    private string m_lastComboText = string.Empty;
    private string m_localisedComboText = string.Empty;
    /// <summary>
    /// The -1 starting values make the first update write the fill and, in Combo mode, pulse for
    /// any first combo of 0 or more.
    /// </summary>
    private float m_lastComboFillAmount = -1f;
    private int m_previousComboMultiplier = -1;

    public void SetTextColour(Color colour)
    {
        m_label.color = colour;
    }

    private IEnumerator Start()
    {
        while (!SingletonManager.IsReady<LocalisationBehaviour>())
        {
            yield return null;
        }

        LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
        m_localisedComboText = localisation.GetText("HOS_ComboBarTag");
    }

    protected override void Awake()
    {
        base.Awake();
        // Whatever m_comboStart is, a fill of 0 leaves the colour at m_lowColor, so the bar starts
        // in the low colour.
        SetFillColour(1, 0f);
    }

    public void UpdateVisualState(HOSMediator mediator, float comboTimeSeconds, HOSComboBarLogic comboBarLogic)
    {
        int combo = comboBarLogic.GetComboMultiplier();
        if (string.IsNullOrEmpty(m_localisedComboText))
        {
            return;
        }

        // Pulse if new combo
        if (GameModeHelper.GetCurrentGameMode() == HOSMediator.GameMode.Combo)
        {
            if (m_previousComboMultiplier < combo)
            {
                // PulseNow ignores requests while a pulse is already running, so fast increases
                // give one pulse.
                StartCoroutine(PulseNow());
            }
        }

        m_previousComboMultiplier = combo;

        // The localised text is used as a format string that receives the multiplier as its first
        // argument.
        string comboText = string.Format(m_localisedComboText, combo);
        if (string.Compare(comboText, m_lastComboText) != 0)
        {
            m_lastComboText = comboText;
            m_label.text = m_lastComboText;
        }

        float normalisedComboTimer = comboBarLogic.GetNormalisedComboTimer(comboTimeSeconds);
        if (m_lastComboFillAmount != normalisedComboTimer)
        {
            m_lastComboFillAmount = normalisedComboTimer;
            m_slider.fillAmount = m_lastComboFillAmount;
        }

        SetFillColour(combo, normalisedComboTimer);

        if (combo >= m_comboParticles)
        {
            if (m_particlesObject != null)
            {
                if (!m_particlesShown)
                {
                    mediator.SendGameEvent(HOSGameEvent.ComboIncreased);
                }

                m_particlesObject.SetActive(true);
                m_particlesShown = true;
            }
        }
        else
        {
            if (m_particlesObject != null)
            {
                m_particlesObject.SetActive(false);
                m_particlesShown = false;
            }
        }
    }

    public Vector3 GetParticleTargetPosition()
    {
        return m_label.transform.position;
    }

    private void SetFillColour(int comboMultiplier, float comboFillAmount)
    {
        Color a = m_lowColor;
        Color b = m_highColor;

        Color colour = a;
        if (comboMultiplier <= m_comboStart)
        {
            colour = a;
        }
        else
        {
            // Example: combo 3 with m_comboHigh 5 gives t = 0.6. A fill of 0.5 then blends halfway
            // to that, which is 30% of the way from low to high.
            float t = Mathf.Clamp01((float)comboMultiplier / (float)m_comboHigh);
            Color c = Color.Lerp(a, b, t);
            colour = Color.Lerp(a, c, comboFillAmount);
        }

        m_slider.color = colour;
    }
}
}
