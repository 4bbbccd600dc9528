/*
 * Holds a player's saved progress as one serialisable object: currencies, energy, clues,
 * power-ups, advert and reward timers, tutorial stages, audio settings and an ordered list of
 * per-location records. Mutators change a field and then call Save, which persists through
 * SaveGameBehaviour only when that singleton is ready; several then raise a change event.
 * Timestamps are stored as invariant-culture strings behind JSON-ignored DateTime properties, and
 * elapsed times are measured against SetupNetworking.ServerTimeUtcNow. Locations advance one state
 * at a time from Locked to FullyUnlocked, and the order of LocationStatuses is the map order used
 * by neighbour, distance and best-location queries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Belviro;
using Belviro.Core;
using UnityEngine;
using Random = UnityEngine.Random;

namespace HSecrets
{
	/// <summary>
	/// Defaults come from the constructor and field initialisers, while Initialise is a separate
	/// step that adds the locations and the starting amounts from SettingData. Most setters save at
	/// once, but the volume setters, SetHighScore with persistNow false and
	/// IncrementLifetimeCluePiecesEarned leave their changes in memory until a later Save.
	/// </summary>
	[System.Serializable]
	public class SaveGame
	{
		// ====================================================================================================
		// PUBLIC API
		// ====================================================================================================
		
		// Delegates
		public delegate void CurrencyChangedHandler(object sender, bool increased);
		/// <summary>
		/// Raised after Save is called, with true for a gain and false for a spend; a zero-amount
		/// spend of premium currency or energy passes the guards and still raises it.
		/// </summary>
		public event CurrencyChangedHandler PremiumCurrencyChanged;
		public event CurrencyChangedHandler EnergyChanged;
		/// <summary>
		/// IncreaseClues also raises this with true when the fractional total grows without
		/// crossing a whole clue, so handlers can't assume Clues itself changed.
		/// </summary>
		public event CurrencyChangedHandler CluesChanged;

		public delegate void AdvertWatchChangedHandler();
		public event AdvertWatchChangedHandler AdvertWatchChanged;

		// ====================================================================================================

		// Serialised Data
		public int RoundIteration;
		public int RoundsPlayedSinceLastShare;
		/// <summary>
		/// Only grows: IncreaseClues and IncreaseCluesForReward add to it through
		/// IncrementLifetimeCluePiecesEarned, and DecreaseClues leaves it alone.
		/// </summary>
		public int LifetimeCluePiecesEarned;
		/// <summary>
		/// DecreasePremiumCurrency refuses to spend more than is held, so spending never takes this
		/// below zero.
		/// </summary>
		public int PremiumCurrency;

		/// <summary>
		/// Count of watches since the last reset; LastAdvertWatchTimeString is stamped when the
		/// count goes from 0 to 1 and on reset, not on every watch.
		/// </summary>
		public int AdvertWatches;
		public string LastAdvertWatchTimeString;
		public int RoundsPlayedForAdverts;
		/// <summary>
		/// Latches true in IncrementRoundsPlayedForAdverts once the location named by
		/// SettingData.LocationReachedForAdvert is fully unlocked; nothing in this class sets it
		/// back to false.
		/// </summary>
		public bool ReachedTrigger;
		public bool AdvertDisableIAP;
		public bool HasMadeAnyIAP;
		public string LastAdvertAmnestyTimeString;

		/// <summary>
		/// Time-based gains stop at SettingData.MaximumCappedEnergyLevel, but purchased energy can
		/// push it above that cap.
		/// </summary>
		public int Energy;
		public string LastEnergyAwardTimeString;

		/// <summary>
		/// Spendable whole clues across all locations; the fractional progress for each location
		/// lives in LocationStatus.CluesEarnt.
		/// </summary>
		public int Clues;

		public string LastCountDownRewardTimeUTCString;
		public bool IsCountDownRewardEnabled; 
		public int CurrentCountDownRewardIndex; 
		public int NextCountDownRewardIndex; 

		/// <summary>
		/// Progress record for one map location, found by its Name. State only moves forward
		/// through the SaveGame track methods, and CluesEarnt builds up fractional clue progress
		/// whose whole part sets the upgrade level.
		/// </summary>
		[System.Serializable]
		public class LocationStatus
		{
			/// <summary>
			/// Starting the track timestamp at DateTime.MinValue gives TrackBuildingStartParsedTime
			/// a parseable string before any start time is set.
			/// </summary>
			public LocationStatus()
			{
				TrackBuildingStartTimeString = DateTime.MinValue.ToString(CultureInfo.InvariantCulture);
			}

			public string Name;
			public string DisplayName;
			/// <summary>
			/// Round-trips through TrackBuildingStartTimeString in the invariant general format,
			/// which keeps whole seconds and no DateTimeKind, so a parsed value comes back without
			/// fractional seconds and with Kind Unspecified. The other parsed-time properties in
			/// this class behave the same way.
			/// </summary>
			[Shared.JsonFx.Json.JsonIgnore]
			[JsonFx.Json.JsonIgnore]
			public DateTime TrackBuildingStartParsedTime
			{
				get
				{
					return DateTime.Parse(TrackBuildingStartTimeString, CultureInfo.InvariantCulture);
				}
				set
				{
					TrackBuildingStartTimeString = value.ToString(CultureInfo.InvariantCulture);
				}
			}
			/// <summary>
			/// The Has/Is helpers below compare this with &gt;=, so they rely on LocationState
			/// being declared in progression order.
			/// </summary>
			public LocationState State;
			public string TrackBuildingStartTimeString;
			/// <summary>
			/// Fractional progress at this location; IncreaseClues adds to it and passes only the
			/// whole units crossed into the global Clues.
			/// </summary>
			public float CluesEarnt;
			public int HighScore;
			/// <summary>
			/// Border points are left out of the all-clues count and the best-location search, but
			/// are counted by GetRandomCompletedLocationIndex and the average high score.
			/// </summary>
			public bool IsBorderPoint;

			public bool HasAchievedCleanSweep;
			public bool HasCompletedBlueToadChallenge;
			public bool HasWonFriendChallenge;
			public bool IsAttemptingCluePieceChallenge;

			// Properties
			public int ClueUpgradeLevel
			{
				// Level is floor(CluesEarnt) + 1, capped at the maximum from SettingData, or at 5
				// with an error log when SettingData isn't ready. With a maximum of 5, 0.6 clues
				// gives level 1, 2.4 gives 3, and anything from 4.0 upward gives 5.
				get
				{
					int cluesAsInt = Mathf.FloorToInt(CluesEarnt);
					int maximumUpgradeLevel = 5;
					if (SingletonManager.IsReady<SettingData>())
					{
						SettingData settingData = SingletonManager.Get<SettingData>();
						maximumUpgradeLevel = settingData.MaximumUpgradeLevel;
					}
					else
					{
						Logging.LogError("SaveGame: LocationStatus: Failed to correctly calculate ClueUpgradeLevel: SettingData not ready yet");
					}

					int upgradeLevel = Math.Min(maximumUpgradeLevel, (cluesAsInt + 1));
					return upgradeLevel; // +1 to zero-indexed values here
				}
			}

			// Methods
			public bool HasEarntAllClues()
			{
				// A location counts as complete when floor(CluesEarnt) reaches the maximum, one
				// whole clue after ClueUpgradeLevel reaches it: with a maximum of 5, 4.0 clues
				// already gives level 5, but only 5.0 makes this true.
				int cluesAsInt = Mathf.FloorToInt(CluesEarnt);
				
				int maximumUpgradeLevel = 5;
				if (SingletonManager.IsReady<SettingData>())
				{
					SettingData settingData = SingletonManager.Get<SettingData>();
					maximumUpgradeLevel = settingData.MaximumUpgradeLevel;
				}
				else
				{
					Logging.LogError("SaveGame: LocationStatus: Failed to correctly calculate ClueUpgradeLevel: SettingData not ready yet");
				}
				bool hasUpgraded = (cluesAsInt >= maximumUpgradeLevel);
				return hasUpgraded;
			}

			/// <summary>
			/// True from UnlockedWithClues onward, including every later state.
			/// </summary>
			public bool HasBeenUnlockedWithClues()
			{
				return (State >= LocationState.UnlockedWithClues);
			}

			public bool IsBuildingTrack()
			{
				return (State == LocationState.BuildingTracks);
			}

			public bool IsTrackFinished()
			{
				return (State >= LocationState.TracksAreBuilt);
			}

			/// <summary>
			/// Only FullyUnlocked passes; a location whose tracks are still building or already
			/// built is not yet unlocked.
			/// </summary>
			public bool IsUnlocked()
			{
				return (State >= LocationState.FullyUnlocked);
			}

			/// <summary>
			/// Unlike ClueUpgradeLevel, this reads SettingData through Get without the IsReady
			/// check, and every call writes a log line.
			/// </summary>
			public bool CanBeUpgraded()
			{
				int maximumUpgradeLevel = SingletonManager.Get<SettingData>().MaximumUpgradeLevel;
				// Level is floor(clues) + 1, so the clues earned always cover the level below it:
				// a location can be upgraded until it reaches the maximum level.
				bool isAtMaximumUpgradeLevel = (this.ClueUpgradeLevel == maximumUpgradeLevel);
				
				Logging.Log("SaveGame: CanBeUpgraded: ClueUpgradeLevel=" + this.ClueUpgradeLevel + ", CluesEarnt=" + CluesEarnt + ", maximumUpgradeLevel=" + maximumUpgradeLevel);

				return (isAtMaximumUpgradeLevel == false);
			}
		} // LocationStatus


		public int LastDialogueScenePlayedIndex; // Index isn't quite accurate if multi-character dialogue scenes are added, as some dialogue scenes could be unseen for a long time whilst others aren't
		/// <summary>
		/// Whole clues gained through IncreaseClues since the last dialogue scene; it is zeroed
		/// when a scene finishes, by ResetCluesSinceLastDialogueSceneCounter, and when the main
		/// tutorial is set to Finished.
		/// </summary>
		public int CluesEarntSinceLastDialogueScenePlayed;
		public bool IsPlayingDialogueScene; // Set whilst a dialogue scene is playing, so that exiting the game during one can be detected

		// Audio Levels
		public float MusicVolume;
		public float SoundEffectsVolume;
		public float VoiceOverVolume;
		public bool MusicMuted;
		public bool SoundEffectsMuted;
		public bool VoiceOverMuted;

		/// <summary>
		/// The order here is the map order: the Add*LocationStatuses methods append in sequence,
		/// and the previous/next, distance and best-location lookups walk this list by index.
		/// </summary>
		public List<LocationStatus> LocationStatuses;

		/// <summary>
		/// Must name an entry in LocationStatuses for the current-location methods, which use the
		/// found status directly.
		/// </summary>
		public string CurrentLocationName;

		/// <summary>
		/// -1 means no border challenge task is set up; InitialiseBorderPointChallengesTask sets a
		/// count, and FullyUnlockLocation puts it back to -1.
		/// </summary>
		public int BorderPointChallengeCount;
		public int BorderPointChallengesCompleted;
		public string BorderPointChallengeParsedTimeUTCString;

		/// <summary>
		/// Records which friends are helping with one country's border, keyed by CountryName using
		/// ordinal comparison.
		/// </summary>
		[Serializable]
		public class BorderUnlockProfile
		{
			public string CountryName;
			public List<string> FriendsHelpingUserIds = new List<string>(); // List of Friends that are currently helping to unlock a Border
		}

		public List<BorderUnlockProfile> BorderUnlockProfiles;

		/// <summary>
		/// The explicit values don't follow declaration order
		/// (TrainStationHOSFindRemainingItemsInfoBox is 249, placed between 5 and 6), so any
		/// numeric or ordering comparison follows these numbers and not the listed sequence.
		/// </summary>
		[Serializable]
		public enum TutorialState
		{
			NotStarted,
			
			// Intro
			IntroDialogue = 1,
			
			// Train Station HOS
			TrainStationHOSStarted = 2,
			TrainStationHOSFindFirstItem = 4,
			TrainStationHOSHintSystem = 5,
			TrainStationHOSFindRemainingItemsInfoBox = 249,
			TrainStationHOSFindRemainingItems = 6,
			
			// Train Station Congratulations
			TrainStationCongratulationsArrow = 254,
			TrainStationCongratulations = 7,
			
			// Unlock the Bank
			LetsUnlockTheBankArrow = 253,
			LetsUnlockTheBank = 8,
			
			LetsUnlockTheBankAuto = 251,			
			
			UnlockTheBankArrowOnMapAuto = 250,
			
			
			UnlockTheBankArrowOnDialog = 10,
			
			BankUnlockedWithCluesArrow = 252,
			BankUnlockedWithClues = 11,
			
			// Play My First Game
			BuildingTracksToBank = 12,
			TracksToBankFinished = 13,
			LetsGoToTheBank = 14,
			
			// Bank Intro Dialog
			BankVaultIntroDialogueArrow = 15,
			BankVaultIntroDialogue = 16,
			
			// Bank Play My 1st Game HOS
			BankVaultPlayArrow1 = 17,
      BankVaultHOS1_Started = 18,
			BankVaultHOS1_FindFirstItem = 20,
			BankVaultHOS1_FindSecondItem = 21,
			BankVaultHOS1_FindRemainingItems = 22,
			
			// Bank Play My 2nd Game
			BankVaultHOS2_DialogueArrow = 23,
			BankVaultHOS2_Dialogue = 24,
			BankVaultHOS2_PlayArrow = 25,
			BankVaultHOS2_Started = 26,
			
			// Border Tutorial
			NeedMoreCluesDialogueArrow = 248,
			NeedMoreCluesDialogue = 247,
			
			Finished = 255
		}

		[Serializable]
		public enum SelectionModeTutorialState
		{
			NotStarted,
			RoundSetup,
			FirstDialogue,
			SecondDialogue,
			ThirdDialogue,
			FourthDialogue,
			FifthDialogue,
			Finished
		}

		[Serializable]
		public enum CascadeModeTutorialState
		{
			NotStarted,
			RoundSetup,
			FirstDialogue,
			SecondDialogue,
			Finished
		}
		/// <summary>
		/// An ordered progression: the LocationStatus helpers compare with &gt;=, and each SaveGame
		/// transition method only advances from the state just before its target, so a new state
		/// must be inserted at its place in the sequence.
		/// </summary>
		[Serializable]
		public enum LocationState
		{
			Locked,
			UnlockedWithClues,
			BuildingTracks,
			TracksAreBuilt,
			FullyUnlocked
		}
		
		// Tutorial state
		public TutorialState CurrentTutorialState = TutorialState.Finished;

		/// <summary>
		/// CurrentTutorialState above defaults to Finished; Initialise resets it and these two to
		/// NotStarted, but only when SettingData is available.
		/// </summary>
		public SelectionModeTutorialState CurrentSelectionModeTutorialState = SelectionModeTutorialState.NotStarted;

		public CascadeModeTutorialState CurrentCascadeModeTutorialState = CascadeModeTutorialState.NotStarted;

		/// <summary>
		/// Each of these one-shot prompt flags has a Clear method that sets it false and saves, and
		/// Initialise turns the power-up and train-station prompts on.
		/// </summary>
		public bool ShouldShowCluePieceChallengeIntro = true;
		public bool ShouldShowPowerUpIntro;
		public bool ShouldAskForRating = true;
		public bool ShouldShowMoreCluesAtTrainStationPrompt;

		public int LastTipIndex = -1;

		// Power-up amounts, stored as strings keyed by power-up name
		public Dictionary<string, string> SafeDictionaryPowerUps;

		// Friend Challenge ID
		public int FriendChallengeSentId;
		
		// Character Challenge Schedule - the Toad
		public bool IsCharacterChallengeScheduled;
		/// <summary>
		/// Start of the current character-challenge wait, stored as an invariant-culture string
		/// behind CharacterChallengeParsedTimeUTC.
		/// </summary>
		public string CharacterChallengeParsedTimeUTCString;
		/// <summary>
		/// Length of the wait in minutes, measured from CharacterChallengeParsedTimeUTC; the
		/// default of 1440 minutes is 24 hours.
		/// </summary>
		public int MinutesUntilNextCharacterChallenge = 1440;

		// ====================================================================================================

		public SaveGame()
		{
			// Every stored timestamp string starts at DateTime.MinValue so the parsed-time
			// properties can always parse it, and an elapsed-time check against a stamp that was
			// never set sees a very large interval. Energy and RoundsPlayedForAdverts set here are
			// overwritten by Initialise when SettingData is available.
			DateTime startDateTime = DateTime.MinValue;
			LastAdvertWatchTimeString = startDateTime.ToString (CultureInfo.InvariantCulture);

			RoundsPlayedForAdverts = -10;

			DateTime startDateTimeAdvert = DateTime.MinValue;
			LastAdvertAmnestyTimeString = startDateTimeAdvert.ToString (CultureInfo.InvariantCulture);

			Energy = 100;

			DateTime startDateTimeEnergy = DateTime.MinValue;
			LastEnergyAwardTimeString = startDateTimeEnergy.ToString (CultureInfo.InvariantCulture);

			DateTime startDateTimeCountDown = DateTime.MinValue;
			LastCountDownRewardTimeUTCString = startDateTimeCountDown.ToString (CultureInfo.InvariantCulture);
			
			CurrentCountDownRewardIndex = -1;
			NextCountDownRewardIndex = -1;

			LocationStatuses = new List<LocationStatus>();

			// New saves start at the train station, the one location that
			// AddLocationStatusesForVersion31 adds as already fully unlocked.
			CurrentLocationName = "ENG_trainStation";

			BorderPointChallengeCount = -1;

			DateTime startDateTimeBorderPointChallenge = DateTime.MinValue;
			BorderPointChallengeParsedTimeUTCString = startDateTimeBorderPointChallenge.ToString (CultureInfo.InvariantCulture);

			BorderUnlockProfiles = new List<BorderUnlockProfile>();

			LastDialogueScenePlayedIndex = -1;

			// Initial Audio Volumes
			MusicVolume = 1.0f;
			SoundEffectsVolume = 1.0f;
			VoiceOverVolume = 1.0f;

			DateTime startDateTimeCharacterChallenge = DateTime.MinValue;
			CharacterChallengeParsedTimeUTCString = startDateTimeCharacterChallenge.ToString (CultureInfo.InvariantCulture);
		}

		private void FirePremiumCurrencyChanged(bool increased)
		{
			// Copying the delegate to a local before the null check means a handler removed in
			// between can't lead to a null call; the other Fire methods use the same pattern.
			CurrencyChangedHandler handler = PremiumCurrencyChanged;
			if (handler != null)
			{
				handler(this, increased);
			}
		}

		private void FireEnergyChanged(bool increased)
		{
			CurrencyChangedHandler handler = EnergyChanged;
			if (handler != null)
			{
				handler(this, increased);
			}
		}

		private void FireCluesChanged(bool increased)
		{
			CurrencyChangedHandler handler = CluesChanged;
			if (handler != null)
			{
				handler(this, increased);
			}
		}

		private void FireAdvertWatchedChanged()
		{
			AdvertWatchChangedHandler handler = AdvertWatchChanged;
			if (handler != null)
			{
				handler();
			}
		}

		public void Initialise()
		{
			// Locations are added first, whether or not SettingData is available.
			// AddLocationStatus skips names that already exist, so on a save that already has some
			// of these locations the three calls only append the missing ones.
			Logging.Log("SaveGame: Setting initial values");

			AddLocationStatusesForVersion31();
			AddNewLocationStatusesForEgypt();
			AddNewLocationStatusesForItaly();

			// For now ShouldShowMoreCluesAtTrainStationPrompt always true until more locations are added
			ShouldShowMoreCluesAtTrainStationPrompt = true;

			ShouldShowPowerUpIntro = true;

			LastTipIndex = -1;
			
			// When Get gives null, currencies, tutorial states and power-ups keep their
			// constructor and field-initialiser values, and only the error is logged.
			SettingData settingData = SingletonManager.Get<SettingData>();
			if (settingData != null)
			{
				PremiumCurrency = settingData.PremiumCurrencyStartAmount;
				Energy = settingData.EnergyStartAmount;

				CurrentTutorialState = TutorialState.NotStarted;
				CurrentSelectionModeTutorialState = SelectionModeTutorialState.NotStarted;
				CurrentCascadeModeTutorialState = CascadeModeTutorialState.NotStarted;

				RoundsPlayedForAdverts = (settingData.RoundsPlayedTillAdvert - settingData.UpgradedUserExtraRounds);

				SettingData.PowerUpData powerUpData = settingData.GetPowerUpData();

				// Each IncreasePowerups call saves on its own, and a startup number of zero is
				// skipped without storing any entry.
				IncreasePowerups(PowerUps.PowerUpType.TimeFreeze, powerUpData.TimeFreezeStartupNumber);
				IncreasePowerups(PowerUps.PowerUpType.HyperWatson, powerUpData.HyperWatsonStartupNumber);
				IncreasePowerups(PowerUps.PowerUpType.CleanerSweep, powerUpData.CleanerSweepStartupNumber);
				IncreasePowerups(PowerUps.PowerUpType.ExtraTime, powerUpData.ExtraTimeStartupNumber);
				IncreasePowerups(PowerUps.PowerUpType.TimeForScore, powerUpData.TimeForScoreStartupNumber);
				IncreasePowerups(PowerUps.PowerUpType.Boosted, powerUpData.BoostedComboStartupNumber);
				IncreasePowerups(PowerUps.PowerUpType.HeadStart, powerUpData.HeadStartStartupNumber);
			}
			else
			{
				Logging.LogError("SaveGame: ctor: settingData == null");
			}
		

			}
		
		/// <summary>
		/// When SaveGameBehaviour isn't ready this does nothing, and the change stays only in
		/// memory until a later Save succeeds.
		/// </summary>
		private void Save()
		{
			if (SingletonManager.IsReady<SaveGameBehaviour>())
			{
				SingletonManager.Get<SaveGameBehaviour>().Save();
			}
		}

		// Round Iterations
		public void IncrementRoundIteration()
		{
			RoundIteration++;
			Save ();
		}

		public void SetRoundIteration(int roundIteration)
		{
			RoundIteration = roundIteration;
			Save ();
		}

		public void IncrementRoundsPlayedSinceLastShare()
		{
			RoundsPlayedSinceLastShare++;
			Save ();
		}

		public void ClearRoundsPlayedSinceLastShare()
		{
			RoundsPlayedSinceLastShare = 0;
			Save ();
		}

		/// <summary>
		/// Doesn't save on its own; IncreaseClues and IncreaseCluesForReward call it just before
		/// their own Save. The achievement check runs only when AchievementManager is ready.
		/// </summary>
		public void IncrementLifetimeCluePiecesEarned(int wholeCluePiecesEarned)
		{
			LifetimeCluePiecesEarned += wholeCluePiecesEarned;
			
			if (SingletonManager.IsReady<AchievementManager>())
			{
				AchievementManager achievementManager = SingletonManager.Get<AchievementManager>();
				achievementManager.OnGameEvent("CheckCluePieces");
			}
		}
		
		//////////////
		
		public void DecreasePremiumCurrency(int decrease)
		{
			// A negative amount, or one larger than the balance, is rejected by assertion and
			// returns with nothing changed, saved or raised. A zero amount passes both guards,
			// saves, and still raises PremiumCurrencyChanged with false.
			if (decrease < 0)
			{
				DebugUtils.Assert(false, "Decrease in Premium Currency must take a positive value!");
				return;
			}
			
			if (decrease > PremiumCurrency)
			{
				DebugUtils.Assert(false, "Decrease in Premium Currency must be less than the amount of Premium Currency available!");
				return;
			}
			
			PremiumCurrency -= decrease;
			Save ();
			FirePremiumCurrencyChanged(false);
		}
		
		/// <summary>
		/// The hidden-object tally on GameState is updated through Get without an IsReady check, so
		/// GameState must exist whenever isInHiddenObjectScene is true. A zero increase still saves
		/// and raises the event.
		/// </summary>
		public void IncreasePremiumCurrency(int increase, bool isInHiddenObjectScene)
		{
			if (increase < 0)
			{
				DebugUtils.Assert(false, "Increase in Premium Currency must take a positive value!");
				return;
			}
			
			PremiumCurrency += increase;

			// set the player's earned pgc amount
			if (isInHiddenObjectScene)
			{
				SingletonManager.Get<GameState>().PGCEarntDuringHiddenObjectScene += increase;
			}
			
			Save ();
			FirePremiumCurrencyChanged(true);
		}

		/// <summary>
		/// Marks the start of the current batch of advert watches; it is set on the first watch
		/// after a reset and by ResetAdvertWatch.
		/// </summary>
		[JsonFx.Json.JsonIgnore]
		[Shared.JsonFx.Json.JsonIgnore]
		public DateTime LastAdvertWatchAllocationParsedTime
		{
			get
			{
				return DateTime.Parse(LastAdvertWatchTimeString, CultureInfo.InvariantCulture);
			}
			set
			{
				LastAdvertWatchTimeString = value.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Only the first watch after a reset (count 0) stamps the time, so the stamp shows when
		/// the current batch began; later watches only add to the count.
		/// </summary>
		public void RegisterAdvertWatch()
		{
			if (AdvertWatches == 0)
			{
				LastAdvertWatchAllocationParsedTime = DateTime.UtcNow;
			}

			AdvertWatches++;

			Save ();
		}
		public void ResetAdvertWatch()
		{
			AdvertWatches = 0;

			LastAdvertWatchAllocationParsedTime = DateTime.UtcNow;

			Save ();
		}
		/// <summary>
		/// The trigger check runs before the counter moves, and only while ReachedTrigger is false;
		/// an empty LocationReachedForAdvert, or a name missing from LocationStatuses, leaves it
		/// false. The counter goes up on every call either way.
		/// </summary>
		public void IncrementRoundsPlayedForAdverts()
		{
			if (!ReachedTrigger) 
			{
				SettingData settingData = SingletonManager.Get<SettingData> ();
				string locationReached = settingData.LocationReachedForAdvert;

				if (!string.IsNullOrEmpty(locationReached)) 
				{
					SaveGame.LocationStatus locationStatus = FindLocationStatus(locationReached);
					if(locationStatus != null && locationStatus.IsUnlocked())
					{
						ReachedTrigger = true;
					}
				}
			}

			RoundsPlayedForAdverts++;
			Save ();
		}
		public void ResetRoundsPlayedForAdverts()
		{
			RoundsPlayedForAdverts = 0;
			Save ();

		}
		
		[Shared.JsonFx.Json.JsonIgnore]
		[JsonFx.Json.JsonIgnore]
		public DateTime LastAdvertAmnestyParsedTime
		{
			get
			{
				return DateTime.Parse(LastAdvertAmnestyTimeString, CultureInfo.InvariantCulture);
			}
			set
			{
				LastAdvertAmnestyTimeString = value.ToString(CultureInfo.InvariantCulture);
			}
		}
		
		/// <summary>
		/// Energy regeneration is measured from this stamp; DecreaseEnergy sets it to the current
		/// server time and IncreaseEnergyTimeBased sets it to the award time.
		/// </summary>
		[Shared.JsonFx.Json.JsonIgnore]
		[JsonFx.Json.JsonIgnore]
		public DateTime LastEnergyAwardParsedTime
		{
			get
			{
				return DateTime.Parse(LastEnergyAwardTimeString, CultureInfo.InvariantCulture);
			}
			set
			{
				LastEnergyAwardTimeString = value.ToString(CultureInfo.InvariantCulture);
			}
		}
		
		// Returns 0 when the player has a full energy level or plenty of espare / bonus energy
		public TimeSpan? GetTimeToFullEnergy()
		{
			return GetTimeToEnergy(-1);
		}
		
		// Returns 0 when the player has at least enough energy, 
		// a negative energyNeeded means the energy needed for a full energy level
		public TimeSpan? GetTimeToEnergy(int energyNeeded)
		{
			// The result always holds a value. Elapsed time runs from LastEnergyAwardParsedTime,
			// which spending resets to now, so regeneration is counted from the latest spend or
			// time-based award. When the energy needed works out to zero or less, for example
			// while above the cap, the result is zero.
			SettingData settingData = SingletonManager.Get<SettingData>();
			int energyIncreaseSecondsPerUnit = settingData.EnergyIncreaseSecondsPerUnit;
			
			int maximumCappedEnergyLevel = settingData.MaximumCappedEnergyLevel;
			
			if (energyNeeded < 0) // Work out energy needed for a full energy level
			{
				energyNeeded = maximumCappedEnergyLevel - Energy;
			}

			DateTime lastParsedTime = LastEnergyAwardParsedTime;
			DateTime currentParsedTimeUTC = SetupNetworking.ServerTimeUtcNow;

			TimeSpan totalTime = (currentParsedTimeUTC - lastParsedTime);

			int totalSecondsPassed =  Mathf.FloorToInt((float)totalTime.TotalSeconds);

			TimeSpan? timeToFullEnergy = new TimeSpan?(TimeSpan.FromSeconds(0));
			if (energyNeeded > 0)
			{
				// For example, 5 units at 360 seconds each is 1800 seconds; with 600 seconds passed,
				// 1200 seconds remain.
				int totalSecondsNeeded = energyNeeded * energyIncreaseSecondsPerUnit;
				totalSecondsNeeded -= totalSecondsPassed;
				if (totalSecondsNeeded > 0)
				{
					timeToFullEnergy = new TimeSpan?(TimeSpan.FromSeconds(totalSecondsNeeded));
				}
			}
			return timeToFullEnergy;
		}

		/// <summary>
		/// Rejects negative amounts and amounts above the current energy. After spending it
		/// restamps the award time and, below the cap, schedules a refill notification for the
		/// whole gap: with a cap of 5, 2 energy left and 360 seconds per unit, that is 3 × 360 =
		/// 1080 seconds.
		/// </summary>
		public void DecreaseEnergy(int decrease)
		{
			if (decrease < 0)
			{
				DebugUtils.Assert(false, "Decrease in energy must take a positive value!");
				return;
			}
			
			if (decrease > Energy)
			{
				DebugUtils.Assert(false, "Decrease in energy must less than the amount of energy available!");
				return;
			}
			
			Energy -= decrease;

			LastEnergyAwardParsedTime = SetupNetworking.ServerTimeUtcNow;
			SettingData settingData = SingletonManager.Get<SettingData>();
			int maximumCappedEnergyLevel = settingData.MaximumCappedEnergyLevel;
			if(Energy < maximumCappedEnergyLevel)
			{
				int energyNeeded = maximumCappedEnergyLevel - Energy; // Minus whatever they are already on
				int secondsNeededUntilNextEnergyRenewal = settingData.EnergyIncreaseSecondsPerUnit * energyNeeded;
				if (secondsNeededUntilNextEnergyRenewal > 0)
				{
					SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>().ScheduleEnergyRefilledNotification(TimeSpan.FromSeconds(secondsNeededUntilNextEnergyRenewal));
				}
			}

			Save ();
			FireEnergyChanged(false);
		}
		
		/// <summary>
		/// The award time is stamped before adding, even when the cap blocks the increase, but it
		/// is saved only if energy actually rose.
		/// </summary>
		public bool IncreaseEnergyTimeBased(int increase, DateTime increaseTime)
		{
			LastEnergyAwardParsedTime = increaseTime;
			
			return IncreaseEnergy(increase, true);
		}
		
		/// <summary>
		/// Purchased energy ignores the cap, so Energy can go above MaximumCappedEnergyLevel.
		/// </summary>
		public bool BuyEnergy(int increase)
		{
			return IncreaseEnergy(increase, false);
		}
		
		/// <summary>
		/// Returns whether Energy changed, and no change means no save and no event. With a cap of
		/// 5, energy 4 plus 3 is clamped to 5 and returns true, while energy at 5 or above gets
		/// nothing and returns false. Rescheduling with zero time cancels the refill notification.
		/// </summary>
		private bool IncreaseEnergy(int increase, bool shouldCapEnergyLevel)
		{
			if (increase < 0)
			{
				DebugUtils.Assert(false, "Increase in energy must take a positive value!");
				return false;
			}
			
			int startEnergy = Energy;
			
			int maximumCappedEnergyLevel = SingletonManager.Get<SettingData>().MaximumCappedEnergyLevel;
			
			if (shouldCapEnergyLevel)
			{
				// Do not give more energy when we are at, or above the cap
				if (Energy < maximumCappedEnergyLevel)
				{
					Energy += increase;
					
					// So the last refill doesn't push them past the cap
					if( Energy > maximumCappedEnergyLevel)
					{
						Energy = maximumCappedEnergyLevel;
					}
				}
			}
			else // Just add the energy and don't worry about any caps (such as after a purchase)
			{
				Energy += increase;
			}
				
			
			bool hasIncreased = (Energy != startEnergy);
			
			if (hasIncreased)
			{
				if (Energy >= maximumCappedEnergyLevel)
				{
					// Energy is full, so cancel the energy notification
					SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>().ScheduleEnergyRefilledNotification(TimeSpan.FromSeconds(0));
				}
				
				Save ();
				FireEnergyChanged(true);
			}
			
			return hasIncreased;
		}

		/// <summary>
		/// Progress builds up in fractions on the current location, and only whole-number crossings
		/// count: CluesEarnt 1.8 plus 0.5 gives 2.3, floors 1 and 2, so one clue goes to Clues, the
		/// dialogue counter, the lifetime total and, in a hidden-object scene, the GameState tally.
		/// Negative amounts assert and zero returns quietly; otherwise it saves and raises
		/// CluesChanged even when no whole clue was crossed.
		/// </summary>
		public void IncreaseClues(float increase, bool isInHiddenObjectScene)
		{
			if (increase < 0f)
			{
				DebugUtils.Assert(false, "Increase in clues must take a positive value!");
				return;
			}
			
			if (increase == 0f)
			{
				return;
			}

			LocationStatus locationStatus = GetCurrentLocationStatus();

			int startCluesAsInt = Mathf.FloorToInt(locationStatus.CluesEarnt);

			locationStatus.CluesEarnt += increase;

			int endCluesAsInt = Mathf.FloorToInt(locationStatus.CluesEarnt);

			int cluesGained = (endCluesAsInt - startCluesAsInt);

			if (cluesGained > 0)
			{
				Clues += cluesGained;

				CluesEarntSinceLastDialogueScenePlayed += cluesGained;

				IncrementLifetimeCluePiecesEarned(cluesGained);
				
				// set the player's earned clues amount: the clue earned is awarded to the hidden object scene
				if(isInHiddenObjectScene)
				{
					SingletonManager.Get<GameState>().CluesEarntDuringHiddenObjectScene += cluesGained;
				}
			}
			
			Save ();
			FireCluesChanged(true);
		}
		
		
		// wholeClues represents the potential number of whole clues to earn (which will have already been calculated and accounted for); this means that we ignore fractional values to cast to an int
		public void IncreaseCluesForReward(int wholeClues)
		{
			// Unlike IncreaseClues, this adds straight to Clues and the lifetime total, without
			// touching any location's CluesEarnt, the dialogue counter or the hidden-object tally.
			if (wholeClues < 0)
			{
				DebugUtils.Assert(false, "Increase in clues must take a positive value!");
				return;
			}
			
			if (wholeClues == 0)
			{
				return;
			}
			
			Clues += wholeClues;
			
			IncrementLifetimeCluePiecesEarned(wholeClues);

			Save ();
			FireCluesChanged(true);
		}
		
		/// <summary>
		/// Uses the same guards as the other spends: negative or above-balance amounts assert and
		/// change nothing. Per-location CluesEarnt and the lifetime total are not reduced.
		/// </summary>
		public void DecreaseClues(int decrease)
		{
			if (decrease < 0)
			{
				DebugUtils.Assert(false, "Decrease in clues must take a positive value!");
				return;
			}
			
			if (decrease > Clues)
			{
				DebugUtils.Assert(false, "Decrease in clues less than the amount of clues available!");
				return;
			}
			
			Clues -= decrease;
			Save ();
			FireCluesChanged(false);
		}
		
		public void ResetCluesSinceLastDialogueSceneCounter()
		{
			CluesEarntSinceLastDialogueScenePlayed = 0;
			Save ();
		}

		[JsonFx.Json.JsonIgnore]
		[Shared.JsonFx.Json.JsonIgnore]
		public DateTime LastCountDownRewardParsedTimeUTC
		{
			get
			{
				return DateTime.Parse(LastCountDownRewardTimeUTCString, CultureInfo.InvariantCulture);
			}
			set
			{
				LastCountDownRewardTimeUTCString = value.ToString(CultureInfo.InvariantCulture);
			}
		}
		
		/// <summary>
		/// Goes negative once the duration has passed: a 4-hour duration with 5 hours elapsed gives
		/// minus 1 hour, so callers should treat zero or less as due.
		/// </summary>
		public TimeSpan TimeToNextCountdownReward(TimeSpan countdownRewardDuration, DateTime lastCountDownRewardParsedTimeUTC)
		{
			// Includes any overlap, so the countdown is not reset each time the reward dialog is opened and closed
			TimeSpan timeSinceLastAward = (SetupNetworking.ServerTimeUtcNow - lastCountDownRewardParsedTimeUTC);
			TimeSpan timeUntilNextAward = countdownRewardDuration - timeSinceLastAward;

			return timeUntilNextAward;
		}
		
		/// <summary>
		/// Uses the stored stamp; a stamp still at DateTime.MinValue gives a very large negative
		/// span.
		/// </summary>
		public TimeSpan TimeToNextCountdownReward(TimeSpan countdownRewardDuration)
		{
			return TimeToNextCountdownReward(countdownRewardDuration, LastCountDownRewardParsedTimeUTC);
		}

		/// <summary>
		/// Like the other current-location setters, this needs CurrentLocationName to match an
		/// existing status.
		/// </summary>
		public void SetHasAchievedCleanSweep()
		{
			LocationStatus locationStatus = GetCurrentLocationStatus();
			locationStatus.HasAchievedCleanSweep = true;
			Save ();
		}

		// Blue Toad Challenge
		public void SetHasCompletedBlueToadChallenge()
		{
			LocationStatus locationStatus = GetCurrentLocationStatus();
			locationStatus.HasCompletedBlueToadChallenge = true;
			Save ();
		}
		public bool HasCompletedBlueToadChallenge
		{
			get
			{
				SaveGame.LocationStatus locationStatus = GetCurrentLocationStatus();
				return locationStatus.HasCompletedBlueToadChallenge;
			}
		}

		public void SetHasWonFriendChallengeAtCurrentLocation()
		{
			LocationStatus locationStatus = GetCurrentLocationStatus();
			locationStatus.HasWonFriendChallenge = true;
			Save ();
		}
		public void SetHasWonFriendChallengeAtLocationByIndex(int locationIndex)
		{
			LocationStatus locationStatus = FindLocationStatusByIndex(locationIndex);
			locationStatus.HasWonFriendChallenge = true;
			Save ();
		}

		public void SetCurrentLocationName(string locationName)
		{
			CurrentLocationName = locationName;
			Save ();
		}

		// NOTE: Will return null if no location status found by name
		public LocationStatus GetCurrentLocationStatus()
		{
			return FindLocationStatus(CurrentLocationName);
		}

		// Returns false if the LocationStatus is Locked
		public bool HasLocationBeenUnlockedWithClues(string locationName)
		{
			LocationStatus locationStatus = FindLocationStatus(locationName);
			return locationStatus.HasBeenUnlockedWithClues();
		}

		public int GetHighScore()
		{
			LocationStatus locationStatus = GetCurrentLocationStatus();
			return locationStatus.HighScore;
		}

		/// <summary>
		/// Keeps only the best score: a score lower than or equal to the stored one returns early.
		/// With persistNow false, the new high score stays in memory until a later Save.
		/// </summary>
		public void SetHighScore(int highScore, bool persistNow)
		{
			if (GetCurrentLocationStatus().HighScore >= highScore)
			{
				return;
			}
			GetCurrentLocationStatus().HighScore = highScore;
			if(persistNow){
				Save();
			}
		}

		/// <summary>
		/// Scans the whole list and keeps the last FullyUnlocked entry in list order, or the
		/// sentinel NO_UNLOCKED_LOCATION when none is unlocked.
		/// </summary>
		public string GetLastUnlockedLocationName()
		{
			string lastUnlockedLocationName = "NO_UNLOCKED_LOCATION";

			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if (locationStatus.IsUnlocked())
				{
					lastUnlockedLocationName = locationStatus.Name;
				}
			}

			return lastUnlockedLocationName;
		}

		/// <summary>
		/// Counts how many steps locationName lies beyond the last fully unlocked location. Entries
		/// up to and including that location give 0; after it, each non-entrance entry in between
		/// adds one and the target itself adds one. With trainStation unlocked followed by
		/// bankVault and towerLondon, asking for towerLondon gives 1 + 1 = 2. With no unlocked
		/// location the result is 0.
		/// </summary>
		public int GetDistanceInFrontOfPlayer(string locationName)
		{
			int distance = 0;

			string lastUnlockedLocationName = GetLastUnlockedLocationName();

			bool hasPassedCurrentLocation = false;
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if (locationStatus.Name == locationName)
				{
					if (hasPassedCurrentLocation)
					{
						distance++;
					}
					break;
				}

				if (hasPassedCurrentLocation == false)
				{
					if (locationStatus.Name == lastUnlockedLocationName)
					{
						hasPassedCurrentLocation = true;
					}
				}
				else
				{
					if (!locationStatus.Name.Contains("_entrance"))
					{
						distance++;
					}
				}
			}

			return distance;
		}

		/// <summary>
		/// Names are unique keys: an existing name returns without updating anything, so a stored
		/// location's display name, state or border flag can't be changed through here. New entries
		/// are appended, which makes call order the map order, and they start either Locked or
		/// FullyUnlocked with no clue progress.
		/// </summary>
		public void AddLocationStatus(string name, string displayName, bool isUnlocked,
													DateTime unlockStartTime, bool isBorderPoint)
		{
			if (FindLocationStatus(name) != null) // name already exists
			{
				return;
			}
			
			LocationStatus locationStatus = new LocationStatus();
			locationStatus.Name = name;
			locationStatus.DisplayName = displayName;
			if (isUnlocked)
			{
				locationStatus.State = LocationState.FullyUnlocked;
			}
			else
			{
				locationStatus.State = LocationState.Locked;
			}
			// The start time is stored even for locked entries; StartBuildingTrackToLocation
			// overwrites it when building begins.
			locationStatus.TrackBuildingStartParsedTime = unlockStartTime;
			
			locationStatus.CluesEarnt = 0;

			// Standard Entrance locations are added with isBorderPoint == true, but they are not border points per se
			locationStatus.IsBorderPoint = isBorderPoint; 

			LocationStatuses.Add(locationStatus);
		}

		/// <summary>
		/// First step of the progression: only a Locked entry moves to UnlockedWithClues. Any other
		/// state, or an unknown name, changes nothing and doesn't save.
		/// </summary>
		public void UnlockLocationWithClues(string name)
		{
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if (locationStatus.Name == name)
				{
					if (locationStatus.State != LocationState.Locked)
					{
						return;
					}
					locationStatus.State = LocationState.UnlockedWithClues;

					TriggerLocationUnlockedGameEvent(name);

					// Track building is started by the Map when player presses the upgrade button

					Save ();
					break;
				}
			}
		}

		/// <summary>
		/// Maps location names to narrator events; names without a case, such as the train station,
		/// every entrance and FRA_chateau, send nothing.
		/// </summary>
		private void TriggerLocationUnlockedGameEvent(string name)
		{
			switch(name)
			{
			case "ENG_bankVault":
				SendGameEvent(NarratorGameEvent.LocationUnlockedBankVault);
				break;
				
			case "ENG_towerLondon":
				SendGameEvent(NarratorGameEvent.LocationUnlockedTowerOfLondon);
				break;
				
			case "ENG_border":
				SendGameEvent(NarratorGameEvent.LocationUnlockedBorderEngland);
				break;
				
			case "FRA_cookerySchool":
				SendGameEvent(NarratorGameEvent.LocationUnlockedCookerySchool);
				break;
				
			case "FRA_vineyard":
				SendGameEvent(NarratorGameEvent.LocationUnlockedVineyard);
				break;
				
			case "FRA_border":
				SendGameEvent(NarratorGameEvent.LocationUnlockedBorderFrance);
				break;
				
			case "SPA_butterflyHouse":
				SendGameEvent(NarratorGameEvent.LocationUnlockedButterflyHouse);
				break;
				
			case "SPA_beach":
				SendGameEvent(NarratorGameEvent.LocationUnlockedBeach);
				break;
				
			case "SPA_border":
				SendGameEvent(NarratorGameEvent.LocationUnlockedBorderSpain);
				break;
				
			case "MOR_oasis":
				SendGameEvent(NarratorGameEvent.LocationUnlockedOasis);
				break;
				
			case "MOR_hotel":
				SendGameEvent(NarratorGameEvent.LocationUnlockedHotel);
				break;
				
			case "MOR_border":
				SendGameEvent(NarratorGameEvent.LocationUnlockedBorderMorocco);
				break;
				
			case "EGY_nileBoat":
				SendGameEvent(NarratorGameEvent.LocationUnlockedNileBoat);
				break;
				
			case "EGY_museum":
				SendGameEvent(NarratorGameEvent.LocationUnlockedMuseum);
				break;
				
			case "EGY_border":
				SendGameEvent(NarratorGameEvent.LocationUnlockedBorderEgypt);
				break;
				
			case "ITA_cityVenice":
				SendGameEvent(NarratorGameEvent.LocationUnlockedCityVenice);
				break;
				
			case "ITA_gelatoCafe":
				SendGameEvent(NarratorGameEvent.LocationUnlockedGelatoCafe);
				break;
				
			case "ITA_border":
				SendGameEvent(NarratorGameEvent.LocationUnlockedBorderItaly);
				break;
			}
		}

		/// <summary>
		/// Moves UnlockedWithClues to BuildingTracks, stamps the current server time as the build
		/// start, and schedules the track-built notification after the location's
		/// TrackBuildTimeInSeconds from SettingData. Any other state returns without a change.
		/// </summary>
		public void StartBuildingTrackToLocation(string name)
		{
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if (locationStatus.Name == name)
				{
					if (locationStatus.State != LocationState.UnlockedWithClues)
					{
						return;
					}
					locationStatus.State = LocationState.BuildingTracks;
					locationStatus.TrackBuildingStartParsedTime = SetupNetworking.ServerTimeUtcNow;

					// Create notification for when track finishes building
					SettingData.LocationUnlockData locationUnlockData = SingletonManager.Get<SettingData>().FindLocationUnlockData(name);

					SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>().ScheduleTrackBuiltNotification(name, TimeSpan.FromSeconds(locationUnlockData.TrackBuildTimeInSeconds));

					Save ();
					break;
				}
			}
		}

		/// <summary>
		/// Moves BuildingTracks to TracksAreBuilt without checking the elapsed build time, so the
		/// caller decides when the build is done; other states are left alone.
		/// </summary>
		public void FinishBuildingTrackToLocation(string name)
		{
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if (locationStatus.Name == name)
				{
					if (locationStatus.State != LocationState.BuildingTracks)
					{
						return;
					}

					// Cancel the track built notification immediately
					SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>().ScheduleTrackBuiltNotification(name, TimeSpan.FromSeconds(0));

					locationStatus.State = LocationState.TracksAreBuilt;

					Save (); // Tracks are Built

					break;
				}
			}
		}

		/// <summary>
		/// Final step: only TracksAreBuilt moves to FullyUnlocked. A repeat call on an already
		/// unlocked location is expected only for names containing "entrance"; other names trip the
		/// assertion. Unlocking also raises the OnLocationUnlocked achievement event and clears any
		/// border challenge task.
		/// </summary>
		public void FullyUnlockLocation(string name)
		{
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if (locationStatus.Name == name)
				{
					if (locationStatus.State == LocationState.FullyUnlocked)
					{
						DebugUtils.Assert( name.Contains("entrance"), "Trying to fully unlock location " + name + " that is already unlocked and isn't an entrance location!");
						return;
					}
					if (locationStatus.State != LocationState.TracksAreBuilt)
					{
						return;
					}

					// Cancel the release notification as it's already been released
					SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>().ScheduleTrackBuiltNotification(name, TimeSpan.FromSeconds(0));

					SingletonManager.Get<AchievementManager>().OnGameEvent("OnLocationUnlocked");

					locationStatus.State = LocationState.FullyUnlocked;
					ClearBorderChallenges(); // In case it was already set if they unlock the Border first

					Save (); // Now Unlocked

					break;
				}
			}
		}

		/// <summary>
		/// Picks the unlocked, non-border entry with the fewest whole clues, capping counts at the
		/// maximum upgrade level, and a tie keeps the lower index. With a maximum of 5 and clues of
		/// 2.7, 1.2 and 1.9, the floors 2, 1 and 1 pick the second. If every candidate is at the
		/// maximum, the first still wins. currentLocationName is only checked for existence, and an
		/// empty string comes back when it is unknown or there is no candidate.
		/// </summary>
		public string GetBestLocationToGetMoreClues(string currentLocationName)
		{
			int currentLocationStatusIndex = GetLocationStatusIndex (currentLocationName);
			// Sane Case?
			if (currentLocationStatusIndex == -1) 
			{
				return string.Empty;
			}
			
			// Setup Best Location
			int maxUpgradeLevel = SingletonManager.Get<SettingData>().MaximumUpgradeLevel;
			int bestLocationStatusIndex = 10000; // Since Int32 can't be null, prototype to check against for the first check
			int lowestEarntCluesAsIntForUnlockedLocations = maxUpgradeLevel;
			
			// Find viable best locationStatus
			int i = 0;
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if ((locationStatus.IsBorderPoint == false) && (locationStatus.IsUnlocked()))
				{
					bool isBestLocationStatus = false;

					int earntCluesAsInt = Mathf.FloorToInt(locationStatus.CluesEarnt);
					int upgradedEarntCluesAsInt = (earntCluesAsInt > maxUpgradeLevel ? maxUpgradeLevel : earntCluesAsInt);

					if(upgradedEarntCluesAsInt < lowestEarntCluesAsIntForUnlockedLocations)
					{
						isBestLocationStatus = true;
					}
					else if((upgradedEarntCluesAsInt == lowestEarntCluesAsIntForUnlockedLocations) && (i < bestLocationStatusIndex))
					{
						isBestLocationStatus = true;
					}
					
					// Setting Best Location
					if(isBestLocationStatus)
					{
						bestLocationStatusIndex = i;
						lowestEarntCluesAsIntForUnlockedLocations = upgradedEarntCluesAsInt;
					}
				}
				i++;
			}
			
			// Catch for no BestLocationStatus
			if (bestLocationStatusIndex == 10000)
			{
				return string.Empty;
			}
			
			// Get Name from Index and return
			return LocationStatuses[bestLocationStatusIndex].Name;
		}
		
		
		// Public facade for the private GetLocationStatusIndex
		public int GetLocationIndex(string name)
		{
			return GetLocationStatusIndex (name);
		}
		
		/// <summary>
		/// Linear search on the exact name where the first match wins, giving -1 when absent;
		/// FindLocationIndex below does the same.
		/// </summary>
		private int GetLocationStatusIndex(string name)
		{
			int i = 0;
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if (locationStatus.Name == name)
				{
					return i;
				}
				i++;
			}
			return -1;
		}

		/// <summary>
		/// Unlike GetAllCluesEarntLocationCount, this includes border points. Random.Range with int
		/// bounds leaves out the upper bound, so each candidate index is equally likely; -1 is
		/// returned when no location has all its clues.
		/// </summary>
		public int GetRandomCompletedLocationIndex()
		{
			List<int> locationStatusListOfPossibles = new List<int>();

			// Loop for all entries that have earnt all clues
			int i = 0;
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if(locationStatus.HasEarntAllClues())
				{
					locationStatusListOfPossibles.Add(i);
				}
				i++;
			}

			if (locationStatusListOfPossibles.Count == 0)
			{
				return -1;
			}

			int randomCompletedLocationIndex = locationStatusListOfPossibles[Random.Range(0, locationStatusListOfPossibles.Count)];

			return randomCompletedLocationIndex;
		}

		/// <summary>
		/// Exact, case-sensitive name match; null when no entry has that name.
		/// </summary>
		public LocationStatus FindLocationStatus(string name)
		{
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if (locationStatus.Name == name)
				{
					return locationStatus;
				}
			}
			return null;
		}
		
		/// <summary>
		/// An index past the end returns null, but a negative index reaches the list indexer, which
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public LocationStatus FindLocationStatusByIndex(int index)
		{
			if (index >= LocationStatuses.Count)
			{
				return null;
			}
			
			return LocationStatuses[index];
		}
		
		/// <summary>
		/// Counts completed non-border locations for the one-or-more and three-or-more checks
		/// below.
		/// </summary>
		private int GetAllCluesEarntLocationCount()
		{
			int allCluesEarntLocationCount = 0;
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if(locationStatus.IsBorderPoint) // Skip Border Points
				{
					continue;
				}
				
				if(locationStatus.HasEarntAllClues())
				{
					allCluesEarntLocationCount++;
				}
			}
			return allCluesEarntLocationCount;
		}
		
		public bool HasEarntAllCluePiecesAtThreeOrMoreLocations()
		{
			return GetAllCluesEarntLocationCount() >= 3;
		}
		public bool HasEarntAllCluePiecesAtOneOrMoreLocations()
		{
			return GetAllCluesEarntLocationCount() >= 1;
		}

		private int FindLocationIndex(string name)
		{
			int i = 0;
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if (locationStatus.Name == name)
				{
					return i;
				}
				i++;
			}
			return -1;
		}
		
		/// <summary>
		/// Returns sentinel strings, not null: LOCATION_NOT_FOUND for an unknown name and
		/// NO_PREVIOUS_LOCATION for the first entry, each with an assertion.
		/// </summary>
		public string GetPreviousLocationName(string name)
		{
			int index = FindLocationIndex(name);
			if (index == -1)
			{
				DebugUtils.Assert(false, "Location " + name + " not found");
				return "LOCATION_NOT_FOUND";
			}
			
			if (index == 0)
			{
				DebugUtils.Assert(false, "No previous Location to " + name + " found");
				return "NO_PREVIOUS_LOCATION";
			}
			return LocationStatuses[index-1].Name;
		}
		
		/// <summary>
		/// At the last entry this returns NO_NEXT_LOCATION without the assertion that an unknown
		/// name gets.
		/// </summary>
		public string GetNextLocationName(string name)
		{
			int index = FindLocationIndex(name);
			if (index == -1)
			{
				DebugUtils.Assert(false, "Location " + name + " not found");
				return "LOCATION_NOT_FOUND";
			}
			
			if (index == LocationStatuses.Count - 1)
			{
				return "NO_NEXT_LOCATION";
			}
			return LocationStatuses[index+1].Name;
		}

		/// <summary>
		/// Returns the live list, so changes made through it become part of the saved state.
		/// </summary>
		public List<LocationStatus> GetLocationStatuses()
		{
			return LocationStatuses;
		}

		/// <summary>
		/// Only the train station is created unlocked, and border and entrance entries are flagged
		/// as border points. All entries share one start time, and names already present are
		/// skipped, so running this again only adds what is missing.
		/// </summary>
		public void AddLocationStatusesForVersion31()
		{
			DateTime now = SetupNetworking.ServerTimeUtcNow;
			
			// Remain using these Names as they are saved out as Strings and are attached to many other places in the code base.
			AddLocationStatus("ENG_trainStation", "MAP_ENG_trainStationName", true, now, false);
			
			AddLocationStatus("ENG_bankVault", "MAP_ENG_bankVaultName", false, now, false);
			
			AddLocationStatus("ENG_towerLondon", "MAP_ENG_towerLondonName", false, now, false);
			
			AddLocationStatus("ENG_border", "MAP_ENG_borderName", false, now, true);
			
			AddLocationStatus("FRA_entrance", "MAP_FRA_entranceName", false, now, true);
			
			AddLocationStatus("FRA_chateau", "MAP_FRA_chateauName", false, now, false);
			
			AddLocationStatus("FRA_cookerySchool", "MAP_FRA_cookerySchoolName", false, now, false);
			
			AddLocationStatus("FRA_vineyard", "MAP_FRA_vineyardName", false, now, false);
			
			AddLocationStatus("FRA_border", "MAP_FRA_borderName", false, now, true);
			
			AddLocationStatus("SPA_entrance", "MAP_SPA_entranceName", false, now, true);
			
			AddLocationStatus("SPA_garden", "MAP_SPA_gardenName", false, now, false);
			
			AddLocationStatus("SPA_butterflyHouse", "MAP_SPA_butterflyHouseName", false, now, false);
			
			AddLocationStatus("SPA_beach", "MAP_SPA_beachName", false, now, false);
			
			AddLocationStatus("SPA_border", "MAP_SPA_borderName", false, now, true);
			
			AddLocationStatus("MOR_entrance", "MAP_MOR_entranceName", false, now, true);
			
			AddLocationStatus("MOR_market", "MAP_MOR_marketName", false, now, false);
			
			AddLocationStatus("MOR_oasis", "MAP_MOR_oasisName", false, now, false);
			
			AddLocationStatus("MOR_hotel", "MAP_MOR_hotelName", false, now, false);
			
			AddLocationStatus("MOR_border", "MAP_MOR_borderName", false, now, true);
		}

		/// <summary>
		/// Appended after the earlier countries, so when Initialise runs the additions in sequence
		/// Egypt comes after Morocco's border in map order.
		/// </summary>
		public void AddNewLocationStatusesForEgypt()
		{
			DateTime now = SetupNetworking.ServerTimeUtcNow;

			AddLocationStatus("EGY_entrance", "MAP_EGY_entranceName", false, now, true);

			AddLocationStatus("EGY_tent", "MAP_EGY_tentName", false, now, false);

			AddLocationStatus("EGY_nileBoat", "MAP_EGY_nileBoatName", false, now, false);

			AddLocationStatus("EGY_museum", "MAP_EGY_museumName", false, now, false);

			AddLocationStatus("EGY_border", "MAP_EGY_borderName", false, now, true);
		}

		public void AddNewLocationStatusesForItaly()
		{
			DateTime now = SetupNetworking.ServerTimeUtcNow;

			AddLocationStatus("ITA_entrance", "MAP_ITA_entranceName", false, now, true);

			AddLocationStatus("ITA_artistStudio", "MAP_ITA_artistStudioName", false, now, false);
			
			AddLocationStatus("ITA_cityVenice", "MAP_ITA_cityVeniceName", false, now, false);

			AddLocationStatus("ITA_gelatoCafe", "MAP_ITA_gelatoCafeName", false, now, false);

			AddLocationStatus("ITA_border", "MAP_ITA_borderName", false, now, true);
		}

		/// <summary>
		/// Resets the count to -1 so no border challenge task is active, and removes the scheduled
		/// reminder as well.
		/// </summary>
		private void ClearBorderChallenges()
		{
			BorderPointChallengeCount = -1;
			BorderPointHelper.RemoveBorderPointChallengeNotification();
		}

		/// <summary>
		/// Starts a new task of borderPointChallengeCount challenges with none completed.
		/// </summary>
		public void InitialiseBorderPointChallengesTask(int borderPointChallengeCount)
		{
			BorderPointChallengeCount = borderPointChallengeCount;
			BorderPointChallengesCompleted = 0;
			
			Save ();
		}

		/// <summary>
		/// Each completion restamps BorderPointChallengeParsedTimeUTC with server time and asks
		/// BorderPointHelper to schedule the next reminder; the completed count is not compared
		/// with BorderPointChallengeCount here.
		/// </summary>
		public void MarkBorderPointChallengeAsComplete()
		{

			BorderPointChallengesCompleted++;

			BorderPointChallengeParsedTimeUTC = SetupNetworking.ServerTimeUtcNow;

			BorderPointHelper.ScheduleBorderPointChallengeNotification();

			Save ();
		}
		
		[Shared.JsonFx.Json.JsonIgnore]
		[JsonFx.Json.JsonIgnore]
		public DateTime BorderPointChallengeParsedTimeUTC
		{
			get
			{
				return DateTime.Parse(BorderPointChallengeParsedTimeUTCString, CultureInfo.InvariantCulture);
			}
			set
			{
				BorderPointChallengeParsedTimeUTCString = value.ToString(CultureInfo.InvariantCulture);
			}
		}
		
		/// <summary>
		/// For a known country this returns the stored list itself; for an unknown one it returns a
		/// new empty list that isn't stored, so adding to it doesn't change the save.
		/// </summary>
		public List<string> GetFriendsHelpingAtBorder(string countryName)
		{
			foreach(BorderUnlockProfile borderUnlockprofile in BorderUnlockProfiles)
			{
				if(string.CompareOrdinal(borderUnlockprofile.CountryName, countryName) == 0)
				{
					return borderUnlockprofile.FriendsHelpingUserIds;
				}
			}
			
			return new List<string>();
		}

		/// <summary>
		/// Creates the country's profile on first use and adds the id once, as a Guid string in its
		/// default hyphenated form. Save runs only when an id is added, and the result is true in
		/// every case.
		/// </summary>
		public bool UpdateFriendsHelpingAtBorder(string countryName, Guid profileId)
		{
			BorderUnlockProfile newBorderUnlockProfile = null;
			// Find the borderUnlockProfile
			// Else create a new one

			foreach(BorderUnlockProfile borderUnlockprofile in BorderUnlockProfiles)
			{
				if(string.CompareOrdinal(borderUnlockprofile.CountryName, countryName) == 0)
				{
					newBorderUnlockProfile = borderUnlockprofile;
					break;
				}
			}


			//Check if a new Border needs to be created
			if(newBorderUnlockProfile == null)
			{
				newBorderUnlockProfile = new BorderUnlockProfile{CountryName = countryName};

				BorderUnlockProfiles.Add(newBorderUnlockProfile);
			}

			string userIdAsString = profileId.ToString();
			if(newBorderUnlockProfile.FriendsHelpingUserIds.Contains(userIdAsString) == false)
			{
				newBorderUnlockProfile.FriendsHelpingUserIds.Add(userIdAsString);
				Save();
			}
			
			return true;
		}
		// Track the playing of dialogue scenes, so that a player closing the game during one can be detected
		public void OnDialogueSceneStarted()
		{
			IsPlayingDialogueScene = true;
			Save ();
		}
		
		/// <summary>
		/// Ending a scene advances the index, which starts at -1, so the first finished scene makes
		/// it 0, and it also clears the dialogue clue counter.
		/// </summary>
		public void OnDialogueSceneFinished()
		{
			IsPlayingDialogueScene = false;
			++LastDialogueScenePlayedIndex;
			CluesEarntSinceLastDialogueScenePlayed = 0;
			Save ();
		}
		
		/// <summary>
		/// Runs both handlers so the index advances and the counter clears as if a scene had
		/// played, saving twice.
		/// </summary>
		public void ForceIncrementLastDialogueScenePlayedIndex()
		{
			OnDialogueSceneStarted();
			OnDialogueSceneFinished();
		}
		
		/// <summary>
		/// Stores the volume and mute flag without saving; SaveVolumeSettings persists them. While
		/// muted the router gets 0 but the stored volume is kept, so unmuting sends it again.
		/// </summary>
		public void SetMusicVolume(float volume, bool muted)
		{
			MusicVolume = volume;
			MusicMuted = muted;
			
			if (muted == true)
			{
				// Set Volume to 0 (Muetd)
				SendGameEvent(SettingsGameEvents.AdjustMusicVolume, 0f);
			}
			else
			{
				// Set Volume to last saved value
				SendGameEvent(SettingsGameEvents.AdjustMusicVolume, volume);
			}
			
		}
		
		public void SetSoundEffectsVolume(float volume, bool muted)
		{
			SoundEffectsVolume = volume;
			SoundEffectsMuted = muted;

			if (muted == true)
			{
				// Set Volume to 0 (Muetd)
				SendGameEvent(SettingsGameEvents.AdjustSoundEffectsVolume, 0f);
			}
			else
			{
				// Set Volume to last saved value
				SendGameEvent(SettingsGameEvents.AdjustSoundEffectsVolume, volume);
			}
		}

		public void SetVoiceOverVolume(float volume, bool muted)
		{
			VoiceOverVolume = volume;
			VoiceOverMuted = muted;
			
			if (muted == true)
			{
				// Set Volume to 0 (Muetd)
				SendGameEvent(SettingsGameEvents.AdjustVoiceOverVolume, 0f);
			}
			else
			{
				// Set Volume to last saved value
				SendGameEvent(SettingsGameEvents.AdjustVoiceOverVolume, volume);
			}
		}
		
		public void SaveVolumeSettings()
		{
			Save ();
		}
		
		/// <summary>
		/// Replays the stored levels and mute flags to the audio through game events; the
		/// GameEventRouter must be ready, or each call asserts and nothing is sent.
		/// </summary>
		public void RestoreVolumeLevelsFromSaveGame()
		{
			SetMusicVolume(MusicVolume, MusicMuted);
			SetSoundEffectsVolume(SoundEffectsVolume, SoundEffectsMuted);
			SetVoiceOverVolume(VoiceOverVolume, VoiceOverMuted);
		}
		
		
		/// <summary>
		/// Drops the event with an assertion when the router isn't ready yet; the parameters are
		/// passed on as given.
		/// </summary>
		private void SendGameEvent(System.Enum eventType,params object[] parameters)
		{
			if (SingletonManager.IsReady<Belviro.GameEvents.GameEventRouter>())
			{
				SingletonManager.Get<Belviro.GameEvents.GameEventRouter>().SendEvent(eventType, null, null, parameters);
			}
			else
			{
				DebugUtils.Assert(false, "Attempted to SendGameEvent (" + eventType + ") before GameEventRouter was ready");
			}
		}
		
		/// <summary>
		/// Finishing the main tutorial also zeroes the dialogue clue counter, so clues earned
		/// during the tutorial don't count toward the next dialogue scene.
		/// </summary>
		public void SetTutorialState(TutorialState tutorialState)
		{
			if (tutorialState == TutorialState.Finished)
			{
				CluesEarntSinceLastDialogueScenePlayed = 0;
			}
			CurrentTutorialState = tutorialState;
			Save ();
		}

		public void SetSelectionModeTutorialState(SelectionModeTutorialState tutorialState)
		{
			CurrentSelectionModeTutorialState = tutorialState;
			Save ();
		}
		public void SetCascadeModeTutorialState(CascadeModeTutorialState tutorialState)
		{
			CurrentCascadeModeTutorialState = tutorialState;
			Save ();
		}
		public void ClearShowCluePieceChallengeIntroFlag()
		{
			ShouldShowCluePieceChallengeIntro = false;
			Save ();
		}
		
		public void ClearShowPowerUpIntroFlag()
		{
			ShouldShowPowerUpIntro = false;
			Save ();
		}
		
		public void ClearRateUsFlag()
		{
			ShouldAskForRating = false;
			Save ();
		}
		public void ClearShouldShowMoreCluesAtTrainStationPromptFlag()
		{
			ShouldShowMoreCluesAtTrainStationPrompt = false;
			Save ();
		}
		
		public void SetLastTipIndex(int lastTipIndex)
		{
			LastTipIndex = lastTipIndex;
			Save ();
		}

		/// <summary>
		/// Amounts are strings keyed by the enum member name, so renaming a PowerUpType member
		/// leaves its stored amount unreachable. A missing dictionary is created, and a missing or
		/// unparseable entry reads as 0.
		/// </summary>
		private int Get_SafeDictionaryPowerUps(PowerUps.PowerUpType typeOfPowerup)
		{
			if (SafeDictionaryPowerUps == null) 
			{
				SafeDictionaryPowerUps = new Dictionary<string, string>();
			}

			string powerUpName = typeOfPowerup.ToString();
			if (SafeDictionaryPowerUps.ContainsKey(powerUpName))
			{
				// Since it is dicey persistance, wrap it up safely
				string powerUpAmount = SafeDictionaryPowerUps[powerUpName];
				int powerUpAsInt = 0;
				if(int.TryParse(powerUpAmount, out powerUpAsInt) == false)
				{
					return 0;
				}
				return powerUpAsInt;
			}
			
			return 0;
		}
		/// <summary>
		/// Writes the amount as a string, overwriting or adding the entry; callers do the saving.
		/// </summary>
		private void Put_SafeDictionaryPowerUps(PowerUps.PowerUpType typeOfPowerup, int newAmount)
		{
			if (SafeDictionaryPowerUps == null) 
			{
				SafeDictionaryPowerUps = new Dictionary<string, string>();
			}
			
			string powerUpName = typeOfPowerup.ToString();
			if (SafeDictionaryPowerUps.ContainsKey(powerUpName))
			{
				SafeDictionaryPowerUps[powerUpName] = newAmount.ToString();
			}
			else
			{
				SafeDictionaryPowerUps.Add(powerUpName, newAmount.ToString());
			}
		}

		/// <summary>
		/// Zero returns false quietly and a negative number returns false with an error log;
		/// otherwise the amount is added to the stored total, saved, and true is returned, so 2
		/// stored plus 3 becomes "5".
		/// </summary>
		public bool IncreasePowerups(PowerUps.PowerUpType typeOfPowerup, int numberAdded)
		{
			if (numberAdded == 0)
			{
				return false;
			}
			if (numberAdded < 0)
			{
				Logging.LogError ("SaveGame: Invalid number of power-ups (" + typeOfPowerup + ") to add: " + numberAdded );
				return false;
			}
			
			// Get the totalAmount of powerUps of a given type,
			int totalAmount = Get_SafeDictionaryPowerUps (typeOfPowerup);
			
			// add numberAdded to that total
			int newAmount = totalAmount + numberAdded;
			
			// Put the new totalAmount back in the SafeDictionaryPowerUps
			Put_SafeDictionaryPowerUps(typeOfPowerup, newAmount);
			Save();
			return true;
		}
		
		// This MUST be called in a matched call with the serverside call to allow this
		public bool DecreasePowerups(PowerUps.PowerUpType typeOfPowerup, int numberUsed)
		{
			// Non-positive amounts are rejected with false. Using more than is held logs an error,
			// sets the stored amount to 0 and still returns true; otherwise the amount is
			// subtracted, so 5 stored minus 2 leaves 3.
			if (numberUsed <= 0)
			{
				Logging.LogError ("SaveGame: Invalid number of power-ups (" + typeOfPowerup + ") to use: " + numberUsed );
				return false;
			}
			
			// Get the currentAmount of powerUps of a given gametype
			int currentAmount = Get_SafeDictionaryPowerUps (typeOfPowerup);

			if (currentAmount < 0)
			{
				Logging.LogError("SaveGame: Invalid number of current power-ups (" + typeOfPowerup + "): " + currentAmount);
			}
			
			// if there are 0 power ups in the dictionary, there needs to be error catching
			int remainingAmount = 0;
			if (currentAmount < numberUsed)
			{
				Logging.LogError ("SaveGame: Player doers not have enough power-ups (" + typeOfPowerup + "): " + currentAmount );
				remainingAmount = 0;
				
			}
			else
			{
				// subtract numberUsed from that total
				remainingAmount = currentAmount - numberUsed;
			}
			
			// Put the remainingAmount back in the SafeDictionaryPowerUps
			Put_SafeDictionaryPowerUps(typeOfPowerup, remainingAmount);
			Save ();
			return true;
		}
		
		/// <summary>
		/// Only reads, apart from creating an empty dictionary when none exists; nothing is saved.
		/// </summary>
		public int GetNumberOfPowerUpsAvaliable(PowerUps.PowerUpType typeOfPowerup)
		{
			int totalAmount = Get_SafeDictionaryPowerUps (typeOfPowerup);
			
			return totalAmount;
		}

		/// <summary>
		/// Uses the ENG_towerLondon entry directly, so that entry must exist; power-ups open once
		/// the main tutorial is Finished and that location is fully unlocked.
		/// </summary>
		private bool HasReachedPointWherePowerUpsBecomeAvailable()
		{
			LocationStatus towerLocation = FindLocationStatus("ENG_towerLondon");
			return ((CurrentTutorialState == TutorialState.Finished) && 
			        (towerLocation.IsUnlocked()));
		}
		
		/// <summary>
		/// Once that point is reached, exactly one of this and ArePowerUpsAvailable is true,
		/// decided by ShouldShowPowerUpIntro; ClearShowPowerUpIntroFlag moves the player from the
		/// intro to having power-ups available.
		/// </summary>
		public bool ShouldShowPowerUpIntroDialog()
		{
			return HasReachedPointWherePowerUpsBecomeAvailable() && ShouldShowPowerUpIntro;
		}
		
		public bool ArePowerUpsAvailable()
		{
			return HasReachedPointWherePowerUpsBecomeAvailable() && (ShouldShowPowerUpIntro == false);
		}

		/// <summary>
		/// Averages with integer division over locations that have all their clues, border points
		/// included: high scores of 1000 and 1501 give 2501 / 2 = 1250. Returns 0 when no location
		/// is complete.
		/// </summary>
		public int CalculateAverageHighScoreInCompletedLocations()
		{
			int locationsCompleted = 0;
			int totalScoreFromLocations = 0;
			foreach (LocationStatus locationStatus in LocationStatuses)
			{
				if(locationStatus.HasEarntAllClues())
				{
					locationsCompleted++;
					totalScoreFromLocations += locationStatus.HighScore; // Add HighScore for location
				}
			}
			if(locationsCompleted > 0)
			{
				int averageHighScore = totalScoreFromLocations / locationsCompleted;
				return averageHighScore;
			}
			
			return 0;
		}

		public void IncrementFriendChallengeSentId()
		{
			FriendChallengeSentId++;
			Save ();
		}

		//Character Challenge Schedule
		public void ScheduleNextCharacterChallenge()
		{
			// Restarts the wait from the current server time, marks a challenge as scheduled,
			// saves, and then schedules the notification MinutesUntilNextCharacterChallenge from
			// now.
			SettingData settingData = SingletonManager.Get<SettingData> ();
			
			MinutesUntilNextCharacterChallenge = Random.Range(settingData.GetMinTimeBeforeNewChallengeInMinutes(), settingData.GetMinTimeBeforeNewChallengeInMinutes());
			
			CharacterChallengeParsedTimeUTC = Belviro.SetupNetworking.ServerTimeUtcNow;
			
			IsCharacterChallengeScheduled = true;
			
			Save ();
			
			SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>().ScheduleCharacterChallengeNotification(TimeSpan.FromMinutes(MinutesUntilNextCharacterChallenge));
		}

		[Shared.JsonFx.Json.JsonIgnore]
		[JsonFx.Json.JsonIgnore]
		public DateTime CharacterChallengeParsedTimeUTC
		{
			get
			{
				return DateTime.Parse(CharacterChallengeParsedTimeUTCString, CultureInfo.InvariantCulture);
			}
			set
			{
				CharacterChallengeParsedTimeUTCString = value.ToString(CultureInfo.InvariantCulture);
			}
		}
		
		/// <summary>
		/// Compares the minutes elapsed since the stamp with MinutesUntilNextCharacterChallenge;
		/// for example, 1500 elapsed against 1440 gives true. Reaching the time cancels the
		/// notification but leaves the stamp and IsCharacterChallengeScheduled unchanged.
		/// </summary>
		public bool HasReachedScheduledCharacterChallengeTime()
		{
			DateTime challengeTime = CharacterChallengeParsedTimeUTC;
			DateTime now = Belviro.SetupNetworking.ServerTimeUtcNow;
			
			TimeSpan delta = now - challengeTime;
			
			float timeCheck = (float)delta.TotalMinutes;

			if (timeCheck < 0)
			{
				// The stored challenge time is in the future, so reset it to now and reschedule
				CharacterChallengeParsedTimeUTC = now;
				Save ();
				
				// The zero-time call cancels the pending notification before the new one is
				// scheduled, the same way the energy and track notifications are cancelled
				// elsewhere.
				SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>().ScheduleCharacterChallengeNotification(TimeSpan.FromSeconds(0));
				SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>().ScheduleCharacterChallengeNotification(TimeSpan.FromMinutes(MinutesUntilNextCharacterChallenge));
				return false;
			}
			
			if (timeCheck >= MinutesUntilNextCharacterChallenge)
			{
				SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>().ScheduleCharacterChallengeNotification(TimeSpan.FromSeconds(0));
				return true;
			}
			
			return false;
		}
	}
}
