/*
 * Drives the game end to end to check its dialogue scenes, using only input lines, frame runs and
 * reads of live objects. BootToMap resets the static world, boots, optionally edits the save on
 * the title screen and plays to the map; each test then clicks a location and steps through lines
 * with NextLine and Choose. The helpers and the tests share the engine's single world, so every
 * test starts with BootToMap. Each wait gets a bound as its second argument, and its result is
 * asserted, so a scene that never arrives fails the test instead of hanging. Data reads the
 * mediator's private field by reflection, so renaming m_dialogueSceneData breaks every test that
 * reads the scene data.
 */
using System;
using System.Linq;
using System.Reflection;
using Belviro.Core;
using HSecrets;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class DialogueTests
{
	// Boots to the title, lets the test shape the save game, then plays to the map.
	private static void BootToMap(Action<SaveGame> progress)
	{
		// Must come before Program.Boot: it points persistent data at a new temp folder and clears
		// the engine, the singletons and the player prefs, so nothing from an earlier test carries
		// over.
		World.Fresh();
		Program.Boot();
		// A run count of 1 is the test's sign that a new game has booted to the title screen.
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt("GameRunCount") == 1, 1000));
		if (progress != null)
		{
			// The callback edits the live save data before Play is clicked, so the map opens on
			// the changed progress.
			progress(SingletonManager.Get<SaveGameBehaviour>().Data);
			// This pref is set only for tests that shape the save; BootToMap(null) leaves it
			// unset, as a new game has it.
			UnityEngine.PlayerPrefs.SetString("MapWelcomeScreenDisplayedForVersion", "1.0.0");
		}
		Program.Input("click OnPlayClicked");
		// IsIn is used rather than the level name alone, because the name can already match while
		// the scene manager is still switching.
		Assert.True(Engine.RunUntil(() => IsIn("Map"), 600));
	}

	// The scene has loaded and the switch to it has ended.
	private static bool IsIn(string scene)
	{
		return Application.loadedLevelName == scene && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching();
	}

	private static SaveGame Save()
	{
		return SingletonManager.Get<SaveGameBehaviour>().Data;
	}

	private static DialogueSceneMediator Dialogue()
	{
		return Object.FindObjectOfType<DialogueSceneMediator>();
	}

	private static DialogueSceneData Data()
	{
		// Reads the mediator's private m_dialogueSceneData field by reflection. This throws if no
		// DialogueSceneMediator exists, so callers check Dialogue() != null first when the scene
		// may not be up yet.
		return (DialogueSceneData)typeof(DialogueSceneMediator).GetField("m_dialogueSceneData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Dialogue());
	}

	private static bool IsActive(string name)
	{
		// Here, being found by name counts as being shown; the tests expect buttons that the
		// dialogue hides to be absent from Find.
		return GameObject.Find(name) != null;
	}

	// Waits for the line to be shown in full, then taps on.
	private static void NextLine()
	{
		// The click is sent only after the whole line is shown and the next button exists; sent
		// earlier, it would not match the state the test expects.
		Assert.True(Engine.RunUntil(() => Data().IsAllOfLineShown() && IsActive("ButtonNextLine"), 300));
		Program.Input("click OnButtonNextLineClicked");
	}

	private static void Choose(string option)
	{
		// The letter builds both the button's name (ButtonOptionA) and its handler
		// (OnButtonOptionAClicked).
		Assert.True(Engine.RunUntil(() => Data().IsAllOfLineShown() && IsActive("ButtonOption" + option), 300));
		Program.Input("click OnButtonOption" + option + "Clicked");
	}

	// The scene data's three lines: the first, the player's choice, the reply; then the last tap.
	private static void PlayThrough(string option)
	{
		// Line index 0 goes to 1 here, the choice at 1 goes straight to the reply at 2, and the
		// last tap ends the scene.
		NextLine();
		Choose(option);
		Assert.Equal(2, Data().CurrentLineIndex);
		NextLine();
	}

	[Fact]
	public void ANewGamesTrainStationPlaysTheIntroOverTheMapLineByLineThenTheTutorialMovesOn()
	{
		BootToMap(null);

		Program.Input("click ENG_trainStation");
		Assert.True(Engine.RunUntil(() => Dialogue() != null && Data().IsAllOfLineShown(), 300));
		Assert.Equal("Map", Application.loadedLevelName);
		Assert.Equal("Tutorial_Intro", Data().SceneIdentifier);
		// Sorting by enum value makes the order of the child components irrelevant; the expected
		// array is written in that sorted order.
		Assert.Equal(new[] { CharacterIdentifier.Player, CharacterIdentifier.Dakota }, Dialogue().GetComponentsInChildren<DialogueSceneCharacterData>().Select(character => character.CharacterIdentifier).OrderBy(id => id).ToArray());
		Assert.Equal(SaveGame.TutorialState.IntroDialogue, Save().CurrentTutorialState);

		NextLine();
		Assert.Equal(1, Data().CurrentLineIndex);
		Assert.True(IsActive("ButtonOptionA") && IsActive("ButtonOptionB"));
		Assert.False(IsActive("ButtonNextLine"));

		Choose("A");
		Assert.False(Data().ChoseOptionB);
		NextLine();

		// The scene ends: it is removed from the map and the tutorial goes on to its first round.
		Assert.Null(GameObject.Find("DialogueScene"));
		// After the intro, the tutorial state moves on from IntroDialogue to the first
		// hidden-object round.
		Assert.Equal(SaveGame.TutorialState.TrainStationHOSStarted, Save().CurrentTutorialState);
	}

	[Fact]
	public void BackInADialogueSceneOfItsOwnAsksFirstAndLeavingReturnsToTheMapsArrow()
	{
		// From this tutorial state the train station's scene loads as its own level
		// (Tutorial_TrainStation_SC01) instead of playing over the map.
		BootToMap(save => save.SetTutorialState(SaveGame.TutorialState.TrainStationCongratulationsArrow));
		Program.Input("click ENG_trainStation");
		Assert.True(Engine.RunUntil(() => IsIn("Tutorial_TrainStation_SC01") && Dialogue() != null && Data().IsAllOfLineShown(), 600));

		Program.Input("key Escape");
		Assert.NotNull(Object.FindObjectOfType<SettingsMenuConfirmationPopup>());
		// The confirmation popup pauses the game with timeScale 0; its second button closes it and
		// restores 1.
		Assert.Equal(0f, Time.timeScale);
		Program.Input("click OnButton02Clicked");
		Assert.Null(Object.FindObjectOfType<SettingsMenuConfirmationPopup>());
		Assert.Equal(1f, Time.timeScale);

		Program.Input("key Escape");
		// The first button leaves. The tutorial state is unchanged because the scene never
		// finished, and the map is back in its navigation state.
		Program.Input("click OnButton01Clicked");
		Assert.True(Engine.RunUntil(() => IsIn("Map"), 600));
		Assert.Equal(SaveGame.TutorialState.TrainStationCongratulationsArrow, Save().CurrentTutorialState);
		Assert.True(Object.FindObjectOfType<MapMediator>().IsInNavigationState());
	}

	[Fact]
	public void ADialogueSceneOfItsOwnEndsBackOnTheMapWhereTheTutorialMovesOn()
	{
		BootToMap(save => save.SetTutorialState(SaveGame.TutorialState.TrainStationCongratulationsArrow));
		Program.Input("click ENG_trainStation");
		Assert.True(Engine.RunUntil(() => IsIn("Tutorial_TrainStation_SC01") && Dialogue() != null, 600));

		PlayThrough("A");

		Assert.True(Engine.RunUntil(() => IsIn("Map"), 600));
		// Finishing the scene moves the tutorial on, and the return flag is expected to be cleared
		// by the time the map is ready.
		Assert.Equal(SaveGame.TutorialState.LetsUnlockTheBankArrow, Save().CurrentTutorialState);
		Assert.False(SingletonManager.Get<GameState>().HasReturnedFromDialogueScene);
		Assert.True(Object.FindObjectOfType<MapMediator>().IsInNavigationState());
	}

	[Fact]
	public void TheMenuTabReplaysAReachedSceneFromItsCountryAndSceneChoiceThenReturnsToTheMap()
	{
		BootToMap(save =>
		{
			save.SetTutorialState(SaveGame.TutorialState.Finished);
			// With the tutorial finished and index 0 reached, the replay menu is expected to show
			// England but not France.
			save.LastDialogueScenePlayedIndex = 0;
		});

		Program.Input("click OnSceneReplayButtonClicked");
		Assert.True(IsActive("ENG"));
		Assert.False(IsActive("FRA"));
		Program.Input("click OnCountryButtonClicked ENG");
		Assert.Null(Object.FindObjectOfType<StoryReplayPopup>());
		// "(Clone)" is removed because instantiated copies carry that suffix in their names;
		// sorting makes the spawn order irrelevant.
		Assert.Equal(new[] { "Intro", "Scene01", "Scene02" }, Object.FindObjectsOfType<SceneReplayButton>().Select(button => button.name.Replace("(Clone)", string.Empty)).OrderBy(name => name).ToArray());

		Program.Input("click Scene02");
		Assert.True(Engine.RunUntil(() => IsIn("ENG_BankVault_SC03") && Dialogue() != null && Data().IsAllOfLineShown(), 600));
		Assert.Equal("ENG_BankVault_SC03", Data().SceneIdentifier);
		PlayThrough("A");

		Assert.True(Engine.RunUntil(() => IsIn("Map"), 600));
		Assert.False(SingletonManager.Get<GameState>().DialogueSceneWasStartedFromReplayStory);
		// A replay leaves LastDialogueScenePlayedIndex at 0 and clears its replay flag once the
		// map is back.
		Assert.Equal(0, Save().LastDialogueScenePlayedIndex);
	}

	[Fact]
	public void ChoosingOptionBRecordsTheChoiceAndTheReplyFollowsIt()
	{
		BootToMap(null);
		Program.Input("click ENG_trainStation");
		// A shorter bound of 60 is enough here, because the intro plays over the map without
		// loading a level.
		Assert.True(Engine.RunUntil(() => Dialogue() != null, 60));

		NextLine();
		Choose("B");

		Assert.True(Data().ChoseOptionB);
		Assert.Equal(2, Data().CurrentLineIndex);
		Assert.True(IsActive("CharacterNameLeft"));
		Assert.True(IsActive("ButtonNextLine"));
	}

	[Fact]
	public void AnInterruptedStorySceneOverTheMapPlaysAgainOnceThenHandsTheMapBackAndCountsAsPlayed()
	{
		// The scene after index 4 is England's outro, which takes place on the map.
		BootToMap(save =>
		{
			save.SetTutorialState(SaveGame.TutorialState.Finished);
			// Index 4 together with IsPlayingDialogueScene true sets up a scene that was cut off;
			// the next one, ENG_Outro, is expected to play again over the map.
			save.LastDialogueScenePlayedIndex = 4;
			save.IsPlayingDialogueScene = true;
		});
		MapMediator map = Object.FindObjectOfType<MapMediator>();
		Assert.True(map.IsInNavigationState());

		Program.Input("click ENG_trainStation");
		Assert.True(Engine.RunUntil(() => Dialogue() != null, 60));
		Assert.Equal("Map", Application.loadedLevelName);
		Assert.Equal("ENG_Outro", Data().SceneIdentifier);
		PlayThrough("B");

		Assert.Null(Dialogue());
		Assert.True(map.IsInNavigationState());
		// Finishing the scene counts it as played: 4 becomes 5, and the playing flag is cleared.
		Assert.Equal(5, Save().LastDialogueScenePlayedIndex);
		Assert.False(Save().IsPlayingDialogueScene);

		Program.Input("click ENG_trainStation");
		// Five frames after a second click there is still no dialogue, so the outro plays only
		// once.
		Engine.RunFrames(5);
		Assert.Null(Dialogue());
	}
}
