using System.Linq;
using Belviro.Core;
using HSecrets;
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

	// A new game booted to the title screen, its save game loaded, for the test to set up.
	private static void BootToTitle()
	{
		World.Fresh();
		Program.Boot();
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt("GameRunCount") == 1, 1000));
	}

	// Play on the title: the map, which goes on as the save game's progress says.
	private static void Play()
	{
		Program.Input("click OnPlayClicked");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Map" && !SingletonManager.Get<SceneManager>().IsSwitching(), 600));
	}

	private static void WaitForRound(string level)
	{
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == level && Round() != null && Round().IsReady, 600));
	}

	[Fact]
	public void TheTrainStationTutorialRoundStartsFromTheMap()
	{
		BootToTitle();
		Play();
		// The train station's click on the map starts the intro dialogue; its end starts the round.
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.IntroDialogue);
		Program.Input("click OnDialogueSceneFinished");
		WaitForRound("ENG_trainStation");
		Program.Input("screen");
	}
}
