using System;
using System.IO;
using System.Linq;
using Belviro.Core;
using HSecrets;
using UnityEngine;
using Xunit;

// The map's jobs from the boot, through the host's input. A new game's tutorial needs the
// hidden-object rounds; a test that needs progress past it builds the save game at the title.
public class MapTests
{
	// Boots to the title screen and hands over the new game's save to change before the map.
	private static SaveGame BootToTitle()
	{
		World.Fresh();
		Program.Boot();
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetInt("GameRunCount") == 1, 1000));
		return SingletonManager.Get<SaveGameBehaviour>().Data;
	}

	// The tutorial done: the train station and the bank are open, the player at the bank.
	private static SaveGame BootPastTutorial()
	{
		SaveGame save = BootToTitle();
		save.SetTutorialState(SaveGame.TutorialState.Finished);
		save.FindLocationStatus("ENG_trainStation").State = SaveGame.LocationState.FullyUnlocked;
		save.FindLocationStatus("ENG_bankVault").State = SaveGame.LocationState.FullyUnlocked;
		save.SetCurrentLocationName("ENG_bankVault");
		return save;
	}

	private static MapMediator PlayToMap()
	{
		Program.Input("click OnPlayClicked");
		MapMediator map = null;
		Assert.True(Engine.RunUntil(() => (map = UnityEngine.Object.FindObjectOfType<MapMediator>()) != null && map.IsReady && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching(), 600));
		Program.Input("frames 30");
		return map;
	}

	private static string Screen()
	{
		TextWriter console = Console.Out;
		StringWriter screen = new StringWriter();
		Console.SetOut(screen);
		try
		{
			Program.Input("screen");
		}
		finally
		{
			Console.SetOut(console);
		}
		return screen.ToString();
	}

	private static T Find<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(component => component.gameObject.activeInHierarchy);
	}

	private static string Label(Component popup, string name)
	{
		return popup.GetComponentsInChildren<UILabel>(true).First(label => label.name == name).text;
	}

	private static string Text(string key)
	{
		return SingletonManager.Get<Belviro.Localisation.LocalisationBehaviour>().GetText(key);
	}

	private static string State(MapMediator map)
	{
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
		Assert.Equal("MapNavigationState", State(map));
		return map;
	}

	[Fact]
	public void NavigationWelcomesBackAfterTheTutorialAndOpensTheClickedLocationsPopups()
	{
		BootPastTutorial();
		MapMediator map = PlayToMap();
		Assert.NotNull(Find<WelcomeBackPopup>());

		Program.Input("click OnCloseButtonClicked");
		Assert.Null(Find<WelcomeBackPopup>());
		Assert.Equal("MapNavigationState", State(map));

		// An open location: its popup with the clue panel and the leaderboard.
		Program.Input("click ENG_trainStation");
		Program.Input("frames 30");
		Assert.Equal("Train Station", Label(Find<MapUnlockedLocationPopup>(), "m_titleLabel"));
		Assert.NotNull(Find<CluePanel>());
		Assert.NotNull(Find<LeaderBoardEntry>());
		Program.Input("click OnCloseButtonClicked");
		Assert.Null(Find<MapUnlockedLocationPopup>());

		// A locked one: its lock is hit, then the popup asks for more clues.
		Program.Input("click ENG_towerLondon");
		Program.Input("frames 30");
		Assert.Equal(Text("MAP_NeedMoreCluesMessage"), Label(Find<MapLockedLocationPopup>(), "m_messageLabel"));
		Program.Input("click OnCloseButtonClicked");
		Assert.Equal("MapNavigationState", State(map));

		// Back asks to leave the map; its second button stays.
		Program.Input("key Escape");
		Assert.NotNull(Find<SettingsMenuConfirmationPopup>());
		Program.Input("click OnButton02Clicked");
		Assert.Null(Find<SettingsMenuConfirmationPopup>());
		Assert.Equal("Map", Application.loadedLevelName);
	}

	[Fact]
	public void Explore()
	{
		string script = Environment.GetEnvironmentVariable("MAP_EXPLORE");
		if (script == null) return;
		SaveGame save = BootPastTutorial();
		save.Clues = 20;
		foreach (string l in (Environment.GetEnvironmentVariable("MAP_OPEN") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
		{
			save.FindLocationStatus(l).State = SaveGame.LocationState.FullyUnlocked;
			save.SetCurrentLocationName(l);
		}
		PlayToMap();
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			foreach (string line in script.Split(';'))
			{
				Console.WriteLine("> " + line);
				Program.Input(line);
				MapMediator m = UnityEngine.Object.FindObjectOfType<MapMediator>();
				SaveGame sg = SingletonManager.Get<SaveGameBehaviour>().Data;
				Console.WriteLine("# level " + Application.loadedLevelName + " state " + (m == null ? "-" : typeof(MapMediator).GetField("m_currentState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(m)?.GetType().Name) + " tut " + sg.CurrentTutorialState + " cur " + sg.CurrentLocationName + " clues " + sg.Clues + " pgc " + sg.PremiumCurrency + " energy " + sg.Energy + " " + string.Join(",", sg.GetLocationStatuses().Where(x => x.State != SaveGame.LocationState.Locked).Select(x => x.Name + ":" + x.State)));
			}
		}
		finally
		{
			Console.SetOut(console);
			File.WriteAllText("/tmp/mapgen/out.txt", log.ToString());
		}
	}
}
