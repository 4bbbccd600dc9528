/*
 * Shows a location's map marker: a locked icon, or an unlocked icon with one button. Border points
 * get the border button. Other locations get the button for their game mode: combo, chain
 * reaction, selection or cascade. The location name comes from this object's name, and clicks are
 * sent to the mediator only after Initialise has set it.
 */
namespace HSecrets
{
	using UnityEngine;

	/// <summary>
	/// Map location marker.
	/// </summary>
	public class MapLocationMarker : MonoBehaviour
	{
		[SerializeField]
		private UISprite m_lockedIcon = null;
		[SerializeField]
		private UISprite m_unlockedIconHOS = null;
		[SerializeField]
		private UISprite m_unlockedIconBorder = null;
		[SerializeField]
		private UISprite m_unlockedButtonBorder = null;
		[SerializeField]
		private UISprite m_unlockedButtonComboMode = null;
		[SerializeField]
		private UISprite m_unlockedButtonChainReactionMode = null;
		[SerializeField]
		private UISprite m_unlockedButtonSelectionMode = null;
		[SerializeField]
		private UISprite m_unlockedButtonCascadeMode = null;

		private MapMediator m_mediator;

		/// <summary>
		/// Initialises the map location
		/// </summary>
		public void Initialise(MapMediator mediator)
		{
			m_mediator = mediator;
		}

		public Vector3 GetPosition()
		{
			// The position comes from the border button's transform whatever state is currently
			// displayed.
			return m_unlockedButtonBorder.transform.position;
		}

		public void UpdateVisualState()
		{
			this.SetVisualState();
		}

		private void SetVisualState()
		{
			if (m_mediator == null)
			{
				return;
			}

			string locationName = GetLocationName();
			SaveGame.LocationState locationState = LocationHelper.GetLocationState(locationName);

			// Every flag starts false and all eight are applied together at the end. Objects that
			// do not apply to the current state are therefore always hidden, and a state not
			// listed in the switch hides everything.
			bool doesShowUnlockedBorderButton = false;
			bool doesShowComboModeButton = false;
			bool doesShowChainReactionModeButton = false;
			bool doesShowSelectionModeButton = false;
			bool doesShowCascadeModeButton = false;
			bool doesShowUnlockedIconHOS = false;
			bool doesShowUnlockedIconBorder = false;
			bool doesShowLockedIcon = false;

			switch (locationState)
			{
			case SaveGame.LocationState.Locked:
				doesShowLockedIcon = true;
				break;
			case SaveGame.LocationState.UnlockedWithClues:
			case SaveGame.LocationState.BuildingTracks:
			case SaveGame.LocationState.TracksAreBuilt:
			case SaveGame.LocationState.FullyUnlocked:
				// All four unlocked states look the same here. The marker only tells border points
				// apart from other locations, not the unlock stages.
				if (LocationHelper.IsLocationBorderPoint(locationName) == true)
				{
					doesShowUnlockedIconBorder = true;
					doesShowUnlockedBorderButton = true;
				}
				else
				{
					doesShowUnlockedIconHOS = true;

					HOSMediator.GameMode gameMode = LocationHelper.GetLocationGameMode(locationName);
					// A game mode other than the four listed shows the HOS icon with no mode
					// button.
					switch (gameMode)
					{
					case HOSMediator.GameMode.Combo: doesShowComboModeButton = true; break;
					case HOSMediator.GameMode.ChainReaction: doesShowChainReactionModeButton = true; break;
					case HOSMediator.GameMode.Selection: doesShowSelectionModeButton = true; break;
					case HOSMediator.GameMode.Cascade: doesShowCascadeModeButton = true; break;
					}
				}
				break;
			}

			m_unlockedButtonBorder.gameObject.SetActive(doesShowUnlockedBorderButton);
			m_unlockedButtonComboMode.gameObject.SetActive(doesShowComboModeButton);
			m_unlockedButtonChainReactionMode.gameObject.SetActive(doesShowChainReactionModeButton);
			m_unlockedButtonSelectionMode.gameObject.SetActive(doesShowSelectionModeButton);
			m_unlockedButtonCascadeMode.gameObject.SetActive(doesShowCascadeModeButton);
			m_unlockedIconHOS.gameObject.SetActive(doesShowUnlockedIconHOS);
			m_unlockedIconBorder.gameObject.SetActive(doesShowUnlockedIconBorder);
			m_lockedIcon.gameObject.SetActive(doesShowLockedIcon);
		}

		public string GetLocationName()
		{
			// Every "_marker" is removed from this object's own name. For example,
			// "Harbour_marker" gives "Harbour".
			string temp = this.gameObject.name;
			return temp.Replace("_marker", string.Empty);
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
