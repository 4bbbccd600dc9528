/*
 * Holds the map mediator passed to Initialise and forwards the locked popup's close button to it.
 * Initialise must be called before the button is used.
 */
using UnityEngine;

namespace HSecrets
{
	public class FriendChallengeLockedPopup : MonoBehaviour
	{
		#region Fields

		private MapMediator m_mediator;

		#endregion // Fields

		#region Public Methods

		public void Initialise(MapMediator mediator)
		{
			m_mediator = mediator;
		}

		public void OnCloseButtonClicked()
		{
			m_mediator.OnPopupCloseButtonClicked();
		}

		#endregion // Public Methods
	}
}
