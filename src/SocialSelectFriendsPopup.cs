/*
 * Lets the player pick friends to ask for help of a given type and amount, then hands the choice
 * to the management mediator. Initialise sets the labels, disables the ask button and discards any
 * previous entries. It then starts a coroutine that creates one entry per friend, keyed by user id
 * so profile picture updates can find it. Each click on an entry toggles that friend in the
 * selected list, and the ask button is enabled only while the list is not empty. The button
 * callbacks forward the selection, the invite action or the close action to the mediator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HSecrets;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Localisation;
using Belviro.Social;
using Belviro.Social.Data;
using UnityEngine;

/// <summary>
/// SocialSelectFriendsPopup. Provides a mechanism for a player to select friends to ask for help
/// </summary>
public class SocialSelectFriendsPopup : SocialMediatorBase
{
    [SerializeField]
    protected GameObject m_entryPrefab;

    [SerializeField]
    protected UIGrid m_itemGrid;

    [SerializeField]
    private UIDraggablePanel m_draggablePanel;

    [SerializeField]
    private UIButton m_askForHelpButton;

    [SerializeField]
    private UILabel m_askMessageLabel;

    [SerializeField]
    private UILabel m_askButtonLabel;

    private SocialManagementMediator m_mediator;
    /// <summary>
    /// One entry object per friend user id; GetOrCreateLeaderboardEntryFor fills it and each
    /// Initialise with a non-empty list empties it.
    /// </summary>
    private IDictionary<Guid, GameObject> m_friendObjects = 
        new Dictionary<Guid, GameObject>(new GuidEqualityComparer());
    private HelpType m_helpType;
    private int m_requestAmount;
    private List<LeaderboardData> m_availableFriendsList;
    /// <summary>
    /// Friends currently ticked; each click adds or removes one profile.
    /// </summary>
    private List<UserProfile> m_selectedUserProfiles;

    public enum HelpType{
        None,
        Border,
        Energy
    };

    /// <summary>
    /// Initialise this instance
    /// </summary>
    /// <param name="mediator">Management Mediator</param>
    /// <param name="helpType">type of help to request</param>
    /// <param name="requestAmount">amount of help type</param>
    /// <param name="availableFriendsList">available friends to download</param>
    public void Initialise(
        SocialManagementMediator mediator,
        HelpType helpType, 
        int requestAmount,
        List<LeaderboardData> availableFriendsList)
    {
        this.m_mediator = mediator;
        this.m_helpType = helpType;
        this.m_requestAmount = requestAmount;
        this.m_availableFriendsList = availableFriendsList;

        SetInitialVisualState();

        // A new list is allocated rather than cleared, so a list already handed to the mediator
        // keeps its contents.
        m_selectedUserProfiles = new List<UserProfile>();

        // With no friends, the invite flow is opened instead, and entries from any earlier call
        // are left in place.
        if (this.m_availableFriendsList == null || this.m_availableFriendsList.Count == 0)
        {
            m_mediator.OnSocialSelectFriends_InviteFriendsButtonPressed();
            return;
        }

        try
        {
            // Each old entry's profile picture is cleared, when the entry component exists, before
            // the object is destroyed.
            foreach (GameObject friendObject in m_friendObjects.Values)
            {
                var entry = friendObject.GetComponent<SocialSelectFriendEntry>();
                if (entry != null)
                {
                    entry.ClearProfilePic();
                }

                DestroyObject(friendObject);
            }
            
            m_friendObjects.Clear();

            StartCoroutine(PopulateFriendsInCarouselCoroutine());
        }
        catch (Exception e)
        {
            Logging.LogError("SocialSelectFriendsPopup: Exception: " + e);
        }
    }

    private IEnumerator PopulateFriendsInCarouselCoroutine()
    {
        // Destroy takes effect at the end of the frame, so waiting one frame keeps the old entries
        // out of the grid when it is repositioned.
        yield return null;

        if (this.m_availableFriendsList == null)
        {
            yield break;
        }

        foreach (var friendItem in this.m_availableFriendsList)
        {
            // May return null when the grid or prefab is unassigned; that friend is then skipped.
            SocialSelectFriendEntry friendItemEntry = GetOrCreateLeaderboardEntryFor(friendItem);
            if (friendItemEntry != null)
            {
                // Don't reinitialise existing entries
                if (!friendItemEntry.IsInitialised)
                {
                    // If the list holds the same user id twice, the second lookup returns the
                    // entry already set up for the first, so it keeps the first friend's data.
                    var data = friendItem;

                    friendItemEntry.Initialise(
                        data,
                        OnEntryClicked);
                }
            }
        }

        if (this.m_itemGrid != null)
        {
            this.m_itemGrid.Reposition();
        }
           
        // Waits another frame after repositioning before resetting the drag panel's scroll
        // position.
        yield return null;

        if (this.m_draggablePanel != null)
        {
            this.m_draggablePanel.ResetPosition();
        }     
    }

    private string GetLocalisedText(string textKey)
    {
        return SingletonManager.Get<LocalisationBehaviour>().GetText(textKey);
    }

    private void SetInitialVisualState()
    {
        // HelpType.None changes neither label.
        switch(m_helpType)
        {
            case HelpType.Border:
                    m_askMessageLabel.text = GetLocalisedText("GUI_AskFriendsHelp_Body");
                    m_askButtonLabel.text = GetLocalisedText("GUI_AskFriendsHelp_SendButton");
                break;

            case HelpType.Energy:
                    m_askMessageLabel.text = GetLocalisedText("GUI_AskFriendsEnergy_Body");
                    m_askButtonLabel.text = GetLocalisedText("GUI_AskFriendsEnergy_SendButton");
                break;
        }

        // The button starts disabled because nothing is selected yet.
        DisableAskForHelpButton();
    }

    private void DisableAskForHelpButton()
    {
        m_askForHelpButton.enabled = false;
        m_askForHelpButton.UpdateColor(false, true);
    }

    private void EnableAskForHelpButton()
    {
        m_askForHelpButton.enabled = true;
        m_askForHelpButton.UpdateColor(true, true);
    }

    protected override void SocialManager_OnUserProfileUpdated(UserProfile userProfile)
    {
        // Ignores updates for users who have no entry in this popup.
        if (!m_friendObjects.ContainsKey(userProfile.UserId))
        {
            return;
        }

        GameObject mapObject = m_friendObjects[userProfile.UserId];
        var entry = mapObject.GetComponent<SocialSelectFriendEntry>();
        if (entry != null)
        {
            entry.UpdateProfilePic();
        }
    }

    private SocialSelectFriendEntry GetOrCreateLeaderboardEntryFor(LeaderboardData data)
    {
        // A negative position is clamped to 0; it is used only to name the entry.
        return GetOrCreateLeaderboardEntryFor(data.UserProfile.UserId, (data.Position >= 0) ? data.Position : 0);
    }

    private SocialSelectFriendEntry GetOrCreateLeaderboardEntryFor(Guid userId, int position)
    {                        
        if (m_itemGrid == null)
        {
            Logging.LogError("FriendChallengeChoosePopup: m_itemGrid == null");
            return null;
        }

        if (m_entryPrefab == null)
        {
            Logging.LogError("FriendChallengeChoosePopup: m_entryPrefab == null");
            return null;
        }
        
        // Existing entries are reused, so each user id maps to one object.
        if (m_friendObjects.ContainsKey(userId))
        {
            GameObject entryGob = m_friendObjects[userId];
            return entryGob.GetComponent<SocialSelectFriendEntry>();
        }

        GameObject newFriendItemGob = Instantiate(m_entryPrefab) as GameObject;
        newFriendItemGob.SetParentTransformIdentityLocalTransforms(m_itemGrid.gameObject);
        // The position is zero-padded to two digits: 3 gives FriendEntryObject_03, while 12 stays
        // FriendEntryObject_12.
        newFriendItemGob.name = string.Format("FriendEntryObject_{0:00}", position);
        // The entry and all its children take the grid's layer.
        newFriendItemGob.layer = m_itemGrid.gameObject.layer;
        newFriendItemGob.SetLayerInChildren(m_itemGrid.gameObject.layer);
        newFriendItemGob.SetActive(true);

        // Recording the object lets profile updates and the next Initialise find it.
        m_friendObjects.Add(userId, newFriendItemGob);

        return newFriendItemGob.GetComponent<SocialSelectFriendEntry>();
    }

    private void OnEntryClicked(LeaderboardData data)
    {
        SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

        UserProfile userProfile = null;
        if (data != null)
        {
            userProfile = data.UserProfile;
        }

        // A click with no data or no profile sends the button event but changes no selection.
        if (userProfile != null)
        {
            // Toggles membership: clicking friend A selects it and enables the button, and
            // clicking A again empties the list and disables the button. The entry flips its own
            // tick after this callback returns, so the two stay in step as long as each click
            // reaches both.
            if (m_selectedUserProfiles.Contains(userProfile))
            {
                m_selectedUserProfiles.Remove(userProfile);
            }
            else
            {
                m_selectedUserProfiles.Add(userProfile);
            }

            if (m_selectedUserProfiles.Count == 0)
            {
                DisableAskForHelpButton();
            }
            else
            {
                EnableAskForHelpButton();
            }
        }
    }

    public void SendGameEvent(Enum eventType)
    {
        // When the event router is not ready, the event is dropped after a failed assertion.
        if (SingletonManager.IsReady<GameEventRouter>())
        {
            SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
        }
        else
        {
            DebugUtils.Assert(false,string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready",eventType));
            return;
        }
    }
    
    /// <summary>
    /// Button event callback
    /// </summary>
    public void AskForHelpButtonPressed()
    {
        SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
        // Passes the selection list itself, along with the help type and amount given to
        // Initialise.
        m_mediator.OnSocialSelectFriends_AskForHelpButtonPressed(m_helpType, m_requestAmount, m_selectedUserProfiles);
    }

    /// <summary>
    /// Button event callback
    /// </summary>
    public void InviteFriendsButtonPressed()
    {
        SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
        m_mediator.OnSocialSelectFriends_InviteFriendsButtonPressed();
    }

    /// <summary>
    /// Button event callback
    /// </summary>
    public void OnCloseButtonClicked()
    {
        SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
        m_mediator.OnSocialSelectFriends_CloseButtonPressed();
    }
}
