/*
 * Controls the visible parts of a loading screen. Start hides them, SceneManager shows the fade
 * items and compass, and hiding plays a fade-down animation on each item.
 */
using UnityEngine;

public class LoadingScreenBehaviour : MonoBehaviour
{
	[SerializeField] GameObject m_fadeRoot;
	[SerializeField] GameObject m_background;
	[SerializeField] GameObject m_tipBox;
	[SerializeField] GameObject m_toadIcon;
	[SerializeField] GameObject m_compass;
	[SerializeField] GameObject m_tipLabel;

	void Start()
	{
		m_fadeRoot.SetActive(false);
		m_background.SetActive(false);
		m_tipBox.SetActive(false);
		m_toadIcon.SetActive(false);
		m_compass.SetActive(false);
	}

	public void ShowMainFadeItems(bool hasTips)
	{
		m_fadeRoot.SetActive(true);
		m_background.SetActive(true);
		if(hasTips)
		{
			m_tipBox.SetActive(true);
		}
		m_toadIcon.SetActive(true);
	}

	/// <summary>
	/// Without tips the tip box is switched off at once instead of animated; every animated object
	/// needs an animation containing that clip.
	/// </summary>
	public void HideMainFadeItems(bool hasTips)
	{
		PlayFadeDownAnimation(m_background);
		if(hasTips) 
		{
			PlayFadeDownAnimation(m_tipBox);
			PlayFadeDownAnimation(m_tipLabel);
		}
		else
		{
			m_tipBox.SetActive(false);
		}
		PlayFadeDownAnimation(m_toadIcon);
	}

	void PlayFadeDownAnimation(GameObject item)
	{
		item.animation.Play("GUI_loadingFadeDown");
	}

	public void ShowCompass()
	{
		m_compass.SetActive(true);
	}

	public void HideCompass()
	{
		m_compass.SetActive(false);
	}

}
