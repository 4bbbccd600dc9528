/*
 * Shows one map location as a button whose look follows the location's saved unlock state. Locked,
 * unlocking and fully unlocked each switch different roots on and off. A border point gets a
 * half-filled flag, border-style labels and backgrounds, and no upgrade bar. A regular location
 * gets achievement icons, leaderboard rosettes and upgrade sliders. The location name comes from
 * the parent object's name, and SetVisualState caches the last state it rendered so that repeat
 * calls only refresh the track-building countdown text.
 */
namespace HSecrets
{
	using System;
	using System.Collections.Generic;
	using Belviro.Core;
	using Belviro.Localisation;
	using UnityEngine;

	/// <summary>
	/// Map locations button.
	/// </summary>
	public class MapLocationButton : MonoBehaviour
	{
		[Serializable]
		public class FlagMapping
		{
			public string IdentifierName;
			public GameObject FlagRoot = null;
		}

		[SerializeField]
		private GameObject m_buttonActiveRoot = null;
		[SerializeField]
		private GameObject m_nameLabelRoot_HOS = null;
		[SerializeField]
		private GameObject m_nameLabelRoot_Border = null;
		[SerializeField]
		private GameObject m_buttonLockedRoot = null;
		[SerializeField]
		private UILabel m_clueCountLabel = null;
		[SerializeField]
		private UILabel m_activeLabel = null;
		[SerializeField]
		private GameObject m_unlockPanelRoot = null;
		[SerializeField]
		private UILabel m_unlockLabel = null;
		[SerializeField]
		private GameObject m_unlockBackground_HOS = null;
		[SerializeField]
		private GameObject m_unlockBackground_Border = null;
		[SerializeField]
		private FlagMapping[] m_flagMappings = null;
		[SerializeField]
		private UISprite m_upgradeOutline = null;
		[SerializeField]
		private UISprite m_upgradeBackground = null;
		[SerializeField]
		private UISlider[] m_upgrades = null;
		[SerializeField]
		private GameObject m_upgradeRoot = null;
		[SerializeField]
		private UISprite m_iconLocked = null;
		[SerializeField]
		private UISprite m_padlockRing = null;
		[SerializeField]
		private GameObject m_trainPopupRoot = null;
		[SerializeField]
		private Animation m_trainPopup = null;
		[SerializeField]
		private GameObject m_cleanSweepIcon = null;
		[SerializeField]
		private GameObject m_blueToadIcon = null;
		[SerializeField]
		private GameObject m_friendChallengeIcon = null;
		[SerializeField]
		private GameObject m_rosetteGold = null;
		[SerializeField]
		private GameObject m_rosetteSilver = null;
		[SerializeField]
		private GameObject m_rosetteBronze = null;

		private MapMediator m_mediator;
		private string m_unlockLabelText = string.Empty; //cached string to minimise string allocations. Only copied back into the label text when different.
		/// <summary>
		/// Null until the first render, so the first SetVisualState call always builds the GUI.
		/// </summary>
		private SaveGame.LocationState? m_lastLocationState = null; //cached location state to minimise redundant GUI state changes

		/// <summary>
		/// Initialises the map location
		/// </summary>
		public void Initialise(MapMediator mediator)
		{
			m_mediator = mediator;
			string locationName = this.GetLocationName();
			this.SetupFlag(LocationHelper.GetCountryIdentifier(locationName));
			// The train popup, clean sweep icon, blue toad icon and rosettes start hidden. Later
			// code only switches on the ones that apply.
			m_trainPopupRoot.SetActive(false);
			m_cleanSweepIcon.SetActive(false);
			m_blueToadIcon.SetActive(false);
			m_rosetteGold.SetActive(false);
			m_rosetteSilver.SetActive(false);
			m_rosetteBronze.SetActive(false);
		}

		public string GetLocationName()
		{
			// The name is read from the parent object, not this object, and every "_button" is
			// removed. For example, a parent named "Harbour_button" gives "Harbour".
			string temp = this.gameObject.transform.parent.gameObject.name;
			return temp.Replace("_button", string.Empty);
		}

