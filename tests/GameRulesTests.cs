/*
 * Checks the game's static rule helpers and its hidden-object combo and score components against a
 * booted game and its shipped data. Boot resets the world, boots, waits until the save and
 * GameState singletons are ready, and returns the live save data. Tests edit that data directly,
 * and the helpers then read the changes. UnlockUpTo walks the location statuses in the order
 * GetLocationStatuses returns them, and Mediator stores the game mode in GameState before building
 * a HOS mediator. Expected numbers such as costs, build times and challenge counts come from the
 * game data, so changing that data changes these tests.
 */
using System;
using Belviro;
using Belviro.Core;
using Belviro.Network.Analytics;
using HSecrets;
using UnityEngine;
using Xunit;

// The game's own rules in its static helpers and hidden-object HUD, on the booted services and
// the shipped game data (route ENG_trainStation, ENG_bankVault ... ITA_border).
public class GameRulesTests
{
	private static SaveGame Boot()
	{
		World.Fresh();
		Program.Boot();
		// Both singletons must be ready, because the helpers under test read the save through
		// SaveGameBehaviour and read the round state through GameState.
		Assert.True(Engine.RunUntil(() => SingletonManager.IsReady<SaveGameBehaviour>() && SingletonManager.IsReady<GameState>(), 600));
		return SingletonManager.Get<SaveGameBehaviour>().Data;
	}

	private static void UnlockUpTo(SaveGame save, string lastUnlocked)
	{
		foreach (SaveGame.LocationStatus status in save.GetLocationStatuses())
		{
			// Each status is marked before the name is compared, so the named location is itself
			// unlocked. The return stops the walk there; a name that is never found unlocks every
			// location. For example, "ENG_border" unlocks the English route and leaves
			// FRA_entrance as the next locked location.
			status.State = SaveGame.LocationState.FullyUnlocked;
			if (status.Name == lastUnlocked)
			{
				return;
			}
		}
	}

	private static HOSMediator Mediator(HOSMediator.GameMode mode)
	{
		SingletonManager.Get<GameState>().GameMode = mode;
		HOSMediator mediator = null;
		// The lambda assigns mediator while BuildScene builds the scene; if the lambda never ran,
		// this would return null.
		Engine.BuildScene(() => mediator = new GameObject("HOS").AddComponent<HOSMediator>());
		return mediator;
	}

	private static HOSItem Item(int comboBoost)
	{
		HOSItem item = new GameObject("item").AddComponent<HOSItem>();
		// The boost is what IncreaseComboMultiplier adds, so Item(3) takes a multiplier of 1 to 4.
		item.SetComboBoost(comboBoost);
		return item;
	}

	[Fact]
	public void LocationRulesFollowTheRouteOrder()
	{
		SaveGame save = Boot();
		Assert.Equal("ITA", LocationHelper.GetCountryIdentifier("ITA_border"));
		// The test expects the two-letter "IT" to throw ArgumentOutOfRangeException rather than
		// return a shorter prefix.
		Assert.Throws<ArgumentOutOfRangeException>(() => LocationHelper.GetCountryIdentifier("IT"));
		Assert.True(LocationHelper.IsLocationBorderPoint("ENG_border"));
		Assert.False(LocationHelper.IsLocationBorderPoint("FRA_entrance"));   // flagged, but no "border" in the name

		// On a fresh save the bank vault is the first locked location, and it is not an entrance.
		Assert.Equal("ENG_bankVault", LocationHelper.GetNextLockedLocationName());
		Assert.False(LocationHelper.IsLockedLocationAnEntranceLocation());
		UnlockUpTo(save, "ENG_border");
		Assert.Equal("FRA_entrance", LocationHelper.GetNextLockedLocationName());
		Assert.True(LocationHelper.IsLockedLocationAnEntranceLocation());
		LocationHelper.GetLocationStatus("FRA_entrance").State = SaveGame.LocationState.TracksAreBuilt;
		// Track building is expected to report complete only toward a location that is not an
		// entrance, even when its tracks are built.
		Assert.False(LocationHelper.TrainTrackToNextLocationIsComplete());   // entrances never report complete track

		LocationHelper.SetCurrentLocation("ITA_border");
		Assert.True(LocationHelper.IsAtLastLocation());
		// An unknown name gives null rather than throwing.
		Assert.Null(LocationHelper.GetLocationStatus("NOWHERE"));
	}

