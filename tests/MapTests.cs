/*
 * Drives the game from a fresh boot through scripted input to check the map screen: the welcome
 * back, location popups, unlocking with clues, track building, border challenges, countdown
 * rewards and the shop. A test gets its save from BootToTitle or BootPastTutorial and edits it at
 * the title. PlayToMap or PlayToNavigation then presses play and waits for a ready map that is not
 * mid scene switch. Assertions read the map's private state by its class name, popup labels by
 * child name, and location states back through the save singleton. Online tests wrap the run in a
 * StudioServerRun and boot with online set, so the boot also waits for networking.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Belviro;
using Belviro.Core;
using HSecrets;
using UnityEngine;
using Xunit;

// The map's jobs from the boot, through the host's input. A new game's tutorial needs the
// hidden-object rounds; a test that needs progress past it builds the save game at the title.
public class MapTests
{
	// Boots to the title screen and hands over the new game's save to change before the map.
	private static SaveGame BootToTitle(bool online = false)
	{
		World.Fresh();
		Program.Boot();
		Stopwatch clock = Stopwatch.StartNew();
		// Runs frames until the GameRunCount pref reads 1 and, when online, networking is ready,
		// for at most ten seconds of wall time; running out of time does not fail here by itself.
		while (!(PlayerPrefs.GetInt("GameRunCount") == 1 && (!online || SetupNetworking.IsNetworkReady)) && clock.Elapsed.TotalSeconds < 10)
		{
			Engine.RunFrame();
			// Online, each frame sleeps 2 ms so wall time passes between frames; Sleep(0) offline
			// only yields the thread.
			Thread.Sleep(online ? 2 : 0);
		}
		// Checked both ways: an offline boot must not have networking ready either.
		Assert.Equal(online, SetupNetworking.IsNetworkReady);
		// Tests change this save and expect the game to see it, as StateOf reads through the same
		// singleton.
		return SingletonManager.Get<SaveGameBehaviour>().Data;
	}

	// The tutorial done: the train station and the bank are open, the player at the bank. With a
	// server stand-in running, the game is online.
	private static SaveGame BootPastTutorial(bool online = false)
	{
		SaveGame save = BootToTitle(online);
		save.SetTutorialState(SaveGame.TutorialState.Finished);
		save.FindLocationStatus("ENG_trainStation").State = SaveGame.LocationState.FullyUnlocked;
		save.FindLocationStatus("ENG_bankVault").State = SaveGame.LocationState.FullyUnlocked;
		// With the bank current, the tests below treat ENG_towerLondon as the next locked location
		// along the line.
		save.SetCurrentLocationName("ENG_bankVault");
		return save;
	}

	/// <summary>
	/// The default input presses play; the tutorial test passes the skip button instead. The wait
	/// fails the test after its limit of 600, and 30 more frames then let the map settle.
	/// </summary>
	private static MapMediator PlayToMap(string input = "click OnPlayClicked")
	{
		Program.Input(input);
		MapMediator map = null;
		// The lambda stores what it finds in map, so the mediator that passed the check is the one
		// returned; the && chain reads IsReady only once one exists.
		Assert.True(Engine.RunUntil(() => (map = UnityEngine.Object.FindObjectOfType<MapMediator>()) != null && map.IsReady && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching(), 600));
		Program.Input("frames 30");
		return map;
	}

	private static T Find<T>() where T : Component
	{
		// Gives null when no active instance exists, which is how a closed popup is asserted.
		return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(component => component.gameObject.activeInHierarchy);
	}

	private static string Label(Component popup, string name)
	{
		// Searches inactive children too; First throws InvalidOperationException if no label has
		// that name, so a renamed label fails the test loudly.
		return popup.GetComponentsInChildren<UILabel>(true).First(label => label.name == name).text;
	}

	private static string Text(string key)
	{
		return SingletonManager.Get<Belviro.Localisation.LocalisationBehaviour>().GetText(key);
	}

	private static string State(MapMediator map)
	{
		// Reads the private m_currentState by reflection and returns its runtime class name, so
		// asserts compare names such as "MapNavigationState"; a renamed field gives null here and
		// a NullReferenceException.
		object state = typeof(MapMediator).GetField("m_currentState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(map);
		return state.GetType().Name;
	}

	private static SaveGame.LocationState StateOf(string locationName)
	{
		return SingletonManager.Get<SaveGameBehaviour>().Data.FindLocationStatus(locationName).State;
	}

	// Past the welcome back popup (the first map after the tutorial shows it).
	private static MapMediator PlayToNavigation()
	{
		MapMediator map = PlayToMap();
		Program.Input("click OnCloseButtonClicked");
		Program.Input("frames 30");
		// Closing the welcome back must leave the map in plain navigation, the starting point for
		// most tests.
		Assert.Equal("MapNavigationState", State(map));
		return map;
	}

	[Fact]
	public void NavigationWelcomesBackAfterTheTutorialAndOpensTheClickedLocationsPopups()
	{
		BootPastTutorial();
		MapMediator map = PlayToMap();
		// Only the first map after the tutorial shows this popup, so BootPastTutorial is what
		// brings it up.
		Assert.NotNull(Find<WelcomeBackPopup>());

		Program.Input("click OnCloseButtonClicked");
		Assert.Null(Find<WelcomeBackPopup>());
		Assert.Equal("MapNavigationState", State(map));

		// An open location: its popup with the clue panel and the leaderboard.
		Program.Input("click ENG_trainStation");
		Program.Input("frames 30");
		// The title comes from the clicked location, here the train station opened by
		// BootPastTutorial.
		Assert.Equal("Train Station", Label(Find<MapUnlockedLocationPopup>(), "m_titleLabel"));
		Assert.NotNull(Find<CluePanel>());
		Assert.NotNull(Find<LeaderBoardEntry>());
		Program.Input("click OnCloseButtonClicked");
		Assert.Null(Find<MapUnlockedLocationPopup>());

		// A locked one: its lock is hit, then the popup asks for more clues.
		Program.Input("click ENG_towerLondon");
		Program.Input("frames 30");
		// Compared against the localised text, so the check holds whatever the language.
		Assert.Equal(Text("MAP_NeedMoreCluesMessage"), Label(Find<MapLockedLocationPopup>(), "m_messageLabel"));
		Program.Input("click OnCloseButtonClicked");
		Assert.Equal("MapNavigationState", State(map));

		// Back asks to leave the map; its second button stays.
		Program.Input("key Escape");
		Assert.NotNull(Find<SettingsMenuConfirmationPopup>());
		// The second button declines leaving, so the popup closes and the loaded level is still
		// Map.
		Program.Input("click OnButton02Clicked");
		Assert.Null(Find<SettingsMenuConfirmationPopup>());
		Assert.Equal("Map", Application.loadedLevelName);
	}

	[Fact]
	public void InTheTutorialTheArrowedBankIsUnlockedWithTheTrainStationRoundsClueAndReachedOnceItsTrackIsBuilt()
	{
		SaveGame save = BootToTitle();
		// The train station's tutorial round (left part way, it starts again from the map) wins a clue.
		save.SetTutorialState(SaveGame.TutorialState.TrainStationHOSStarted);
		Program.Input("click OnPlayClicked");
		HiddenObjectTests.WaitForRound("ENG_trainStation");
		HiddenObjectTests.PlayFromTheStartPopup();
		Program.Input("click umbrella_1");
		Program.Input("frames 60");
		Program.Input("click OnHintSystemClicked");
		// The hint marks an item; ActiveItem names it, so the click hits whichever item the round
		// is showing.
		Program.Input("click " + HiddenObjectTests.ActiveItem());
		Program.Input("frames 60");
		Program.Input("click OnButtonClicked");
		Assert.True(Engine.RunUntil(() => Find<HOSScorePanel>() != null, 3000));
		// Winning the round gives exactly one clue, which the bank's unlock spends below.
		Assert.Equal(1, save.Clues);

		// Past the dialogues in between (their own tests), the arrow is on the bank.
		save.SetTutorialState(SaveGame.TutorialState.UnlockTheBankArrowOnMapAuto);
		Program.Input("frames 300");
		MapMediator map = PlayToMap("click OnSkipButtonPressed");
		Assert.NotNull(Find<HOSTutorialArrowPopup>());

		// Only the arrowed location answers; its popup has no way out but unlocking.
		Program.Input("click ENG_towerLondon");
		// The tower is locked and not arrowed, so its click leaves the map in navigation with no
		// popup.
		Assert.Equal("MapNavigationState", State(map));
		Program.Input("click ENG_bankVault");
		Program.Input("frames 30");
		// Held over needed clues, with one needed: 1 clue gives "1/1", and in a later test 20
		// clues give "1/1" too, while none gives "0/1".
		Assert.Equal("1/1", Label(Find<MapLockedLocationPopup>(), "m_clueNumberLabel"));
		Program.Input("click OnCloseButtonClicked");
		// In this tutorial state the close button keeps the popup open; only the main button moves
		// on.
		Assert.NotNull(Find<MapLockedLocationPopup>());
		Program.Input("click OnMainButtonClicked");
		Assert.True(Engine.RunUntil(() => State(map) == "MapNavigationState", 300));
		// The one clue is paid: 1 becomes 0, and the bank becomes UnlockedWithClues, not fully
		// unlocked.
		Assert.Equal(0, save.Clues);
		Assert.Equal(SaveGame.LocationState.UnlockedWithClues, StateOf("ENG_bankVault"));
		Assert.Equal(SaveGame.TutorialState.BankUnlockedWithCluesArrow, save.CurrentTutorialState);
		Assert.NotNull(Find<HOSTutorialArrowPopup>());

		// Later, the track to the bank built: the arrow takes the player there by train.
		save.SetTutorialState(SaveGame.TutorialState.BuildingTracksToBank);
		save.StartBuildingTrackToLocation("ENG_bankVault");
		// Moving the start six minutes back puts the build time in the past, so two frames are
		// enough to finish the track.
		save.FindLocationStatus("ENG_bankVault").TrackBuildingStartParsedTime = SetupNetworking.ServerTimeUtcNow.AddMinutes(-6);
		Program.Input("frames 2");
		Assert.Equal(SaveGame.TutorialState.TracksToBankFinished, save.CurrentTutorialState);
		Program.Input("click ENG_bankVault");
		Assert.Equal(Text("MAP_LetsGoButton"), Label(Find<MapLockedLocationPopup>(), "m_buttonLabel"));
		Program.Input("click OnMainButtonClicked");
		// The trip ends in the bank vault's intro dialogue state, and only then is the bank fully
		// unlocked.
		Assert.True(Engine.RunUntil(() => save.CurrentTutorialState == SaveGame.TutorialState.BankVaultIntroDialogue, 600));
		Assert.Equal(SaveGame.LocationState.FullyUnlocked, StateOf("ENG_bankVault"));
	}

	private static float TrackCutOff(string locationName)
	{
		// Reads the track material's cut off: 0 for a track just started, 1 once built, as the
		// tests assert.
		return GameObject.Find("Track_" + locationName).GetComponent<Renderer>().material.GetFloat("_TrackCutOff");
	}

	[Fact]
	public void CluesUnlockALocationWhoseTrackCoinsFinishAndTheTrainGoesThere()
	{
		SaveGame save = BootPastTutorial();
		save.Clues = 20;
		MapMediator map = PlayToMap();
		// With enough clues the map opens on the next locked location, after the welcome back.
		Program.Input("click OnCloseButtonClicked");
		Program.Input("frames 30");
		MapLockedLocationPopup popup = Find<MapLockedLocationPopup>();
		Assert.Equal(Text("MAP_HasEnoughCluesMessage"), Label(popup, "m_messageLabel"));
		Assert.Equal("1/1", Label(popup, "m_clueNumberLabel"));

		// The clues fly to the lock and are paid; the track starts building.
		Program.Input("click OnMainButtonClicked");
		Assert.True(Engine.RunUntil(() => State(map) == "MapNavigationState", 300));
		// Unlocking costs one clue: 20 becomes 19.
		Assert.Equal(19, save.Clues);
		Assert.Equal(SaveGame.LocationState.BuildingTracks, StateOf("ENG_towerLondon"));
		Assert.Equal(0f, TrackCutOff("ENG_towerLondon"));

		// The track building popup offers to finish it for coins.
		Program.Input("click ENG_towerLondon");
		Program.Input("frames 5");
		popup = Find<MapLockedLocationPopup>();
		Assert.Equal(Text("MAP_TrackBuildingTitle"), Label(popup, "m_titleLabel"));
		// Finishing the track costs 5 coins: 100 becomes 95 after the main button.
		Assert.Equal("5", Label(popup, "m_pgcLabel"));
		Program.Input("click OnMainButtonClicked");
		Assert.Equal(95, save.PremiumCurrency);
		Assert.Equal(SaveGame.LocationState.TracksAreBuilt, StateOf("ENG_towerLondon"));
		Assert.Equal(1f, TrackCutOff("ENG_towerLondon"));

		// Let's go: the train runs there and the location opens.
		Program.Input("click OnMainButtonClicked");
		// The train trip runs as its own state before the map returns to navigation.
		Assert.Equal("MapLocationFullyUnlockedState", State(map));
		Assert.True(Engine.RunUntil(() => State(map) == "MapNavigationState", 600));
		Assert.Equal(SaveGame.LocationState.FullyUnlocked, StateOf("ENG_towerLondon"));
		// Once fully unlocked, the location's button shows its name in the active label.
		Assert.Equal("Tower of London", Label(GameObject.Find("ENG_towerLondon").GetComponent<MapLocationButton>(), "m_activeLabel"));
	}

	[Fact]
	public void BorderChallengesSkippedWithCoinsOpenTheNextCountryAndAskForARating()
	{
		SaveGame save = BootPastTutorial();
		save.FindLocationStatus("ENG_towerLondon").State = SaveGame.LocationState.FullyUnlocked;
		save.FindLocationStatus("ENG_border").State = SaveGame.LocationState.FullyUnlocked;
		MapMediator map = PlayToNavigation();

		Program.Input("click ENG_border");
		Assert.NotNull(Find<MapUnlockedBorderPointPopup>());
		Program.Input("click OnPopupButton01Clicked");
		MapBorderPointChallengePopup challenge = Find<MapBorderPointChallengePopup>();
		// Skipping the challenge costs 20 coins, taken on the unlock now popup's main button: 100
		// becomes 80.
		Assert.Equal("20", Label(challenge, "m_skipAmountLabel"));
		Program.Input("click OnCompleteNowButtonClicked");
		Assert.NotNull(Find<MapBorderPointUnlockNowPopup>());
		Program.Input("click OnMainButtonClicked");
		Assert.Equal(80, save.PremiumCurrency);

		// The train crosses into France, the country and its clouds open, then the rating popup.
		Assert.Equal("MapLocationFullyUnlockedState", State(map));
		// The crossing ends in the rate us state, not in navigation.
		Assert.True(Engine.RunUntil(() => State(map) == "RateUsState", 600));
		Assert.Equal(SaveGame.LocationState.FullyUnlocked, StateOf("FRA_entrance"));
		Assert.Equal("FRA_entrance", save.CurrentLocationName);
		Assert.True(GameObject.Find("Train").activeSelf);
		// Waits until the wall sits at exactly x 10; the float is compared with ==, so any other
		// resting place fails.
		Assert.True(Engine.RunUntil(() => GameObject.Find("Wall").transform.localPosition.x == 10f, 300));
		Assert.NotNull(Find<RateUsPopup>());

		// Paris, the country's entrance, shows its name and takes no touch.
		Program.Input("click OnCloseButtonClicked");
		Assert.Equal("Paris", Label(GameObject.Find("FRA_entrance").GetComponent<MapLocationButton>(), "m_activeLabel"));
		// Log captures what the click writes; the game object has nothing active under that name,
		// so the click reaches nothing.
		string log = World.Log(() => Program.Input("click FRA_entrance"));
		Program.Input("frames 30");
		Assert.Contains("nothing active named FRA_entrance", log);
		Assert.Equal("MapNavigationState", State(map));
		Assert.Null(Find<MapUnlockedLocationPopup>());
	}

	[Fact]
	public void CountdownRewardIsCollectedIntoTheCountersAndTheCountersAndMenuTabOpenTheShop()
	{
		// Disposing the StudioServerRun at the end of the using ends the online run, even when an
		// assert fails.
		using (new StudioServerRun())
		{
			SaveGame save = BootPastTutorial(true);
			int energy = save.Energy;
			MapMediator map = PlayToNavigation();
			// The collect button appears only once the reward is due, which can take some frames.
			Assert.True(Engine.RunUntil(() => GameObject.Find("m_collectButton") != null, 120));

			// The first reward: 20 energy, flown piece by piece into the energy counter.
			Program.Input("click OnCollectButtonClicked");
			Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<MapEnergyPiece>() != null, 30));
			// The first reward is 20 energy, counted only once every piece has landed.
			Assert.True(Engine.RunUntil(() => save.Energy == energy + 20, 600));
			Assert.Equal((energy + 20).ToString(), GameObject.Find("m_energyLabel").GetComponent<UILabel>().text);
			// Once collected, the button is gone until the next reward.
			Assert.Null(GameObject.Find("m_collectButton"));

			Program.Input("click MapEnergyDisplay");
			// The energy counter, the coins counter and the menu tab's button each open the shop
			// state.
			Assert.Equal("MapShopPopupState", State(map));
			Assert.NotNull(Find<HSecrets.Shop.ShopPopup>());
			Program.Input("click OnCloseButtonClicked");
			Assert.Equal("MapNavigationState", State(map));
			Program.Input("click MapPremiumCurrencyDisplay");
			Assert.Equal("MapShopPopupState", State(map));
			Program.Input("click OnCloseButtonClicked");
			// And so does the menu tab's shop button.
			Program.Input("click OnShopButtonClicked");
			Assert.Equal("MapShopPopupState", State(map));
		}
	}

	[Fact]
	public void TheNextCountdownRewardComesOnceItsDurationHasPassedAndFliesItsClueToTheCounter()
	{
		using (new StudioServerRun())
		{
			SaveGame save = BootPastTutorial(true);
			save.IsCountDownRewardEnabled = true;
			// Index -1 for the current reward and 1 for the next makes the second reward the one
			// waiting.
			save.CurrentCountDownRewardIndex = -1;
			save.NextCountDownRewardIndex = 1;
			// The last reward was collected more than a day (its duration) ago.
			save.LastCountDownRewardParsedTimeUTC = SetupNetworking.ServerTimeUtcNow.AddDays(-1).AddMinutes(-1);
			PlayToNavigation();
			Assert.True(Engine.RunUntil(() => GameObject.Find("m_collectButton") != null, 300));
			int clues = save.Clues;
			Program.Input("click OnCollectButtonClicked");
			Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<MapCluePiece>() != null, 30));
			// The second reward is one clue, counted once its piece has flown.
			Assert.True(Engine.RunUntil(() => save.Clues == clues + 1, 300));
			Assert.Equal((clues + 1).ToString(), Label(Find<MapClueDisplay>(), "m_label"));
		}
	}

	[Fact]
	public void ShortOfCluesTheLockStaysAndTheMapShowsWhereToEarnMore()
	{
		SaveGame save = BootPastTutorial();
		MapMediator map = PlayToNavigation();

		Program.Input("click ENG_towerLondon");
		Program.Input("frames 30");
		MapLockedLocationPopup popup = Find<MapLockedLocationPopup>();
		Assert.Equal("0/1", Label(popup, "m_clueNumberLabel"));
		// With 0 clues the main button pays nothing and instead opens an unlocked location's
		// popup, showing where clues are earned.
		Program.Input("click OnMainButtonClicked");
		Assert.Equal(0, save.Clues);
		Assert.Equal(SaveGame.LocationState.Locked, StateOf("ENG_towerLondon"));
		Assert.Equal("MapUnlockedLocationPopupState", State(map));
		Assert.NotNull(Find<MapUnlockedLocationPopup>());

		// A location after a locked one only says so.
		Program.Input("click OnCloseButtonClicked");
		Program.Input("click ENG_border");
		Program.Input("frames 30");
		// The border comes after the still locked tower, so its popup only gives this message.
		Assert.Equal(Text("MAP_PreviousLocationLockedMessage"), Label(Find<MapLockedLocationPopup>(), "m_messageLabel"));
		Program.Input("click OnMainButtonClicked");
		Assert.Equal("MapNavigationState", State(map));
	}

	[Fact]
	public void ShortOfCoinsTheTrackKeepsBuildingAndTheShopOpens()
	{
		SaveGame save = BootPastTutorial();
		// Four coins are one short of the five the track needs.
		save.PremiumCurrency = 4;
		SaveGame.LocationStatus tower = save.FindLocationStatus("ENG_towerLondon");
		tower.State = SaveGame.LocationState.BuildingTracks;
		tower.TrackBuildingStartParsedTime = SetupNetworking.ServerTimeUtcNow;
		MapMediator map = PlayToNavigation();

		Program.Input("click ENG_towerLondon");
		Program.Input("click OnMainButtonClicked");
		Assert.Equal("MapShopPopupState", State(map));
		// Nothing is paid and the track keeps building; the shop opens in its place.
		Assert.Equal(4, save.PremiumCurrency);
		Assert.Equal(SaveGame.LocationState.BuildingTracks, StateOf("ENG_towerLondon"));
	}

	[Fact]
	public void ATrackWhoseBuildTimeHasPassedIsBuiltAndTheMapOffersTheTrip()
	{
		SaveGame save = BootPastTutorial();
		SaveGame.LocationStatus tower = save.FindLocationStatus("ENG_towerLondon");
		tower.State = SaveGame.LocationState.BuildingTracks;
		tower.TrackBuildingStartParsedTime = SetupNetworking.ServerTimeUtcNow.AddMinutes(-6);
		MapMediator map = PlayToMap();

		// The build finished while the map loaded, with no click or payment.
		Assert.Equal(SaveGame.LocationState.TracksAreBuilt, StateOf("ENG_towerLondon"));
		Assert.Equal(1f, TrackCutOff("ENG_towerLondon"));
		Program.Input("click OnCloseButtonClicked");
		Program.Input("frames 5");
		Assert.Equal(Text("MAP_LetsGoButton"), Label(Find<MapLockedLocationPopup>(), "m_buttonLabel"));
		// Coins untouched at 100: the track built on time, not for coins.
		Assert.Equal(100, save.PremiumCurrency);
	}

	[Fact]
	public void ABorderChallengeWaitsForItsTimerAndTheLastOneOpensTheBorder()
	{
		SaveGame save = BootPastTutorial();
		save.FindLocationStatus("ENG_towerLondon").State = SaveGame.LocationState.FullyUnlocked;
		save.FindLocationStatus("ENG_border").State = SaveGame.LocationState.FullyUnlocked;
		// Three challenges, one already done, so the next one waits on its timer.
		save.InitialiseBorderPointChallengesTask(3);
		save.MarkBorderPointChallengeAsComplete();
		MapMediator map = PlayToNavigation();

		Program.Input("click ENG_border");
		Program.Input("click OnPopupButton01Clicked");
		MapBorderPointChallengeTimerPopup timer = Find<MapBorderPointChallengeTimerPopup>();
		Assert.NotNull(timer);
		// The timer label must show a countdown, not be empty.
		Assert.NotEqual(string.Empty, Label(timer, "m_challengeTimerLabel"));

		// Once the wait has passed, the next challenge is offered.
		save.BorderPointChallengeParsedTimeUTC = SetupNetworking.ServerTimeUtcNow.AddDays(-1);
		Program.Input("frames 2");
		Assert.Null(Find<MapBorderPointChallengeTimerPopup>());
		Assert.NotNull(Find<MapBorderPointChallengePopup>());
		Program.Input("click OnCloseButtonClicked");

		// With every challenge done the border opens.
		save.MarkBorderPointChallengeAsComplete();
		// These two make three of three done, so the next border click offers the completed
		// challenges.
		save.MarkBorderPointChallengeAsComplete();
		Program.Input("click OnCloseButtonClicked");
		Program.Input("click ENG_border");
		Assert.Equal("MapBorderPointChallengesPopupState", State(map));
		Assert.NotNull(Find<MapBorderPointChallengeCompletePopup>());
		Program.Input("click OnPopupButton01Clicked");
		Assert.Equal("MapLocationFullyUnlockedState", State(map));
		Assert.Equal("FRA_entrance", save.CurrentLocationName);
		// The border opened without paying: coins still 100 and France is now current.
		Assert.Equal(100, save.PremiumCurrency);
	}

	[Fact]
	public void OnlineABorderAsksFriendsAndTheLastBorderIsComingSoon()
	{
		using (new StudioServerRun())
		{
			SaveGame save = BootPastTutorial(true);
			// Every listed location fully unlocked, with France then locked again, so the English
			// border is the one still to cross.
			foreach (string name in MapMediator.Locations)
			{
				save.FindLocationStatus(name).State = SaveGame.LocationState.FullyUnlocked;
			}
			save.FindLocationStatus("FRA_entrance").State = SaveGame.LocationState.Locked;
			MapMediator map = PlayToNavigation();

			Program.Input("click ENG_border");
			// Online, the border's second button asks friends; closing that returns to the border
			// popup.
			Program.Input("click OnPopupButton02Clicked");
			Assert.Equal("MapBorderPointAskFriendsPopupState", State(map));
			Assert.NotNull(Find<MapBorderPointAskFriendsPopup>());
			Program.Input("click OnCloseButtonClicked");
			Assert.NotNull(Find<MapUnlockedBorderPointPopup>());
			Program.Input("click OnCloseButtonClicked");

			Program.Input("click ITA_border");
			// The Italian border is shown as coming soon.
			Assert.NotNull(Find<MapComingSoonBorderPointPopup>());
		}
	}
}