		/// <summary>
		/// Exactly the flag whose identifier matches is shown and all the others are hidden. The
		/// shown flag is half filled for a border point and fully filled for any other location.
		/// </summary>
		private void SetupFlag(string identifierName)
		{
			foreach (FlagMapping flagMapping in m_flagMappings)
			{
				if (flagMapping.IdentifierName == identifierName)
				{
					flagMapping.FlagRoot.SetActive(true);
					UISprite flag = flagMapping.FlagRoot.GetComponent<UISprite>();

					if (LocationHelper.IsLocationBorderPoint(GetLocationName()) == true)
					{
						flag.fillAmount = 0.5f;
					}
					else
					{
						flag.fillAmount = 1.0f;
					}
				}
				else
				{
					flagMapping.FlagRoot.SetActive(false);
				}
			}
		}

		public void UpdateVisualState()
		{
			this.SetVisualState(null);
		}

		public void UpdateVisualState(Dictionary<string, LocationLeaderboardState> leaderboards)
		{
			this.SetVisualState(leaderboards);
		}

		private void SetVisualState(Dictionary<string, LocationLeaderboardState> leaderboards)
		{
			if (m_mediator == null)
			{
				return;
			}

			string locationName = GetLocationName();
			SaveGame.LocationState locationState = LocationHelper.GetLocationState(locationName);

			//Minimise redundant GUI state changes
			if (!m_lastLocationState.HasValue || m_lastLocationState.Value != locationState || leaderboards != null)
			{
				// The GUI is rebuilt when nothing has been rendered yet, when the saved state
				// differs from the cached one, or when leaderboards are passed in. Passing
				// leaderboards forces a rebuild so that rosettes can be applied even if the state
				// has not changed.
				m_lastLocationState = locationState;

				switch (locationState)
				{
				case SaveGame.LocationState.Locked:
				{
					m_buttonActiveRoot.SetActive(false);
					m_buttonLockedRoot.SetActive(true);
					SetClueCountText();
				}
				break;

				case SaveGame.LocationState.UnlockedWithClues:
				{
					SetMainVisualStateUnlocked(leaderboards);
					SetAdditionalVisualStateUnlockedWithClues();
				}
				break;

				case SaveGame.LocationState.BuildingTracks:
				{
					SetMainVisualStateUnlocked(leaderboards);
					SetAdditionalVisualStateIsTrackBuilding();
				}
				break;

				case SaveGame.LocationState.TracksAreBuilt:
				{
					SetMainVisualStateUnlocked(leaderboards);
					SetAdditionalVisualStateTrackIsBuilt();
				}
				break;

				case SaveGame.LocationState.FullyUnlocked:
				{
					SetMainVisualStateUnlocked(leaderboards);
					SetupUpgrades();
				}
				break;
				}
			}

			if (m_lastLocationState.HasValue)
			{
				locationState = m_lastLocationState.Value;

				// The countdown is checked on every call, even when no rebuild happened, because
				// its text changes while the state stays the same.
				if (locationState == SaveGame.LocationState.BuildingTracks)
				{
					//Handle the track building timer independently as the display changes every minute
					string timeString = TrackBuildingHelper.GetTrackBuildingTimeString(GetLocationName());
					// The ordinal comparison avoids assigning the label when the text has not
					// changed. The cached copy is what gets compared, not the label's own text.
					if (string.CompareOrdinal(m_unlockLabelText, timeString) != 0)
					{
						//strings differ - update the UI
						m_unlockLabelText = timeString;
						m_unlockLabel.text = m_unlockLabelText;
					}
				}
			}
		}

		private void SetClueCountText()
		{
			int numClues = InGameCurrencyHelper.GetCurrentNumberOfClues();
			int numCluesRequired = LocationHelper.GetCluesNeededToUnlockLocation(GetLocationName());
			// The displayed count never goes above the requirement. For example, 7 clues held
			// against 5 required shows "5 / 5".
			if (numCluesRequired < numClues)
			{
				numClues = numCluesRequired;
			}
			m_clueCountLabel.text = numClues.ToString() + " / " + numCluesRequired.ToString();
		}

