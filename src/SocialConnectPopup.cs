/*
 * Shows the social connect popup and keeps its Facebook, Google+ and Twitter sections in step with
 * each network's login state, as read from SocialHelper. Initialise must run first, because every
 * button handler forwards to the stored mediator. A press starts a login through the mediator and
 * passes UpdateAfterLogin as the login callback. One shared flag blocks further presses until that
 * callback runs or, after a Twitter press, until a 4-second coroutine clears it. After each login
 * result the popup redraws, and it asks the mediator to close it once every network that can
 * connect is logged in.
 */
using UnityEngine;
using System.Collections;
using HSecrets;
using Belviro;
using Belviro.Core;
using Belviro.Social;
using Belviro.Social.Data;
using Belviro.Social.Common;

// Base Class ==================================================================

public class SocialConnectPopup : MonoBehaviour
{
    #region Serialized Inspector variables

    [SerializeField] private GameObject			m_buttonsRoot				= null;

    /// <summary>
    /// Each network has two sets of objects: the LoggedIn set is active only while that network is
    /// logged in, and the LoggedOut set only while it is not.
    /// </summary>
    [SerializeField] private GameObject[]		m_facebookLoggedInRoots		= null;
    [SerializeField] private GameObject[]		m_facebookLoggedOutRoots	= null;
    [SerializeField] private GameObject[]		m_googlePlusLoggedInRoots	= null;
    [SerializeField] private GameObject[]		m_googlePlusLoggedOutRoots	= null;
    [SerializeField] private GameObject[]		m_twitterLoggedInRoots		= null;
    [SerializeField] private GameObject[]		m_twitterLoggedOutRoots		= null;

	/// <summary>
	/// These buttons are disabled and recoloured once their network is logged in, so a connected
	/// network cannot be pressed again. The Google+ buttons are hidden instead when Google+ cannot
	/// connect.
	/// </summary>
	[SerializeField] private UIButton[]			m_facebookUIButtons			= null;
	[SerializeField] private UIButton[]			m_googlePlusUIButtons		= null;
	[SerializeField] private UIButton[]			m_twitterUIButtons			= null;

    #endregion
	#region Internal variables

	private SocialManagementMediator			m_mediator					= null;

	/// <summary>
	/// A single guard shared by all three connect buttons. It is set by a press and cleared by
	/// UpdateAfterLogin or by the Twitter timeout coroutine.
	/// </summary>
	private bool								m_buttonWasPressed			= false;

	#endregion
	#region Initialise

	/// <summary>
	/// The mediator calls this right after instantiating the popup. It also draws the first state,
	/// so the popup never shows the prefab's default layout.
	/// </summary>
	public void Initialise(SocialManagementMediator mediator)
    {
		m_mediator = mediator;
        UpdateVisualState();
    }
	
	#endregion
	#region Visual State

