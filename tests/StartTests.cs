/*
 * Drives the booted program through its opening scenes and checks what the player sees. It covers
 * the splash's version and progress text, the path from the title through the loading screen to
 * the map, the quit prompt on Escape, a restart back to the title, and the first round's loading
 * tip. Each test starts with World.Fresh and Program.Boot, then steps the engine with
 * Engine.RunUntil until a condition holds or its limit runs out, so assertions read state only
 * once it has settled. Labels are found by object name.
 */
using System.Collections.Generic;
using System.Linq;
using Belviro.Core;
using UnityEngine;
using Xunit;

public class StartTests
{
	/// <summary>
	/// Returns the first UILabel whose object name matches, or null when none exists yet, so
	/// callers must check for null while a scene is still coming up.
	/// </summary>
	private static UILabel Label(string name)
	{
		return Object.FindObjectsOfType<UILabel>().FirstOrDefault(label => label.name == name);
	}

	[Fact]
	public void BootRunsTheSplashWithTheSettingsVersionAndItsProgress()
	{
		World.Fresh();
		Program.Boot();

		// The null check comes first because the splash may not have created the label on the
		// early steps.
		Assert.True(Engine.RunUntil(() => Label("m_versionText") != null && Label("m_versionText").text == "v1.0.0", 300));
		Assert.Equal("SplashHD", Application.loadedLevelName);

		Assert.True(Engine.RunUntil(() => !string.IsNullOrEmpty(Label("m_progressText").text), 300));
		string progress = Label("m_progressText").text;
		Assert.Contains("ApplicationSettingsBehaviour (Ready", progress);
		Assert.Contains("SettingData (", progress);
		// The slider's value stays within this range, and 0.01 as the lower bound shows that
		// loading has made some progress.
		Assert.InRange(Object.FindObjectOfType<UISlider>().value, 0.01f, 1.5f);
	}

	[Fact]
	public void PlayOnTheTitleGoesThroughTheLoadingScreenToTheMapsFirstTutorialArrow()
	{
		World.Fresh();
		Program.Boot();
		// The title screen counts this run once its services are ready.
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt("GameRunCount") == 1, 1000));
		Assert.Equal("TitleScreenHD", Application.loadedLevelName);

		Program.Input("click OnPlayClicked");
		HSecrets.SceneManager sceneManager = Object.FindObjectOfType<HSecrets.SceneManager>();
		List<string> levels = new List<string>();
		// Runs each step, adding the loaded level only when it differs from the last one recorded,
		// so the list holds the scene order without repeats; it stops once the scene manager has
		// finished switching.
		Assert.True(Engine.RunUntil(() =>
		{
			if (levels.LastOrDefault() != Application.loadedLevelName)
			{
				levels.Add(Application.loadedLevelName);
			}
			return !sceneManager.IsSwitching();
		}, 600));
		Assert.Equal(new[] { "TitleScreenHD", "DeliberatelyEmptyScene", "LoadingScreen", "Map" }, levels);

		// A new game's tutorial has not started: the map rests in navigation with the arrow
		// popup up (on the train station).
		HSecrets.MapMediator map = Object.FindObjectOfType<HSecrets.MapMediator>();
		Assert.True(map.IsReady);
		Assert.True(map.IsInNavigationState());
		Assert.NotNull(Object.FindObjectOfType<HSecrets.HOSTutorialArrowPopup>());
		Assert.Equal(HSecrets.SaveGame.TutorialState.NotStarted, SingletonManager.Get<HSecrets.SaveGameBehaviour>().Data.CurrentTutorialState);
		Assert.Equal(HSecrets.GameState.GameArea.Map, SingletonManager.Get<HSecrets.GameState>().CurrentGameArea);
	}

	[Fact]
	public void EscapeOnTheTitleAsksToQuitAndItsFirstButtonQuits()
	{
		World.Fresh();
		Program.Boot();
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt("GameRunCount") == 1, 1000));

		Program.Input("key Escape");
		// Advances one frame after the key press before the popup is looked up.
		Program.Input("frames 1");
		HSecrets.SettingsMenuConfirmationPopup popup = Object.FindObjectOfType<HSecrets.SettingsMenuConfirmationPopup>();
		Assert.Equal(new[] { "Leave", "Are you sure you want to leave?", "Yes", "No" }, popup.GetComponentsInChildren<UILabel>().Select(label => label.text));
		Assert.False(Engine.QuitRequested);

		Program.Input("click OnButton01Clicked");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void RestartBringsTheServicesBackAndReturnsToTheTitle()
	{
		World.Fresh();
		Program.Boot();
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt("GameRunCount") == 1, 1000));

		HSecrets.RestartGame.Restart();
		// Restart first goes back to the splash; the run count then reaching 2 shows the title
		// counted a second run.
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "SplashHD", 100));
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt("GameRunCount") == 2, 1000));
		Assert.Equal("TitleScreenHD", Application.loadedLevelName);
		// After the restart there is exactly one SceneManager, not a second one from the new boot.
		Assert.Single(Object.FindObjectsOfType<HSecrets.SceneManager>());
	}

	[Fact]
	public void TheKeyholeIntoTheFirstRoundFinishesAndItsLoadingScreenShowsATip()
	{
		World.Fresh();
		Program.Boot();
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt("GameRunCount") == 1, 1000));
		Program.Input("click OnPlayClicked");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Map" && !Object.FindObjectOfType<HSecrets.SceneManager>().IsSwitching(), 600));

		// The intro dialogue over the map, then the tutorial's round.
		Program.Input("click ENG_trainStation");
		foreach (string line in new[] { "OnButtonNextLineClicked", "OnButtonOptionAClicked", "OnButtonNextLineClicked" })
		{
			Engine.RunFrames(150);
			Program.Input("click " + line);
		}
		// The tip must be active and non-empty while loading, and the level check that follows
		// confirms that the round's scene finished loading.
		Assert.True(Engine.RunUntil(() => Label("Tip") != null && Label("Tip").gameObject.activeInHierarchy && Label("Tip").text.Length > 0, 300));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "ENG_trainStation" && !Object.FindObjectOfType<HSecrets.SceneManager>().IsSwitching(), 600));
	}
}
