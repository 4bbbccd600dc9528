using System.Linq;
using Belviro.Core;
using HSecrets;
using HSecrets.PowerUps;
using UnityEngine;
using Xunit;

public class HiddenObjectTests
{
	private static SaveGame Save()
	{
		return SingletonManager.Get<SaveGameBehaviour>().Data;
	}

	private static HOSMediator Round()
	{
		return Object.FindObjectOfType<HOSMediator>();
	}

	private static bool IsSwitching()
	{
		return SingletonManager.Get<SceneManager>().IsSwitching();
	}

	private static string Label(string name)
	{
		UILabel label = Object.FindObjectsOfType<UILabel>().LastOrDefault(candidate => candidate.name == name && candidate.gameObject.activeInHierarchy);
		return label != null ? label.text : null;
	}

	private static void Input(params string[] lines)
	{
		foreach (string line in lines)
		{
			Program.Input(line);
		}
	}

	// A new game booted to the title screen, its save game loaded for the test to set up; Play
	// then takes it to the map, which goes on as the save game's progress says.
	private static void BootToTitle()
	{
		World.Fresh();
		Program.Boot();
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt("GameRunCount") == 1, 1000));
	}

	private static void PlayToTheMap()
	{
		Program.Input("click OnPlayClicked");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Map" && !IsSwitching(), 600));
	}

	internal static void WaitForRound(string level)
	{
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == level && Round() != null && Round().IsReady && !IsSwitching(), 600));
	}

	// From the title: a round past the tutorial at the location in the given mode, started as the
	// map's unlocked location popup starts it.
	private static void StartRoundPastTheTutorial(HOSMediator.GameMode mode, string location = "ENG_trainStation")
	{
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.Finished);
		PlayToTheMap();
		LocationHelper.SetCurrentLocation(location);
		SingletonManager.Get<GameState>().GameMode = mode;
		Object.FindObjectOfType<MapMediator>().StartHiddenObjectSceneTransition();
		WaitForRound(location);
	}

	// Finds every item the list shows until the round is over.
	private static void FindAllItems()
	{
		while (Engine.RunUntil(() => Round().GetActiveItemForAutoPlayer() != null, 100))
		{
			Input("click " + ActiveItem());
		}
	}

	internal static void PlayFromTheStartPopup()
	{
		Program.Input("click OnMainButtonClicked");
		Assert.True(Engine.RunUntil(() => Round().IsInPlayingGameState() && Object.FindObjectOfType<HOSRoundAnticipationPopup>() == null, 300));
	}

	// The name of an item to find, once the list shows one.
	internal static string ActiveItem()
	{
		Assert.True(Engine.RunUntil(() => Round().GetActiveItemForAutoPlayer() != null, 200));
		return Round().GetActiveItemForAutoPlayer().name;
	}

	[Fact]
	public void TheTrainStationTutorialRoundTakesThePlayerFromTheUmbrellaThroughTheHintToTheRest()
	{
		BootToTitle();
		PlayToTheMap();
		// The train station's click on the new game's map starts the intro dialogue; its end
		// starts the round.
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.IntroDialogue);
		Program.Input("click OnDialogueSceneFinished");
		WaitForRound("ENG_trainStation");
		Assert.Equal("Ready?", Label("m_messageLabel"));

		PlayFromTheStartPopup();
		Assert.Equal(SaveGame.TutorialState.TrainStationHOSFindFirstItem, TutorialHelper.GetTutorialState());
		Assert.NotNull(Object.FindObjectOfType<HOSTutorialBoxPopup>());
		// Only the umbrella counts, and a miss costs nothing yet.
		Input("click jamjar_1", "click umbrella_1", "frames 60");
		Assert.Equal("150", Label("m_scoreLabel"));
		Assert.Equal(SaveGame.TutorialState.TrainStationHOSHintSystem, TutorialHelper.GetTutorialState());

		// The arrow points at the hint meter; the hinted item is the next to find.
		Assert.NotNull(Object.FindObjectOfType<HOSTutorialArrowPopup>());
		string hinted = ActiveItem();
		Input("click OnHintSystemClicked", "click " + hinted, "frames 60");
		Assert.Equal(SaveGame.TutorialState.TrainStationHOSFindRemainingItemsInfoBox, TutorialHelper.GetTutorialState());

		Input("click OnButtonClicked", "frames 5");
		Assert.Equal(SaveGame.TutorialState.TrainStationHOSFindRemainingItems, TutorialHelper.GetTutorialState());
		Assert.Null(Object.FindObjectOfType<HOSTutorialBoxPopup>());

		// The round ends when its time is up; the tutorial round wins its clue.
		Assert.True(Engine.RunUntil(() => Round().IsInShowingResultsState(), 3000));
		Assert.True(Engine.RunUntil(() => Label("m_cluePercentLabel") != null, 600));
		Assert.Equal(SaveGame.TutorialState.TrainStationCongratulations, TutorialHelper.GetTutorialState());
		Assert.Equal(1, Save().Clues);
	}

	[Fact]
	public void AGameLeftInTheTutorialRoundGoesBackToItFromTheMap()
	{
		BootToTitle();
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.TrainStationHOSHintSystem);
		Program.Input("click OnPlayClicked");
		WaitForRound("ENG_trainStation");
		Assert.Equal(SaveGame.TutorialState.TrainStationHOSStarted, TutorialHelper.GetTutorialState());
		Assert.Equal("Ready?", Label("m_messageLabel"));

		// The round starts from its first step again, and the back key leaves it the same way.
		PlayFromTheStartPopup();
		Assert.Equal("umbrella_1", ActiveItem());
		Input("key Escape", "frames 1", "click OnButton01Clicked");
		WaitForRound("ENG_trainStation");
		Assert.Equal(SaveGame.TutorialState.TrainStationHOSStarted, TutorialHelper.GetTutorialState());
	}

	[Fact]
	public void TheBankVaultTutorialRoundForcesItsFirstItemsAndHoldsTheTimeUntilItsBoxIsClosed()
	{
		BootToTitle();
		// The tracks to the bank are built, and its intro dialogue ends with the arrow on its
		// unlocked location popup's play button.
		Save().FindLocationStatus("ENG_bankVault").State = SaveGame.LocationState.FullyUnlocked;
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.BuildingTracksToBank);
		PlayToTheMap();
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.BankVaultIntroDialogue);
		Program.Input("click OnDialogueSceneFinished");
		Assert.NotNull(Object.FindObjectOfType<MapUnlockedLocationPopup>());
		Assert.NotNull(Object.FindObjectOfType<HOSTutorialArrowPopup>());
		Input("click OnPopupMainButtonClicked");
		Assert.Equal(SaveGame.TutorialState.BankVaultHOS1_Started, TutorialHelper.GetTutorialState());
		WaitForRound("ENG_bankVault");

		PlayFromTheStartPopup();
		Assert.Equal("magnifyingglass_1", ActiveItem());
		Assert.NotNull(Object.FindObjectOfType<HOSTutorialBoxPopup>());
		string time = Label("m_timeLabel");
		Input("frames 60");
		Assert.Equal(time, Label("m_timeLabel"));

		Input("click OnButtonClicked", "frames 60");
		Assert.Equal(SaveGame.TutorialState.NeedMoreCluesDialogueArrow, TutorialHelper.GetTutorialState());
		Assert.NotEqual(time, Label("m_timeLabel"));
	}

	[Fact]
	public void TheBankVaultTutorialRoundLeftBeforeItsBoxIsClosedGoesBackToItsPlayArrow()
	{
		BootToTitle();
		Save().FindLocationStatus("ENG_bankVault").State = SaveGame.LocationState.FullyUnlocked;
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.BankVaultPlayArrow1);
		PlayToTheMap();
		Input("click OnPopupMainButtonClicked");
		WaitForRound("ENG_bankVault");
		PlayFromTheStartPopup();
		Assert.NotNull(Object.FindObjectOfType<HOSTutorialBoxPopup>());

		Input("key Escape", "frames 1", "click OnButton01Clicked");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Map" && !IsSwitching() && Object.FindObjectOfType<MapUnlockedLocationPopup>() != null, 600));
		Assert.Equal(SaveGame.TutorialState.BankVaultPlayArrow1, TutorialHelper.GetTutorialState());
		Assert.NotNull(Object.FindObjectOfType<HOSTutorialArrowPopup>());
	}

	[Fact]
	public void ARoundFromTheMapSpendsEnergyScoresItsItemsAndGoesBackToTheMap()
	{
		BootToTitle();
		int energy = Save().Energy;
		StartRoundPastTheTutorial(HOSMediator.GameMode.Combo);
		Assert.Equal(energy - 10, Save().Energy);
		Assert.Equal("Train Station", Label("m_titleLabel"));

		PlayFromTheStartPopup();
		Assert.Equal("2:00", Label("m_timeLabel"));
		// Each find scores the base score and the combo score times the multiplier so far.
		Input("click " + ActiveItem(), "frames 40");
		Assert.Equal("150", Label("m_scoreLabel"));
		Input("click " + ActiveItem(), "frames 40");
		Assert.Equal("350", Label("m_scoreLabel"));

		// The Blue Toad hides in each location until found: he scores nothing but a combo step.
		Input("click toadlogo", "frames 10");
		Assert.True(Save().FindLocationStatus("ENG_trainStation").HasCompletedBlueToadChallenge);
		Assert.Equal("350", Label("m_scoreLabel"));

		// The fifth find (the toad counts) brings the narrator's first line.
		for (int find = 4; find <= 5; find++)
		{
			Input("click " + ActiveItem());
		}
		Assert.True(Engine.RunUntil(() => Label("m_narratorLabel") == "Good start!", 60));

		// Every item found ends the round with a clean sweep, then the results.
		FindAllItems();
		Assert.True(Engine.RunUntil(() => Round().IsInShowingResultsState() && Label("m_cluePercentLabel") != null, 1200));
		Assert.True(Save().FindLocationStatus("ENG_trainStation").HasAchievedCleanSweep);
		Assert.True(Save().FindLocationStatus("ENG_trainStation").HighScore > 350);
		Assert.NotNull(Object.FindObjectOfType<HOSScorePanel>());

		Input("click OnSkipButtonPressed");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Map" && !IsSwitching(), 600));
	}

	[Fact]
	public void AWrongClickCostsTheModesPenaltyAndTheRoundEndsWhenItsTimeRunsOut()
	{
		BootToTitle();
		StartRoundPastTheTutorial(HOSMediator.GameMode.Combo);
		PlayFromTheStartPopup();
		float before = Round().GetRoundTimer().GetRoundTimeFloat(Round());
		Input("click Background");
		Assert.InRange(Round().GetRoundTimer().GetRoundTimeFloat(Round()), before - 2.1f, before - 1.9f);

		Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<HOSRoundOverPopup>() != null, 4000));
		Assert.Equal("0:00", Label("m_timeLabel"));
		Assert.True(Engine.RunUntil(() => Round().IsInShowingResultsState(), 600));
		Assert.False(Save().FindLocationStatus("ENG_trainStation").HasAchievedCleanSweep);
	}

	[Fact]
	public void PowerUpsChosenBeforeTheRoundComeFromTheSaveGamesStockAndWorkInTheRound()
	{
		BootToTitle();
		// Power-ups come once the tower of London is open and their intro has been seen.
		Save().FindLocationStatus("ENG_towerLondon").State = SaveGame.LocationState.FullyUnlocked;
		Save().ShouldShowPowerUpIntro = false;
		int stock = Save().GetNumberOfPowerUpsAvaliable(PowerUpType.TimeFreeze);
		Assert.True(stock > 0);
		StartRoundPastTheTutorial(HOSMediator.GameMode.Combo);
		Assert.NotNull(Object.FindObjectOfType<PowerUpSelectionPopup>());

		// The list's first slot is the time freeze; chosen, it takes a marble, and play starts
		// the round without the ready popup.
		Input("click OnClicked PowerUpSlot1", "click OnMainButtonClicked");
		Assert.Equal(stock - 1, Save().GetNumberOfPowerUpsAvaliable(PowerUpType.TimeFreeze));
		Assert.True(Engine.RunUntil(() => Round().IsInPlayingGameState(), 300));

		// Its button at the first locator starts it with the round (and hides): the round timer
		// stands still while it lasts, then runs.
		Assert.NotNull(GameObject.Find("PowerUp1").GetComponentsInChildren<HOSPowerUpButton>(true).SingleOrDefault());
		Assert.True(Round().IsTimeFreezeActive());
		Input("frames 60");
		Assert.Equal("2:00", Label("m_timeLabel"));
		Assert.True(Engine.RunUntil(() => !Round().IsTimeFreezeActive(), 400));
		Input("frames 60");
		Assert.NotEqual("2:00", Label("m_timeLabel"));
	}

	[Fact]
	public void ReplayFromTheScorePanelAtAFullyCluedLocationOffersTheGameModesAndPlaysTheChosenOne()
	{
		BootToTitle();
		Save().FindLocationStatus("ENG_trainStation").CluesEarnt = 5f;
		int energy = Save().Energy;
		StartRoundPastTheTutorial(HOSMediator.GameMode.Combo);
		PlayFromTheStartPopup();
		Assert.True(Engine.RunUntil(() => Round().IsInShowingResultsState(), 5000));

		Input("frames 300", "click OnReplayButtonPressed");
		Assert.NotNull(Object.FindObjectOfType<GameModePopup>());
		// The second button is the chain reaction mode, with its item timer and wheel.
		Input("click OnPopupButton02Clicked");
		Assert.Equal(HOSMediator.GameMode.ChainReaction, SingletonManager.Get<GameState>().GameMode);
		Assert.True(Engine.RunUntil(() => Round() != null && Round().IsReady && !IsSwitching() && Application.loadedLevelName == "HOS_BaseScene", 600));
		Assert.Equal(energy - 20, Save().Energy);
		Assert.NotNull(Object.FindObjectOfType<HOSItemTimer>());
		Assert.NotNull(Object.FindObjectOfType<HOSChainReactionWheel>());
	}

	[Fact]
	public void AClueThatNeedsAChallengeShowsItBeforeTheRoundAndIsWonByReachingItsTarget()
	{
		BootToTitle();
		// The bank vault's first clue is nearly won: its last piece takes the challenge of finding
		// 20 items.
		SaveGame.LocationStatus bank = Save().FindLocationStatus("ENG_bankVault");
		bank.State = SaveGame.LocationState.FullyUnlocked;
		bank.CluesEarnt = 0.995f;
		StartRoundPastTheTutorial(HOSMediator.GameMode.Combo, "ENG_bankVault");
		if (Object.FindObjectOfType<HOSTutorialBoxPopup>() != null)
		{
			Input("click OnButtonClicked");
		}
		Assert.NotNull(Object.FindObjectOfType<CluePieceChallengePopup>());
		Assert.True(ChallengeHelper.IsAttemptingCluePieceChallenge());

		Input("click OnButtonClicked");
		Assert.Null(Object.FindObjectOfType<CluePieceChallengePopup>());
		Assert.NotNull(Object.FindObjectOfType<HOSRoundStartPopup>());

		PlayFromTheStartPopup();
		FindAllItems();
		Assert.True(Engine.RunUntil(() => Round().IsInShowingResultsState(), 1200));
		Assert.Equal(1f, bank.CluesEarnt, 3);
		Assert.Equal(1, Save().Clues);
		Assert.False(ChallengeHelper.IsAttemptingCluePieceChallenge());
	}

	[Fact]
	public void TheCluePiecesPromptAtTheBankSendsThePlayerToARoundAtTheTrainStation()
	{
		BootToTitle();
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.Finished);
		Save().FindLocationStatus("ENG_bankVault").State = SaveGame.LocationState.FullyUnlocked;
		Save().FindLocationStatus("ENG_bankVault").CluesEarnt = 2.5f;
		Save().FindLocationStatus("ENG_trainStation").CluesEarnt = 1.5f;
		PlayToTheMap();
		Input("click OnCloseButtonClicked");

		Object.FindObjectOfType<MapMediator>().OnLocationClicked("ENG_bankVault");
		Assert.NotNull(Object.FindObjectOfType<CluePiecesPromptPopup>());
		Input("click OnPopupButton01Clicked");
		Assert.Null(Object.FindObjectOfType<CluePiecesPromptPopup>());
		Assert.Equal("ENG_trainStation", LocationHelper.GetCurrentLocationName());
		Assert.NotNull(Object.FindObjectOfType<MapUnlockedLocationPopup>());

		Input("click OnMainButtonClicked");
		WaitForRound("ENG_trainStation");
		Assert.Equal(HOSMediator.GameMode.ChainReaction, SingletonManager.Get<GameState>().GameMode);
	}

	[Fact]
	public void InChainReactionFoundItemsScoreOnlyWhenTheItemTimerEndsTheChain()
	{
		BootToTitle();
		StartRoundPastTheTutorial(HOSMediator.GameMode.ChainReaction);
		PlayFromTheStartPopup();
		string log = World.Log(() =>
		{
			for (int find = 1; find <= 5; find++)
			{
				Input("click " + ActiveItem());
			}
			Assert.Equal("0", Label("m_scoreLabel"));

			// The item timer runs from the first find; its end sets the chain off, and each item
			// in it scores with the chain's multiplier: 5 x (100 + 50 x 5).
			Assert.True(Engine.RunUntil(() => Label("m_scoreLabel") != "0", 600));
			Input("frames 120");
			Assert.Equal("1,750", Label("m_scoreLabel"));
			Assert.True(Engine.RunUntil(() => Round().IsInShowingResultsState(), 4000));
		});
		// Each found item and its score label has its own marker from the round's pools.
		Assert.DoesNotContain("no spare objects", log);
	}

	[Fact]
	public void ABorderChallengeRoundPlaysItsChallengesLocationAndAWinCountsAtTheBorder()
	{
		BootToTitle();
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.Finished);
		foreach (string location in new[] { "ENG_bankVault", "ENG_towerLondon", "ENG_border" })
		{
			Save().FindLocationStatus(location).State = SaveGame.LocationState.FullyUnlocked;
		}
		Save().ShouldShowPowerUpIntro = false;
		PlayToTheMap();
		Input("click OnCloseButtonClicked", "click ENG_border", "click OnPopupButton01Clicked", "click OnPlayButtonClicked");

		// The first challenge: 20 items in 90 seconds at the train station.
		WaitForRound("ENG_trainStation");
		Assert.NotNull(Object.FindObjectOfType<CluePieceChallengePopup>());
		Input("click OnButtonClicked");
		PlayFromTheStartPopup();
		Assert.Equal("1:30", Label("m_timeLabel"));
		FindAllItems();
		Assert.True(Engine.RunUntil(() => Round().IsInShowingResultsState(), 1200));
		Assert.Equal(1, Save().BorderPointChallengesCompleted);
		Assert.Equal(0f, Save().FindLocationStatus("ENG_border").CluesEarnt);
	}

	[Fact]
	public void TheBackKeyInARoundAsksFirstAndItsFirstButtonLeavesForTheMap()
	{
		BootToTitle();
		StartRoundPastTheTutorial(HOSMediator.GameMode.Combo);
		PlayFromTheStartPopup();
		Input("key Escape", "frames 1");
		Assert.NotNull(Object.FindObjectOfType<SettingsMenuConfirmationPopup>());
		Assert.Equal(0f, Time.timeScale);

		Input("click OnButton01Clicked");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Map" && !IsSwitching(), 600));
	}
}