	/// <summary>
	/// Login state is queried from SocialHelper on every call rather than cached, so the popup can
	/// redraw at any time without going stale.
	/// </summary>
	private void UpdateVisualState()
	{
		m_buttonsRoot.SetActive(true);

		bool isLoggedIntoFacebook = SocialHelper.IsLoggedIntoFacebook();
		foreach (GameObject facebookLoggedInRoot in m_facebookLoggedInRoots)
		{
			facebookLoggedInRoot.SetActive(isLoggedIntoFacebook);
		}

		foreach (GameObject facebookLoggedOutRoot in m_facebookLoggedOutRoots)
		{
			facebookLoggedOutRoot.SetActive(!isLoggedIntoFacebook);
		}

		foreach (UIButton facebookUIButton in m_facebookUIButtons)
		{
			facebookUIButton.isEnabled = !isLoggedIntoFacebook;
			facebookUIButton.UpdateColor(!isLoggedIntoFacebook, true);
		}

		// When Google+ cannot connect, only its UIButtons are hidden. The Google+ logged-in and
		// logged-out roots keep whatever active state they already had.
		if (SocialHelper.CanConnectToGooglePlus())
		{
			bool isLoggedIntoGooglePlus = SocialHelper.IsLoggedIntoGooglePlus();
			foreach (GameObject googlePlusLoggedInRoot in m_googlePlusLoggedInRoots)
			{
				googlePlusLoggedInRoot.SetActive(isLoggedIntoGooglePlus);
			}

			foreach (GameObject googlePlusLoggedOutRoot in m_googlePlusLoggedOutRoots)
			{
				googlePlusLoggedOutRoot.SetActive(!isLoggedIntoGooglePlus);
			}

			foreach (UIButton googleUIButton in m_googlePlusUIButtons)
			{
				googleUIButton.isEnabled = !isLoggedIntoGooglePlus;
				googleUIButton.UpdateColor(!isLoggedIntoGooglePlus, true);
			}
		}
        else
        {
			foreach (UIButton googleUIButton in m_googlePlusUIButtons)
			{
				googleUIButton.gameObject.SetActive(false);
			}
        }

		bool isLoggedIntoTwitter = SocialHelper.IsLoggedIntoTwitter();
		foreach (GameObject twitterLoggedInRoot in m_twitterLoggedInRoots)
		{
			twitterLoggedInRoot.SetActive(isLoggedIntoTwitter);
		}

		foreach (GameObject twitterLoggedOutRoot in m_twitterLoggedOutRoots)
		{
			twitterLoggedOutRoot.SetActive(!isLoggedIntoTwitter);
		}

		foreach (UIButton twitterUIButton in m_twitterUIButtons)
		{
			twitterUIButton.isEnabled = !isLoggedIntoTwitter;
			twitterUIButton.UpdateColor(!isLoggedIntoTwitter, true);
		}
	}
	
	#endregion
	#region Social Network login events

	/// <summary>
	/// The result argument is ignored and the state is read back from SocialHelper.
	/// IsLoggedIntoAllSocialNetworks skips networks that are not initialised, so with only Facebook
	/// and Twitter initialised and both logged in, the popup closes itself.
	/// </summary>
	public void UpdateAfterLogin(bool result)
	{
		UpdateVisualState();
		m_buttonWasPressed = false;

		if (SocialHelper.IsLoggedIntoAllSocialNetworks())
		{
			OnCloseButtonPressed();
		}
	}

    public void OnFacebookButtonPressed()
    {
		if (m_buttonWasPressed == true)
		{
			return;
		}
		m_buttonWasPressed = true;

		// If Facebook is not initialised, SocialHelper calls UpdateAfterLogin(false) at once,
		// which clears the guard again.
		m_mediator.OnSocialConnect_FacebookButtonPressed(UpdateAfterLogin);
    }

    public void OnGooglePlusButtonPressed()
    {
		if (m_buttonWasPressed == true)
		{
			return;
		}
		m_buttonWasPressed = true;

		m_mediator.OnSocialConnect_GooglePlusButtonPressed(UpdateAfterLogin);
    }

    public void OnTwitterButtonPressed()
    {
		if (m_buttonWasPressed == true)
		{
			return;
		}
		m_buttonWasPressed = true;

		m_mediator.OnSocialConnect_TwitterButtonPressed(UpdateAfterLogin);
		// In the editor, LoginToTwitter sets its debug flag without running the callback. This
		// coroutine therefore clears the guard and redraws after 4 seconds, whatever the login
		// outcome.
		StartCoroutine(EnableButtonsCoroutine());
    }

	#endregion
	#region Other events

	/// <summary>
	/// The mediator destroys this popup's GameObject and runs its stored request callback with
	/// false.
	/// </summary>
	public void OnCloseButtonPressed()
	{
		m_mediator.OnSocialConnect_CloseButtonPressed();
	}

	private IEnumerator EnableButtonsCoroutine()
	{
		// WaitForSeconds counts scaled game time, so a time scale of 0 keeps the guard set.
		yield return new WaitForSeconds(4);
		m_buttonWasPressed = false;
		UpdateVisualState();

	}

	#endregion
}
