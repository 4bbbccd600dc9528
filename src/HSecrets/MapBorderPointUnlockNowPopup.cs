/*
 * Shows the cost of unlocking a border point straight away, with the amount text set by the
 * caller. Close and main button presses go to the map mediator stored by Initialise.
 */
using HSecrets.Shop;
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using UnityEngine;

namespace HSecrets
{
	public class MapBorderPointUnlockNowPopup : MonoBehaviour
	{
		#region Serialized Data

		[SerializeField]
		private UILabel m_skipAmountLabel;

		#endregion // Serialized Data

		#region Fields

		private MapMediator m_mediator;

		#endregion // Fields

		#region Public Methods

		public void Initialise(MapMediator mediator)
		{
			m_mediator = mediator;
		}

		private void SetLocalisedText(UILabel label, string textKey)
		{
			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			// Replaces the label's text with the localised text for the key, fetching the
			// localisation singleton on each call.
			label.text = localisationBehaviour.GetText(textKey);
		}

		private void SetLocalisedTextWithSubstitution(UILabel label, string textKey, int substitution)
		{
			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			// The integer is inserted into the localised text with string.Format, so the text must
			// contain a {0} placeholder.
			label.text = string.Format(localisationBehaviour.GetText(textKey), substitution);
		}

		public void SetSkipAmountText(string text)
		{
			m_skipAmountLabel.text = text;
		}

		public void OnCloseButtonClicked()
		{
			m_mediator.OnPopupCloseButtonClicked();
		}

		public void OnMainButtonClicked()
		{
			m_mediator.OnPopupMainButtonClicked();
		}

		#endregion // Public Methods
	}
}
