/*
 * Drives the booted game through its menus with scripted input ("click", "frames", "key") and
 * checks the loaded scene, shown labels, posted audio events, logged URL opens and the save game.
 * Most tests start from BootToTitle or BootToSettings. These chain a fresh world's boot, Play to
 * the Map, the menu tab and its settings button. ClickTo pairs a click with a wait for the target
 * scene, so later clicks meet that scene's objects. Relaunch boots a new engine world on the same
 * player prefs to check what persists. Tests that need a server wrap their steps in a
 * StudioServerRun and wait with its real-time Until.
 */
using System;
using System.IO;
using System.Linq;
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using HSecrets;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The menus from the boot, through the player's input: settings, volume, credits, language, the
// save game's deletion, the fatal error and the debug and jump-to menus.
public class MenuTests
{
	// Game data that turns cloud save on, with a second between uploads.
	private static readonly string[][] CloudSave =
	{
		new[] { "ServerRequestSettings", "CloudSaveEnabled", "true" },
		new[] { "ServerRequestSettings", "SaveWaitIntervalBetweenSyncInSeconds", "1" },
	};

	/// <summary>
	/// Looked up through the SaveGameBehaviour singleton on every read, so after a relaunch or a
	/// deleted save it gives the new instance's data, not a copy held from before.
	/// </summary>
	private static SaveGame Save
	{
		get { return SingletonManager.Get<SaveGameBehaviour>().Data; }
	}

	private static UILabel Label(string name)
	{
		// Only enabled labels on objects active in the hierarchy count, and the last match wins
		// when names repeat; null means no such label is shown, which tests use to check that a
		// popup has closed.
		return Object.FindObjectsOfType<UILabel>().LastOrDefault(label => label.name == name && label.enabled && label.gameObject.activeInHierarchy);
	}


	// A click that leads to another scene: true once it is loaded and the switch is over.
	private static bool ClickTo(string line, string scene)
	{
		Program.Input("click " + line);
		// The level name changes before the scene manager's switch ends, so the helper also waits
		// for IsSwitching to turn false; it returns false if the limit passes first, and callers
		// assert on that.
		return Engine.RunUntil(() => Application.loadedLevelName == scene && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching(), 900);
	}