	[Fact]
	public void CurrencyChecksAgainstTheNextLocationAndTheHOSRewards()
	{
		SaveGame save = Boot();
		InGameCurrencyHelper.IncreaseCluesFromHOS(0.5f);
		Assert.Equal(0, InGameCurrencyHelper.GetCurrentNumberOfClues());   // half a clue is not a clue yet
		InGameCurrencyHelper.IncreaseCluesFromHOS(2.5f);
		// Fractions accumulate across calls: 0.5 + 2.5 = 3.0, which gives 3 whole clues.
		Assert.Equal(3, InGameCurrencyHelper.GetCurrentNumberOfClues());
		// The clues earned in the round are counted as well, for the round's results.
		Assert.Equal(3, SingletonManager.Get<GameState>().CluesEarntDuringHiddenObjectScene);
		Assert.True(InGameCurrencyHelper.PlayerHasEnoughCluesToUnlockNextLocation());   // ENG_bankVault needs 1
		InGameCurrencyHelper.DecreaseClues(3);
		Assert.False(InGameCurrencyHelper.PlayerHasEnoughCluesToUnlockNextLocation());

		save.Clues = 1000;
		UnlockUpTo(save, "ENG_border");
		// With 1000 clues the check still fails, because unlocking an entrance is not paid for in
		// clues.
		Assert.False(InGameCurrencyHelper.PlayerHasEnoughCluesToUnlockNextLocation());   // an entrance is next
		UnlockUpTo(save, "ITA_border");
		Assert.False(InGameCurrencyHelper.PlayerHasEnoughCluesToUnlockNextLocation());   // nothing is next

		int premium = save.PremiumCurrency;
		InGameCurrencyHelper.IncreasePremiumCurrencyFromHOS(0);
		InGameCurrencyHelper.IncreasePremiumCurrencyFromHOS(5);
		InGameCurrencyHelper.IncreasePremiumCurrency(7);
		// 0 + 5 + 7 = 12 in total, but only the two FromHOS calls add to the round's count, which
		// gives 5.
		Assert.Equal(premium + 12, save.PremiumCurrency);
		Assert.Equal(5, SingletonManager.Get<GameState>().PGCEarntDuringHiddenObjectScene);

		Assert.True(InGameCurrencyHelper.PlayerHasEnoughEnergyToPlayLevel());
		// This leaves 9 energy, one short of the 10 a location costs.
		InGameCurrencyHelper.DecreaseEnergy(save.Energy - 9);
		Assert.False(InGameCurrencyHelper.PlayerHasEnoughEnergyToPlayLevel());   // a location costs 10
	}

	[Fact]
	public void FinishingTrackEarlyCostsTheRemainingShareRoundedUpAndAtLeastOne()
	{
		Boot();
		LocationHelper.SetCurrentLocation("ENG_bankVault");   // 300 s to build, 5 to finish at once
		SaveGame.LocationStatus status = LocationHelper.GetCurrentLocationStatus();

		status.TrackBuildingStartParsedTime = SetupNetworking.ServerTimeUtcNow.AddSeconds(-225);
		// The start was 225 of 300 seconds ago, so 75 seconds are left, a share of 0.25; 5 × 0.25
		// = 1.25, which rounds up to 2.
		Assert.Equal(2, InGameCurrencyHelper.GetPGCNeededToCompleteTrackBuilding());   // 5 * 0.25 = 1.25
		Assert.Equal(75, TrackBuildingHelper.GetTrackBuildingSecondsLeftInt("ENG_bankVault"));

		status.TrackBuildingStartParsedTime = SetupNetworking.ServerTimeUtcNow.AddSeconds(-400);
		// After 400 seconds the build is past its end: the ratio is the share still to go, so it
		// reads 0 and the time string reads zero, yet finishing still costs the minimum of 1.
		Assert.Equal(0f, TrackBuildingHelper.GetTrackBuildingRatio("ENG_bankVault"));
		Assert.Equal("00:00:00", TrackBuildingHelper.GetTrackBuildingTimeString());
		Assert.Equal(1, InGameCurrencyHelper.GetPGCNeededToCompleteTrackBuilding());

		// A start ahead of server time is brought back to now: the whole build is still to go.
		status.TrackBuildingStartParsedTime = SetupNetworking.ServerTimeUtcNow.AddHours(1);
		Assert.Equal(5, InGameCurrencyHelper.GetPGCNeededToCompleteTrackBuilding());
		// The start is moved, not just ignored: after the call it is no later than server time.
		Assert.True(status.TrackBuildingStartParsedTime <= SetupNetworking.ServerTimeUtcNow);
	}

