/*
 * Builds the ask-friends popup for a map border point and routes its buttons to the map mediator.
 * Initialise must run first, because every handler uses the mediator it stores. Initialise picks
 * one profile-entry variant from how many friends the border needs, fills in the skip-cost label,
 * and shows either the completed panel or the ask-friends buttons. Asking friends depends on
 * social login: without it the player gets a connection popup, and with it a friend-select popup
 * whose success callback sends the map back to navigation. Profile updates from the social base
 * class are passed on to the variant that was chosen.
 */
using Belviro;
using UnityEngine;

namespace HSecrets
{
public class MapBorderPointAskFriendsPopup : SocialMediatorBase 
{
    [SerializeField]
    private GameObject m_askFriends;
    [SerializeField]
    private UILabel m_skipAmountLabel;
    [SerializeField]
    private GameObject m_askFriendsComplete;
    [SerializeField]
    private MapBorderPointProfileEntryVariant[] m_profileVariants;
    
    /// <summary>
    /// Stays null if Initialise found no usable variant. Profile updates are then dropped.
    /// </summary>
    private MapBorderPointProfileEntryVariant m_currentProfileEntryVariant;
    
    private MapMediator m_mediator;
    
    public MapBorderPointAskFriendsPopup()
    {
    }
    
    public void Initialise(MapMediator mediator)
    {
        m_mediator = mediator;

        int numberOfFriendsNeeded = BorderPointHelper.GetNumberOfFriendsNeededAtBorder();
        Belviro.Logging.Log("MapBorderPointAskFriendsPopup: numberOfFriendsNeeded = " + numberOfFriendsNeeded);
        // A variant is used only when at least one friend is needed and the array has an element
        // for that count. For example, 4 needed with 3 variants shows no variant.
        if (numberOfFriendsNeeded > 0 && m_profileVariants != null
        && m_profileVariants.Length > 0 && m_profileVariants.Length >= numberOfFriendsNeeded)
        {
            
            // no varaint for 0 needed
            int variantIndex = numberOfFriendsNeeded - 1;
            m_currentProfileEntryVariant = m_profileVariants[variantIndex];
            m_currentProfileEntryVariant.gameObject.SetActive(true);
            // Only the chosen variant is switched on and handed the mediator.
            m_currentProfileEntryVariant.Initialise(mediator);
        }

        if (m_skipAmountLabel != null)
        {
            // The cost is read once, when Initialise runs. The label is not updated again while
            // the popup is open.
            string skipAmount = InGameCurrencyHelper.GetPGCNeededToAutoCompleteBorderPoint().ToString();
            m_skipAmountLabel.text = skipAmount;
        }

        // The two branches set the two panels to opposite states, so exactly one of them shows
        // when both are assigned.
        if (BorderPointHelper.HasAskFriendsTaskBeenCompleted(null))
        {
            Belviro.Logging.Log( "MapBorderPointAskFriendsPopup: HasAskFriendsTaskBeenCompleted == true ");
            if (m_askFriends != null)
            {
                m_askFriends.SetActive(false);
            }

            if(m_askFriendsComplete != null)
            {
                m_askFriendsComplete.SetActive(true);
            }
        }
        else
        {
            Belviro.Logging.Log( "MapBorderPointAskFriendsPopup: HasAskFriendsTaskBeenCompleted == false ");
            if(m_askFriendsComplete != null)
            {
                m_askFriendsComplete.SetActive(false);
            }

            ShowAskFriendsButtons();
        }
    }

    private void ShowAskFriendsButtons()
    {
        if (m_askFriends != null)
        {
            m_askFriends.SetActive(true);
        }
    }
    
    public void OnCloseButtonClicked()
    {
        m_mediator.OnPopupCloseButtonClicked();
    }
    
    public void OnLetsGoButtonClicked()
    {
        m_mediator.FullyUnlockLocationViaBorderPoint();
    }
    
    public void OnAskFriendsButtonClicked()
    {
        m_mediator.SendGameEvent( MapGameEvent.DialogGenericButtonPressed );

        // When not logged in, this click only opens the connection popup. No friend requests go
        // out until a later click made while logged in.
        if (!SocialHelper.IsLoggedIntoASocialNetwork())
        {
            SocialHelper.ShowSocialConnectionPopup( LocationHelper.GetCurrentLocationName(), string.Empty, null );
        }
        else
        {
            SendCountryCrossingRequests();
        }
    }

    private void SendCountryCrossingRequests()
    {
        // Only a true result in the callback returns the map to navigation. A false result leaves
        // the current state alone.
        SocialHelper.ShowSocialSelectFriendsPopup( SocialSelectFriendsPopup.HelpType.Border, 0, LocationHelper.GetCurrentLocationName(), string.Empty,
            (bool result) =>
            {
                if (result)
                {
                    m_mediator.StartNavigation();
                }
            }
        );
    }
    
    public void OnUnlockNowButtonClicked()
    {
        m_mediator.SendGameEvent( MapGameEvent.DialogGenericButtonPressed );
        m_mediator.StartBorderPointUnlockNowPopup();
    }
    
    /// <summary>
    /// The event is passed on to the active variant only. Before Initialise, or when no variant
    /// fit, nothing happens.
    /// </summary>
    protected override void SocialManager_OnUserProfileUpdated(Belviro.Social.Data.UserProfile userProfile)
    {
        if (m_currentProfileEntryVariant != null)
        {
            m_currentProfileEntryVariant.SocialManager_OnUserProfileUpdated(userProfile);
        }
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The reference is cleared after the base cleanup. A button handler called after this
        // would throw on the null mediator.
        m_mediator = null;
    }
}
}
