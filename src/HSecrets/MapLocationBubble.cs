namespace HSecrets
{
	using UnityEngine;

	/// <summary>
	/// A GUI bubble that displays information about a location.
	/// This remains in a fixed position on the GUI, regardless of camera pan and zoom.
	/// </summary>
	public class MapLocationBubble : MonoBehaviour
	{
		[SerializeField]
		private UISprite m_unlockedPicture;

		private MapMediator m_mediator;

		public void Initialise(MapMediator mediator)
		{
			m_mediator = mediator;
		}

		public void UpdateVisualState()
		{
			if ((m_mediator == null) || (m_unlockedPicture == null))
			{
				return;
			}

			// Only the UnlockedWithClues check drives the picture; the bubble shows no other
			// state.
			if (LocationHelper.HasLocationBeenUnlockedWithClues(GetLocationName()))
			{
				m_unlockedPicture.gameObject.SetActive(true);
			}
			else
			{
				m_unlockedPicture.gameObject.SetActive(false);
			}
		}

		public string GetLocationName()
		{
			// The location name comes from the GameObject name minus "_bubble", so renaming the
			// object in the scene changes which location it reports.
			string temp = this.gameObject.name;
			return temp.Replace("_bubble", string.Empty);
		}

		private void OnClick()
		{
			if (m_mediator != null)
			{
				m_mediator.OnLocationClicked(GetLocationName());
			}
		}
	}
}