	[Fact]
	public void BorderChallengesWaitBetweenRunsUntilAllAreDone()
	{
		SaveGame save = Boot();
		UnlockUpTo(save, "ENG_border");
		// A null telemetry argument is accepted, and before initialisation the task reads as not
		// done.
		Assert.False(BorderPointHelper.HasBorderPointChallengesTaskBeenCompleted(null));   // not initialised
		Assert.False(BorderPointHelper.IsBorderPointChallengeWaitingForTimer());

		BorderPointHelper.InitialiseBorderPointChallengesTask();
		Assert.Equal(3, BorderPointHelper.GetTotalNumberOfBorderPointChallenges());
		Assert.True(BorderPointHelper.IsOnFirstBorderPointChallenge());
		Assert.False(BorderPointHelper.IsBorderPointChallengeWaitingForTimer());
		Assert.Equal("ENG_trainStation", BorderPointHelper.GetBorderPointChallengeLocationName());
		Assert.Equal(10, BorderPointHelper.GetEnergyCostForBorderPointChallenge());

		BorderPointHelper.MarkBorderPointChallengeAsComplete();
		Assert.True(BorderPointHelper.IsBorderPointChallengeWaitingForTimer());
		// The range allows one second of drift between marking the challenge and reading the time
		// left.
		Assert.InRange(BorderPointHelper.GetBorderPointChallengeTimeLeftInt(), 86399, 86400);   // a day's wait
		Assert.Equal(SettingData.RegularChallengeType.Score, BorderPointHelper.GetBorderPointChallengeType());   // the second one

		SingletonManager.Get<GameState>().DEBUG_SkipNextBorderChallengeWait = true;
		// The debug flag makes the time left read 0, but the challenge still reports waiting for
		// its timer.
		Assert.Equal(0, BorderPointHelper.GetBorderPointChallengeTimeLeftInt());   // skipped once
		Assert.True(BorderPointHelper.IsBorderPointChallengeWaitingForTimer());

		BorderPointHelper.MarkBorderPointChallengeAsComplete();
		BorderPointHelper.MarkBorderPointChallengeAsComplete();
		TelemetryParams parameters = new TelemetryParams();
		// Two more completions make 3 of 3; the passed parameters then receive a CompletedCount
		// entry.
		Assert.True(BorderPointHelper.HasBorderPointChallengesTaskBeenCompleted(parameters));
		Assert.Contains("BorderPointChallenges.CompletedCount", parameters.ToString());

		Assert.False(BorderPointHelper.HasAskFriendsTaskBeenCompleted(null));   // 3 friends needed, none help
	}

	[Theory]
	[InlineData("ENG_border", "MAP_BorderCountry_France")]
	[InlineData("BRA_border", "")]
	public void NextCountryFollowsTheRoute(string location, string key)
	{
		Boot();
		LocationHelper.SetCurrentLocation(location);
		Assert.Equal(key, BorderPointHelper.GetNextCountryTextKey());
	}

	[Fact]
	public void CluePieceChallengeIsPendingOnlyNearAWholeClue()
	{
		SaveGame save = Boot();
		SaveGame.LocationStatus status = save.GetCurrentLocationStatus();
		status.CluesEarnt = 3f;   // exact whole number: fraction 0
		Assert.False(ChallengeHelper.IsCluePieceChallengePendingAtCurrentLocation());
		status.CluesEarnt = 2.995f;   // 0.995 counts as a whole clue
		// Only the fraction matters: 3.0 has a fraction of 0, while 2.995 has a fraction of 0.995,
		// which is close enough to a whole clue to make its last piece a challenge.
		Assert.True(ChallengeHelper.IsCluePieceChallengePendingAtCurrentLocation());
		// The pending check sets the attempting flag on the status as a side effect.
		Assert.True(status.IsAttemptingCluePieceChallenge);
		Assert.Equal(SettingData.RegularChallengeType.Multiplier, ChallengeHelper.GetCluePieceChallengeType());
		Assert.Equal(3, ChallengeHelper.GetCluePieceChallengeTarget());

		// Another kind of challenge hides the stored flag.
		SingletonManager.Get<GameState>().SetHOSChallengeType(GameState.HOSChallengeType.BorderPointChallenge);
		// Any HOS challenge type other than None makes the check read false, even though the
		// stored flag is still set.
		Assert.False(ChallengeHelper.IsCluePieceChallengePendingAtCurrentLocation());
		SingletonManager.Get<GameState>().SetHOSChallengeType(GameState.HOSChallengeType.None);
		ChallengeHelper.ClearCluePieceChallengeFlag();
		Assert.False(status.IsAttemptingCluePieceChallenge);
	}

