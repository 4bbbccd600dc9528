/*
 * Shows the invite-friends popup and switches between two button layouts, depending on whether
 * Google+ can connect. A press on Facebook, Google+ or Twitter forwards to the mediator with
 * InviteFinished as the callback. One shared flag ignores further presses until that callback
 * runs. The popup stays open after an invite and closes only through the mediator. Initialise also
 * sets up an optional SimpleSharePostToSocial component with fresh PassiveInviteFriends data.
 */
using UnityEngine;
using HSecrets;
using Belviro;
using Belviro.Core;
using Belviro.Social;
using Belviro.Social.Data;
using Belviro.Social.Common;

// Base Class ==================================================================

public class SocialInviteFriendsPopup : MonoBehaviour
{
    #region Serialized Inspector variables

    [SerializeField] private GameObject					m_buttonsRoot			= null;
    [SerializeField] private GameObject					m_noGooglePlusButtonsRoot		= null;

	[SerializeField] private SimpleSharePostToSocial	m_postToSocial			= null;

    #endregion
	#region Internal variables

	/// <summary>
	/// Set by Initialise. Every button handler dereferences it, so Initialise must run before any
	/// press.
	/// </summary>
	private SocialManagementMediator					m_mediator				= null;

	private bool										m_buttonWasPressed		= false;

	#endregion
	#region Initialise

	public void Initialise(SocialManagementMediator mediator)
    {
		m_mediator = mediator;

		if (m_postToSocial != null)
		{
			// The completion delegate hides the share object. It checks for null again because the
			// delegate runs later, when the object may already be gone.
			m_postToSocial.Initialise(new PassiveInviteFriends (), delegate() 
			{
				if (m_postToSocial != null)
				{
					m_postToSocial.gameObject.SetActive(false);
				}
			});
		}

		UpdateVisualState();
    }
	
	#endregion
	#region Visual State

	private void UpdateVisualState()
	{
        // Exactly one of the two roots is active: the full set of buttons when Google+ can
        // connect, and the alternative root otherwise.
        if (SocialHelper.CanConnectToGooglePlus())
        {
		    m_buttonsRoot.SetActive(true);
			m_noGooglePlusButtonsRoot.SetActive(false);
        }
        else
        {
            m_buttonsRoot.SetActive(false);
			m_noGooglePlusButtonsRoot.SetActive(true);
        }
	}
	
	#endregion
	#region Social Select Friends events

	/// <summary>
	/// The result is ignored; the method only re-arms the buttons. This clears the guard only when
	/// the invite path actually runs this callback.
	/// </summary>
	public void InviteFinished(bool result)
	{
		m_buttonWasPressed = false;
	}

    public void OnFacebookButtonPressed()
    {
		if (m_buttonWasPressed == true)
		{
			return;
		}
		m_buttonWasPressed = true;

		m_mediator.OnSocialInviteFriends_FacebookButtonPressed(InviteFinished);
    }

    public void OnGooglePlusButtonPressed()
    {
		if (m_buttonWasPressed == true)
		{
			return;
		}
		m_buttonWasPressed = true;

		m_mediator.OnSocialInviteFriends_GooglePlusButtonPressed(InviteFinished);
    }

    public void OnTwitterButtonPressed()
    {
		if (m_buttonWasPressed == true)
		{
			return;
		}
		m_buttonWasPressed = true;

		m_mediator.OnSocialInviteFriends_TwitterButtonPressed(InviteFinished);
    }

	#endregion
	#region Other events

	public void OnCloseButtonPressed()
	{
		m_mediator.OnSocialInviteFriends_CloseButtonPressed();
	}

	#endregion
}