		private void SetLocalisedText(UILabel label, string textKey)
		{
			LocalisationBehaviour local = SingletonManager.Get<LocalisationBehaviour>();
			label.text = local.GetText(textKey);
		}

		/// <summary>
		/// Shared by every state except Locked. Border points show only the border name label.
		/// Other locations also show icons for clean sweep, blue toad and friend challenge wins.
		/// </summary>
		private void SetMainVisualStateUnlocked(Dictionary<string, LocationLeaderboardState> leaderboards)
		{
			string locationName = GetLocationName();
			SetLocalisedText(m_activeLabel, LocationHelper.GetLocationDisplayName(locationName));

			m_buttonActiveRoot.SetActive(true);
			m_buttonLockedRoot.SetActive(false);

			if (LocationHelper.IsLocationBorderPoint(locationName) == true)
			{
				m_nameLabelRoot_Border.SetActive(true);
				m_nameLabelRoot_HOS.SetActive(false);
			}
			else
			{
				m_nameLabelRoot_Border.SetActive(false);
				m_nameLabelRoot_HOS.SetActive(true);

				bool doesShowCleanSweepIcon = LocationHelper.HasAchievedCleanSweep(locationName);
				m_cleanSweepIcon.SetActive(doesShowCleanSweepIcon);

				bool doescompleteBlueToadIcon = LocationHelper.GetHasCompletedBlueToadChallenge(locationName);
				m_blueToadIcon.SetActive(doescompleteBlueToadIcon);

				bool doesCompleteFriendChallengeIcon = LocationHelper.GetHasWonFriendChallenge(locationName);
				m_friendChallengeIcon.SetActive(doesCompleteFriendChallengeIcon);

				if (leaderboards != null)
				{
					if (leaderboards.ContainsKey(locationName) == true)
					{
						LocationLeaderboardState locationLeaderboard = leaderboards[locationName];

						if (locationLeaderboard.PlayerData != null)
						{
							// Only leaderboard positions 1 to 3 switch on a rosette. Any other
							// position leaves the rosettes as they are.
							switch (locationLeaderboard.PlayerData.Position)
							{
							case 1: m_rosetteGold.SetActive(true); break;
							case 2: m_rosetteSilver.SetActive(true); break;
							case 3: m_rosetteBronze.SetActive(true); break;
							}
						}
					}
				}
			}
		}

		private void SetAdditionalVisualStateUnlockedWithClues()
		{
			SetAdditionalVisualStateUnlocking();
			SetLocalisedText(m_unlockLabel, "MAP_LocationButtonUnlockedWithCluesOnly");
		}

		private void SetAdditionalVisualStateIsTrackBuilding()
		{
			SetAdditionalVisualStateUnlocking();
		}

		private void SetAdditionalVisualStateTrackIsBuilt()
		{
			SetAdditionalVisualStateUnlocking();
			SetLocalisedText(m_unlockLabel, "MAP_READY");
		}

		/// <summary>
		/// Used by all three in-progress states. It hides the upgrade bar, shows the unlock panel,
		/// and picks the border or HOS background.
		/// </summary>
		private void SetAdditionalVisualStateUnlocking()
		{
			m_upgradeRoot.SetActive(false);
			m_unlockPanelRoot.SetActive(true);

			string locationName = GetLocationName();

			if (LocationHelper.IsLocationBorderPoint(locationName) == true)
			{
				m_unlockBackground_Border.SetActive(true);
				m_unlockBackground_HOS.SetActive(false);
			}
			else
			{
				m_unlockBackground_Border.SetActive(false);
				m_unlockBackground_HOS.SetActive(true);
			}
		}

