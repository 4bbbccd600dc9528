/*
 * Shows the popup reached when no further border point content is available. Because it sits
 * outside the HSecrets namespace, it names the map mediator in full. Initialise picks the title
 * and message texts from the localisation singleton and stores the mediator that the close and
 * numbered buttons call.
 */
using HSecrets.Shop;
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using UnityEngine;

public class MapComingSoonBorderPointPopup : MonoBehaviour
{
	#region Serialized Data

	[SerializeField]
	private UILabel m_titleLabel;

	[SerializeField]
	private UILabel m_messageLabel;

	#endregion // Serialized Data

	#region Fields
	private HSecrets.MapMediator m_mediator;
	#endregion // Fields

	#region Public Methods

	public void Initialise(HSecrets.MapMediator mediator)
	{
		m_mediator = mediator;

		LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();

		// When LocationHelper.IsItalyAvailable returns true, the game-complete texts are used;
		// otherwise the out-of-content texts are used. Both labels are always set from the same
		// pair.
		if (LocationHelper.IsItalyAvailable())
		{
			m_titleLabel.text = localisationBehaviour.GetText("MAP_GameCompleteTitle");
			m_messageLabel.text = localisationBehaviour.GetText("MAP_GameCompleteMessage");
		}
		else
		{
			m_titleLabel.text = localisationBehaviour.GetText("MAP_OutOfContentTitle");
			m_messageLabel.text = localisationBehaviour.GetText("MAP_OutOfContentMessage");
		}
	}

	public void OnCloseButtonClicked()
	{
		m_mediator.OnPopupCloseButtonClicked();
	}

	public void OnPopupButton01Clicked()
	{
		m_mediator.OnPopupButton01Clicked();
	}

	public void OnPopupButton02Clicked()
	{
		m_mediator.OnPopupButton02Clicked();
	}

	public void OnPopupButton03Clicked()
	{
		m_mediator.OnPopupButton03Clicked();
	}

	#endregion // Public Methods
}
