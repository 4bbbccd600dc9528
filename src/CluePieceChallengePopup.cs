/*
 * Fills a clue-piece challenge popup's labels and forwards its single button press to the HOS
 * mediator. Each localised setter looks up the LocalisationBehaviour singleton at call time and
 * writes the resolved string straight into one serialized label. Initialise must run before the
 * button can be clicked, because OnButtonClicked calls through the stored mediator with no null
 * check.
 */
using UnityEngine;
using Belviro.Localisation;
using Belviro;

public class CluePieceChallengePopup : MonoBehaviour
{   
    [SerializeField] private UILabel m_titleLabel = null;
    [SerializeField] private UILabel m_buttonLabel = null;
    [SerializeField] private UILabel m_challengeTitleLabel = null;
    [SerializeField] private UILabel m_challengeMessageLabel = null;
    [SerializeField] private UILabel m_challengeTargetLabel = null;

    [SerializeField] private GameObject m_button = null;

    /// <summary>
    /// Set only by Initialise; OnButtonClicked relies on it.
    /// </summary>
    private HSecrets.HOSMediator m_mediator;

    public void Initialise(HSecrets.HOSMediator mediator)
    {
        m_mediator = mediator;
    }    
    
    /// <summary>
    /// Resolves textKey through the shared LocalisationBehaviour on every call, so the text
    /// reflects whatever language is active at that moment.
    /// </summary>
    private void SetLocalisedText(UILabel label, string textKey)
    {
        LocalisationBehaviour localisationBehaviour = Belviro.Core.SingletonManager.Get<LocalisationBehaviour>();
        label.text = localisationBehaviour.GetText(textKey);
    }

    /// <summary>
    /// The params array goes to GetFormattedText, which fills the localised template's placeholders
    /// from it in order.
    /// </summary>
    private void SetLocalisedTextWithSubstitution(UILabel label, string textKey, params object[] substitution)
    {
        LocalisationBehaviour localisationBehaviour = Belviro.Core.SingletonManager.Get<LocalisationBehaviour>();
        label.text = localisationBehaviour.GetFormattedText(textKey, substitution);
    }

    public void SetTitleLocalised(string textKey)
    {
        SetLocalisedText(m_titleLabel, textKey);
    }
    
    public void SetChallengeTitleLocalised(string textKey)
    {
        SetLocalisedText(m_challengeTitleLabel, textKey);
    }

    public void SetChallengeMessageLocalised(string textKey)
    {
        SetLocalisedText(m_challengeMessageLabel, textKey);
    }
    
    /// <summary>
    /// The message template gets exactly one string argument.
    /// </summary>
    public void SetChallengeMessageLocalisedWithSubstitution(string textKey, string substitution)    
    {
        SetLocalisedTextWithSubstitution(m_challengeMessageLabel, textKey, substitution);
    }    
        
    public void SetChallengeTargetTextLocalised(string textKey)
    {
        SetLocalisedText(m_challengeTargetLabel, textKey);
    }    
    
    public void SetChallengeTargetTextLocalisedWithSubstitution(string textKey, int substitution)    
    {
        // "#,0" adds group separators for the current culture and keeps no decimals, so 12345
        // becomes "12,345" in English cultures and 0 stays "0". The result is passed as a string,
        // so the template never reformats the number.
        string numberFormatted = substitution.ToString("#,0");
        SetLocalisedTextWithSubstitution(m_challengeTargetLabel, textKey, numberFormatted);        
    }

    /// <summary>
    /// Writes the text as given and skips localisation, so the caller must pass text that is
    /// already localised or needs no translation.
    /// </summary>
    public void SetChallengeTargetText(string text)    
    {
        m_challengeTargetLabel.text = text;        
    }    

    public void SetButtonTextLocalised(string textKey)
    {
        SetLocalisedText(m_buttonLabel, textKey);
    }

    /// <summary>
    /// Only deactivates the button object. Nothing in this class turns it back on.
    /// </summary>
    public void HideButton()
    {
        m_button.SetActive(false);
    }

    /// <summary>
    /// Hooked to the popup's button and handed to the mediator unchanged.
    /// </summary>
    public void OnButtonClicked()
    {
        m_mediator.OnPopupMainButtonClicked();
    }

}