		/// <summary>
		/// Only a fully unlocked location reaches this method. Border points hide the upgrade bar
		/// and return early; other locations lay out one slider per upgrade level and fill the
		/// sliders from CluesEarnt.
		/// </summary>
		private void SetupUpgrades()
		{
			m_unlockPanelRoot.SetActive(false);

			string locationName = GetLocationName();

			if (LocationHelper.IsLocationBorderPoint(locationName) == true)
			{
				m_upgradeRoot.SetActive(false);
				return;
			}

			m_upgradeRoot.SetActive(true);

			SaveGame save = SingletonManager.Get<SaveGameBehaviour>().Data;
			SaveGame.LocationStatus locationStatus = save.FindLocationStatus(locationName);

			int maxUpgradeLevel = LocationHelper.GetMaximumUpgradeLevel();
			float upgradeLevel = locationStatus.CluesEarnt;

			float spacing = 0;
			float sliderWidth = 42.0f;
			// The first slider starts half the bar's total width to the left, and each next slider
			// is 42 units further right. With 3 levels, the sliders sit at -63, -21 and 21.
			float xPos = spacing - (maxUpgradeLevel * sliderWidth * .5f);
			int currentLevel = 1;
			foreach (UISlider slider in m_upgrades)
			{
				// Sliders beyond the maximum upgrade level are hidden, so the array can hold more
				// sliders than the maximum.
				if (maxUpgradeLevel >= currentLevel)
				{
					slider.gameObject.SetActive(true);

					UISprite spriteSlider = slider.foreground.GetComponent<UIWidget>() as UISprite;

					Vector3 position = slider.gameObject.transform.localPosition;
					position.x = xPos;
					xPos += sliderWidth;
					slider.gameObject.transform.localPosition = position;

					if (upgradeLevel >= currentLevel)
					{
						slider.value = 1.0f;
						spriteSlider.alpha = 1.0f;
					}
					else
					{
						slider.value = 0.0f;
						// A partly reached level is shown at 80 percent of its fraction. For
						// example, an upgrade level of 2.5 at slider 3 gives 0.5, which is drawn
						// as 0.4. Levels not yet reached at all stay at 0, and both cases are
						// dimmed to half alpha.
						float fractionalLevel = upgradeLevel - (currentLevel - 1);
						if (fractionalLevel > 0 && fractionalLevel < 1)
						{
							fractionalLevel *= 0.8f;
							slider.value = fractionalLevel;
						}
						spriteSlider.alpha = 0.5f;
					}
				}
				else
				{
					slider.gameObject.SetActive(false);
				}

				currentLevel++;
			}

			int baseWidth = 60;
			int sliderCountWidth = 40;
			// The background and outline grow with the level count. With 3 levels, the background
			// is 60 + 3 × 40 = 180 wide and the outline is 67 + 3 × 41 = 190 wide.
			m_upgradeBackground.width = baseWidth + (maxUpgradeLevel * sliderCountWidth);

			int outlineBaseWidth = 67;
			int outlineSliderWidth = 41;
			m_upgradeOutline.width = outlineBaseWidth + (maxUpgradeLevel * outlineSliderWidth);
		}

		private void OnClick()
		{
			if (m_mediator != null)
			{
				m_mediator.OnLocationClicked(GetLocationName());
			}
		}

		public void PlayLockHitAnimation()
		{
			// The padlock animation is stopped before it plays, so a repeated hit starts again
			// from the beginning.
			m_iconLocked.animation.Stop();
			m_iconLocked.animation.Play("GUI_PadlockHit");
		}

		public void PlayLockUnlockAnimation()
		{
			// The unlock plays the hit animation and the padlock ring animation together.
			PlayLockHitAnimation();
			m_padlockRing.animation.Play("GUI_PadlockRingUnlock");
		}

		public void PlayTrainPopupAnimation()
		{
			m_trainPopupRoot.SetActive(true);
			m_trainPopup.Play("GUI_MapTrainPopup");
		}

		public void PlayTrainPopdownAnimation()
		{
			m_trainPopup.Play("GUI_MapTrainPopDown");
		}
	}
}