	// The game as launched again on this device: the player prefs stay.
	private static void Relaunch()
	{
		// Writing the prefs out before the reset lets the next boot read what this run stored.
		PlayerPrefs.Save();
		// Dropping the engine's objects and the singletons makes Program.Boot build every manager
		// anew instead of finding the previous run's.
		Engine.Reset();
		SingletonManager.Clear();
		Program.Boot();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "TitleScreenHD", 1000));
	}

	private static void BootToTitle()
	{
		// An empty world makes this boot a first run, so GameRunCount reaching 1 marks the point
		// where the boot has got through its setup.
		World.Fresh();
		Program.Boot();
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt("GameRunCount") == 1, 1000));
	}

	// A new game from the boot to the map, then the menu tab's settings button.
	private static void BootToSettings()
	{
		BootToTitle();
		Assert.True(ClickTo("OnPlayClicked", "Map"));
		// This click is not followed by a wait; the settings button is clicked straight after it.
		Program.Input("click OnMenuButtonClicked");
		Assert.True(ClickTo("OnSettingsButtonClicked", "SettingsMenuMediator"));
	}

	[Fact]
	public void SettingsMenuOpensTheLinksAfterTheirConfirmationAndGoesBackToTheMap()
	{
		BootToSettings();
		Program.Input("click OnPrivacyPolicyButtonPressed");
		// The link button first opens a confirmation popup; nothing is opened until its first
		// button is clicked.
		Assert.Equal("Privacy Policy", Label("m_titleLabel").text);
		// World.Log captures the log written during the click, where the opened URL appears.
		string log = World.Log(() => Program.Input("click OnButton01Clicked"));
		Assert.Contains("Application.OpenURL: http://www.studio.example/", log);

		Program.Input("click OnSupportLinksButtonPressed");
		Assert.StartsWith("Device: ", Label("m_supportLabel").text);
		// The second button declines, so no URL is opened, and one frame later the popup's title
		// label is gone.
		Program.Input("click OnButton02Clicked");   // "no"
		Program.Input("frames 1");
		Assert.Null(Label("m_titleLabel"));
		Program.Input("click OnEmailUsButtonPressed");
		log = World.Log(() => Program.Input("click OnButton01Clicked"));
		Assert.Contains("Application.OpenURL: mailto:support@support-site.example?subject=", log);

		Assert.True(ClickTo("OnBackToMapButtonPressed", "Map"));
	}

	[Fact]
	public void VolumeSlidersAndMutesAreSavedAndSetTheAudioVolumes()
	{
		BootToSettings();
		// A slider at 0.25 posts AdjustMusicVolume with that value, and muting voice-over posts a
		// volume of 0; Last takes the newest post of each name.
		Assert.True(ClickTo("OnVolumeSettingsButtonPressed", "VolumeSettingsMenuMediator"));
		Program.Input("click OnMusicVolumeChanged 0.25");
		Program.Input("click ToggleVoiceOverMute");
		Fabric.EventManager.PostedEvent music = Fabric.EventManager.Instance.PostedEvents.Last(posted => posted.EventName == "AdjustMusicVolume");
		Fabric.EventManager.PostedEvent voiceOver = Fabric.EventManager.Instance.PostedEvents.Last(posted => posted.EventName == "AdjustVoiceOverVolume");
		Assert.Equal(Fabric.EventAction.SetVolume, music.Action);
		Assert.Equal(0.25f, music.Parameter);
		Assert.Equal(0f, voiceOver.Parameter);
		Assert.Null(GameObject.Find("VoiceOver"));   // a muted channel's slider hides

		// Launched again: the splash sets the saved volumes and the hardware meter reports them.
		string log = World.Log(Relaunch);
		Assert.Contains("MusicVolume=0.25", log);
		Assert.Contains("VoiceOverMuted=True", log);
		// The new boot posts the saved music volume again, so the audio gets 0.25 without any
		// slider being touched.
		Assert.Equal(0.25f, Fabric.EventManager.Instance.PostedEvents.Last(posted => posted.EventName == "AdjustMusicVolume").Parameter);
	}

	[Fact]
	public void CreditsWithoutTextsShowNoLineAndReturnToSettings()
	{
		BootToSettings();
		Assert.True(ClickTo("OnCreditsButtonPressed", "CreditsMediator"));
		// With no credit texts no line label named "Label" is created, and the credits scene then
		// goes back to settings by itself within the wait.
		Assert.DoesNotContain(Object.FindObjectsOfType<UILabel>(), label => label.name == "Label");
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "SettingsMenuMediator", 1200));
	}

	[Fact]
	public void ChangingTheLanguageRelabelsTheScreenAndIsKeptAtTheNextLaunch()
	{
		BootToSettings();
		Assert.True(ClickTo("OnChangeLanguageButtonPressed", "ChangeLanguageMenuMediator"));
		// One frame passes so the new scene's labels have their texts before they are read.
		Program.Input("frames 1");
		Assert.Equal("Change Language", Label("LanguageTitle").text);
		Assert.Equal("Français", Label("Label_fr").text);

		Program.Input("click OnFrenchButtonPressed");
		Assert.Equal("Change the language of the game to Français?", Label("m_messageLabel").text);
		// Confirming switches the locale at once: the labels already on screen are relabelled
		// without reloading the scene.
		Program.Input("click OnButton01Clicked");
		// The French table holds no translation here: each label shows its key.
		Assert.Equal("SET_ChangeLanguageTitle", Label("LanguageTitle").text);
		Assert.Equal("SET_LanguageLocalisedFrench", Label("Label_fr").text);
		// The button of the language now in use is disabled.
		Assert.False(GameObject.Find("Language_fr").GetComponent<UIButton>().isEnabled);

		// After a relaunch the localisation starts in French, so the choice is kept in the player
		// prefs.
		Relaunch();
		Assert.Equal("fr", SingletonManager.Get<LocalisationBehaviour>().CurrentLanguageCode);
	}

	[Fact]
	public void DeletingTheSaveGameRestartsToTheTitleWithANewGame()
	{
		BootToSettings();
		// A new game holds 100 premium currency and this debug button adds 100, giving 200.
		Program.Input("click IncreasePremiumCurrency");
		Assert.Equal(200, Save.PremiumCurrency);
		// Switching to French here lets the end of the test show that deleting the save also
		// resets the language to English.
		SingletonManager.Get<LocalisationBehaviour>().ChangeLocaleTo("fr", string.Empty);

		Program.Input("click OnDeleteSaveGameButtonPressed");
		Assert.Equal("SET_DeleteSaveGameTitle", Label("m_titleLabel").text);
		Program.Input("click OnButton02Clicked");   // "no" keeps it
		// Thirty frames pass after "no" to show that nothing clears the currency later either.
		Program.Input("frames 30");
		Assert.Equal(200, Save.PremiumCurrency);

		Program.Input("click OnDeleteSaveGameButtonPressed");
		Program.Input("click OnButton01Clicked");
		// The back key is pressed while the progress is being cleared; the log must not contain a
		// failed assertion.
		Assert.DoesNotContain("Assert failed", World.Log(() => Program.Input("key Escape")));   // Back while the progress clears
		// The deletion restarts through the splash scene before the title; both waits are needed,
		// as the title alone could be reached without the restart.
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "SplashHD", 300));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "TitleScreenHD" && SingletonManager.IsReady<SaveGameBehaviour>(), 1000));
		Assert.Equal(100, Save.PremiumCurrency);
		// The run counter is back at 1, so the restart counts as a first run.
		Assert.Equal(1, PlayerPrefs.GetInt("GameRunCount"));
		Assert.Equal("en", SingletonManager.Get<LocalisationBehaviour>().CurrentLanguageCode);   // the choice went with the save
		// Exactly one audio manager remains after the restart, not one from each boot.
		Assert.Single(Object.FindObjectsOfType<Fabric.FabricManager>());
	}

	[Fact]
	public void WithAServerDeletingTheSaveClearsItThereAndTheRestartDoesNotBringItBack()
	{
		using (StudioServerRun run = new StudioServerRun(StudioServerRun.GameData(CloudSave)))
		{
			World.Fresh();
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "TitleScreenHD" && SingletonManager.IsReady<SaveGameBehaviour>()));
			Program.Input("click OnPlayClicked");
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "Map" && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching()));
			Program.Input("click OnSettingsButtonClicked");
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "SettingsMenuMediator" && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching()));
			Program.Input("click IncreasePremiumCurrency");
			// Two uploads are awaited: the first after the boot and another after the currency
			// change, so the server holds a save with 200.
			Assert.True(StudioServerRun.Until(() => Requests(run, "POST /api/v1/savegame/", "/save") >= 2));

			Program.Input("click OnDeleteSaveGameButtonPressed");
			Program.Input("click OnButton01Clicked");
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "SplashHD"));
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "TitleScreenHD" && SingletonManager.IsReady<SaveGameBehaviour>()));
			// Exactly one clear request reached the server, and the new game's 100 shows the
			// restart did not download the earlier cloud save.
			Assert.Equal(1, Requests(run, "POST /api/v1/clearprogress/"));
			Assert.Equal(100, Save.PremiumCurrency);
		}
	}

	// The server's requests so far that start and end so.
	private static int Requests(StudioServerRun run, string start, string end = "")
	{
		// The count runs under the list's lock so it cannot change while being counted.
		lock (run.Server.Requests)
		{
			// Both comparisons are ordinal, and the default empty end matches every request, since
			// any string ends with "".
			return run.Server.Requests.Count(request => request.StartsWith(start, StringComparison.Ordinal) && request.EndsWith(end, StringComparison.Ordinal));
		}
	}

	[Fact]
	public void AForcedUpgradeFromTheServersGameDataStopsAtTheFatalErrorWithItsStoreAndSupportButtons()
	{
		// A lowest valid version of 2.0.0 is above this build's 1.0.0, so the boot must stop at
		// the fatal error.
		using (new StudioServerRun(StudioServerRun.GameData(new[] { "Version", "LowestValidVersion", "2.0.0" })))
		{
			World.Fresh();
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "FatalErrorScene"));
			// Two frames let the error scene fill its labels and hide the buttons that do not
			// apply.
			Program.Input("frames 2");
			Assert.Equal("A new version of the game is available. Please update the game to carry on playing.", Label("m_errorMessageLabel").text);
			Assert.NotNull(GameObject.Find("m_storeLinkButton"));
			Assert.NotNull(GameObject.Find("m_supportButton"));
			// This error offers no deletion of the save, unlike the one for a newer cloud save.
			Assert.Null(GameObject.Find("m_deleteSavedGameButton"));

			string log = World.Log(() =>
			{
				Program.Input("click OnSupportButtonClicked");
				Program.Input("click OnEmailUsButtonClicked");
			});
			Assert.Contains("Application.OpenURL: http://www.game-support.example/", log);
			Assert.Contains("Application.OpenURL: mailto:support@game-support.example?subject=", log);
			Assert.StartsWith("Device: ", Label("m_supportLabel").text);

			// There is no way on: the game stays at the error.
			Program.Input("frames 300");
			Assert.Equal("FatalErrorScene", Application.loadedLevelName);
		}
	}

	[Fact]
	public void AGameAtTheLowestValidVersionStartsToTheTitle()
	{
		// A lowest valid version equal to the build's own is accepted.
		using (new StudioServerRun(StudioServerRun.GameData(new[] { "Version", "LowestValidVersion", "1.0.0" })))
		{
			World.Fresh();
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "TitleScreenHD"));
		}
	}

	[Fact]
	public void AtTheFatalErrorOfANewerCloudSaveDeletingTheSaveStartsANewGame()
	{
		using (StudioServerRun run = new StudioServerRun(StudioServerRun.GameData(CloudSave)))
		{
			// A newer version of the game saved to the cloud from this device.
			World.Fresh();
			string settings = File.ReadAllText(World.RepoFile("src/Resources/ApplicationSettings.json"));
			// The settings' version is replaced with 1.1.0, so this boot runs as a newer build and
			// its uploaded save carries that version.
			Resources.Register("ApplicationSettings", new TextAsset(settings.Replace("\"1.0.0\"", "\"1.1.0\"")));
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<SaveGameBehaviour>()));
			Assert.True(StudioServerRun.Until(() => Requests(run, "POST /api/v1/savegame/", "/save") >= 1));

			// This repeats Relaunch without its wait for the title, since this boot ends at the
			// fatal error and never reaches the title.
			PlayerPrefs.Save();
			Engine.Reset();
			SingletonManager.Clear();
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "FatalErrorScene"));
			Program.Input("frames 2");
			Assert.NotNull(GameObject.Find("m_deleteSavedGameButton"));
			Program.Input("click DeleteSavedGame");
			// After the deletion the game reaches the title with a new save within 20 seconds.
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "TitleScreenHD" && SingletonManager.IsReady<SaveGameBehaviour>(), 20));
		}
	}

	[Fact]
	public void DebugButtonsChangeTheCurrencyAndTimerAndTheJumpToMenusLoadTheirScenes()
	{
		BootToSettings();
		Program.Input("click IncreasePremiumCurrency");
		Program.Input("click IncreasePremiumCurrency");
		Program.Input("click DecreasePremiumCurrency");
		// Two increases and one decrease of 100 each take the new game's 100 to 200.
		Assert.Equal(200, Save.PremiumCurrency);
		Program.Input("click PauseHiddenObjectSceneTimer");
		Assert.True(SingletonManager.Get<GameState>().DEBUG_ShouldPauseHiddenObjectSceneTimer);
		Program.Input("click ToggleDebugProfiler");   // a development build's profiler is off
		// The profiler toggle leaves ShouldDisplay false.
		Assert.False(SingletonManager.Get<DebugAssetProfiler>().ShouldDisplay);

		Assert.True(ClickTo("JumpToScene", "JumpToSceneMenuMediator"));
		Assert.True(ClickTo("JumpToHiddenObjectScene", "JumpToHiddenObjectScene"));
		Assert.True(ClickTo("JumpToTrainStation", "HOS_BaseScene"));
		Assert.Equal("ENG_trainStation", SingletonManager.Get<GameState>().HiddenObjectSceneName);
		// The jump sets the location both in the game state and in the save.
		Assert.Equal("ENG_trainStation", Save.CurrentLocationName);
		Program.Input("click OnMainButtonClicked");   // a new game's round lists its items too
		// The round is started and the wait holds until the scene's mediator has an active item
		// for the autoplayer.
		Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<HOSMediator>().GetActiveItemForAutoPlayer() != null, 300));
	}

	[Fact]
	public void TheDialogueJumpMenuLoadsTheDialogueItNames()
	{
		BootToSettings();
		Assert.True(ClickTo("JumpToScene", "JumpToSceneMenuMediator"));
		Assert.True(ClickTo("JumpToDialogueENG", "JumpToDialogues_ENG"));
		// Each click loads the scene its button names.
		Assert.True(ClickTo("JumpTo_Tutorial_Intro", "Tutorial_Intro"));
	}

	[Fact]
	public void OfflineTheConnectionErrorBoxShowsAndTheBackKeyClosesIt()
	{
		BootToTitle();
		// No server runs here, so the connect attempt fails and its message box appears.
		Program.Input("click OnSocialConnectButtonClicked");
		Assert.True(Engine.RunUntil(() => Label("Message") != null, 60));
		Program.Input("key Escape");
		Assert.True(Engine.RunUntil(() => Label("Message") == null, 60));
		Program.Input("frames 2");
		// Two frames after Escape, no quit confirmation popup exists.
		Assert.Null(Object.FindObjectOfType<SettingsMenuConfirmationPopup>());   // the back key went to the box, not the quit popup
	}

	[Fact]
	public void AKeyTheLanguagesTableLacksAnswersAsTheKeyAndThePlatformsVariationComesFirst()
	{
		BootToTitle();
		LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
		// English holds this key; a key absent from the table comes back as the key itself.
		Assert.Equal("Yes", localisation.GetText("SET_ConfirmButton_YES"));
		Assert.Equal("CREDITS_000", localisation.GetText("CREDITS_000"));

		// ChangeLocaleTo returns true on success, and the German table then lacks the key, so the
		// key is returned.
		Assert.True(localisation.ChangeLocaleTo("de", string.Empty));
		Assert.Equal("SET_ConfirmButton_YES", localisation.GetText("SET_ConfirmButton_YES"));

		NamedTextEntry entry = new NamedTextEntry { Name = "SET_ConfirmButton_YES" };
		entry.AddTranslation("Ja", LocalisationPlatform.Neutral);
		entry.AddTranslation("Tippen: Ja", LocalisationPlatform.Mobile);
		// The entry is added to the table Resources.Load returns, which the next GetText already
		// uses.
		Resources.Load<NamedTextTable>("de.namedtext").NamedTexts.Add(entry.Name, entry);
		Assert.Equal("Ja", localisation.GetText("SET_ConfirmButton_YES"));
		// On Android the mobile translation is chosen over the neutral one, which is used
		// otherwise.
		Application.platform = RuntimePlatform.Android;
		Assert.Equal("Tippen: Ja", localisation.GetText("SET_ConfirmButton_YES"));
	}
}