	[Fact]
	public void ModeTutorialsRunOnlyAfterTheMainOneAndInTheirMode()
	{
		Boot();
		GameState gameState = SingletonManager.Get<GameState>();
		gameState.GameMode = HOSMediator.GameMode.Selection;
		// Both conditions are needed: the main tutorial must be finished, and GameMode must be the
		// tutorial's mode.
		Assert.False(TutorialHelper.IsInSelectionModeTutorial());   // main tutorial not finished
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.Finished);
		Assert.True(TutorialHelper.IsTutorialFinished());
		Assert.True(TutorialHelper.IsInSelectionModeTutorial());
		Assert.False(TutorialHelper.IsInCascadeModeTutorial());   // wrong mode
		// Finishing the selection-mode tutorial in the save ends it, even while still in that
		// mode.
		SingletonManager.Get<SaveGameBehaviour>().Data.SetSelectionModeTutorialState(SaveGame.SelectionModeTutorialState.Finished);
		Assert.False(TutorialHelper.IsInSelectionModeTutorial());
	}

	[Fact]
	public void ComboStaysBetweenTheModesStartAndLimitAndKeepsItsBest()
	{
		Boot();
		HOSMediator mediator = Mediator(HOSMediator.GameMode.Selection);
		HOSComboBarLogic combo = new HOSComboBarLogic();
		combo.Reset(mediator);
		Assert.Equal(1, combo.GetComboMultiplier());
		combo.IncreaseComboMultiplier(mediator, Item(3));
		Assert.Equal(4, combo.GetComboMultiplier());
		combo.DecreaseComboMultiplier(mediator, 10);
		// 4 − 10 would go below the start, so the multiplier is held at 1; the best value of 4 is
		// kept apart from it.
		Assert.Equal(1, combo.GetComboMultiplier());   // never below the start
		Assert.Equal(4, combo.GetHighestComboMultiplier());
		// With a combo time of 0 the bar reads full (1) rather than dividing by zero.
		Assert.Equal(1f, combo.GetNormalisedComboTimer(0f));   // no combo time: a full bar

		// The mode is changed on the same mediator after it was built, and the next call honours
		// it, so the combo logic reads the current GameState mode.
		SingletonManager.Get<GameState>().GameMode = HOSMediator.GameMode.Cascade;   // no combo allowed
		combo.IncreaseComboMultiplier(mediator, Item(2));
		Assert.Equal(0, combo.GetComboMultiplier());
		Assert.Equal(4, combo.GetHighestComboMultiplier());
	}

	[Fact]
	public void ScoreTotalAddsTheTimeBonusAndRaisesOnlyABetterHighScore()
	{
		SaveGame save = Boot();
		HOSMediator mediator = Mediator(HOSMediator.GameMode.Combo);
		HOSScoreDisplay score = null;
		Engine.BuildScene(() => score = new GameObject("Score").AddComponent<HOSScoreDisplay>());
		score.GiveListCompletionReward(mediator, 12000);
		score.IncreaseTimeBonus(mediator, 500);
		// The reward and the time bonus add up: 12000 + 500 = 12500.
		Assert.Equal(12500, score.GetTotalScore());
		score.UpdateVisualState(mediator);
		// The label groups thousands with a comma, while the save's high score is raised to the
		// new total.
		Assert.Equal("12,500", score.GetComponentInChildren<UILabel>().text);
		Assert.Equal(12500, save.GetHighScore());

		score.Reset(mediator);
		score.GiveListCompletionReward(mediator, 300);
		// Reset clears the round's score, but the high score only rises: 300 leaves 12500 in
		// place.
		Assert.Equal(12500, score.GetHighScore());   // a worse round keeps the old high score
		score.UpdateVisualState(mediator);
		Assert.Equal("300", score.GetComponentInChildren<UILabel>().text);
	}
}
