/*
 * Boots the game against the repository's settings and game data, optionally rewritten by string
 * replacement, then drives each service through the components that use it and checks the visible
 * effect. Boot registers both JSON files as text resources before Program.Boot and waits for the
 * save game, font and message box singletons; tests that use other services wait for those
 * themselves. Private serialized fields are filled and read by reflection in place of scene data,
 * and LanguageMenu builds a language menu so that every locale change goes through its
 * confirmation popup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Belviro;
using Belviro.Core;
using Belviro.LocalNotifications;
using Belviro.Localisation;
using HSecrets;
using HSecrets.NGUI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The booted services (texts, atlases, fonts, telemetry, notifications, message boxes, the asset
// profiler) through the game's own users of them.
public class ServicesTests
{
	/// <summary>
	/// Flat key/text pairs for Table: the language menu's title and the first loading tip.
	/// </summary>
	private static readonly string[] French = { "SET_ChangeLanguageTitle", "Changer de langue", "LOADING_Hint_001", "Touchez vite les objets." };

	// A language's table of these texts (key, text, key, text ...), for every platform.
	private static NamedTextTable Table(params string[] texts)
	{
		NamedTextTable table = ScriptableObject.CreateInstance<NamedTextTable>();
		// Steps two at a time, so an odd count of arguments makes texts[i + 1] run past the end
		// and throw.
		for (int i = 0; i < texts.Length; i += 2)
		{
			NamedTextEntry entry = new NamedTextEntry { Name = texts[i] };
			// Registered under the neutral platform only, so the same text is found whichever
			// platform the game reports.
			entry.AddTranslation(texts[i + 1], LocalisationPlatform.Neutral);
			table.NamedTexts.Add(texts[i], entry);
		}
		return table;
	}

	// Boots the game, the settings and default data files edited as a build or server would give them.
	private static void Boot(Func<string, string> settings = null, Func<string, string> gameData = null)
	{
		World.Fresh();
		string settingsText = File.ReadAllText(World.RepoFile("src/Resources/ApplicationSettings.json"));
		string gameDataText = File.ReadAllText(World.RepoFile("src/Resources/GameData.json"));
		// If a test's Replace finds no match, string.Replace returns the text unchanged and the
		// game boots with the repository's value, so the test's assertions would then fail.
		Resources.Register("ApplicationSettings", new TextAsset(settings == null ? settingsText : settings(settingsText)));
		Resources.Register("GameData", new TextAsset(gameData == null ? gameDataText : gameData(gameDataText)));
		Program.Boot();
		// Fails the test if the three singletons are not ready within the bound given to RunUntil.
		Assert.True(Engine.RunUntil(() => SingletonManager.IsReady<SaveGameBehaviour>() && SingletonManager.IsReady<FontManager>() && SingletonManager.IsReady<MessageBoxManager>(), 600));
	}


	// A serialized field, as the scene file sets it (or a service's own list, to read it back).
	private static FieldInfo Field(object target, string field)
	{
		// Finds only non-public instance fields declared on the runtime type itself; a private
		// field declared on a base class, or a wrong name, gives null, and Set then throws.
		return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
	}

	private static void Set(object target, string field, object value)
	{
		Field(target, field).SetValue(target, value);
	}

	private static string TagText(TagBase tag)
	{
		// Calls the tag's private GetLabelText, which is what the tag would show on screen.
		return (string)typeof(TagBase).GetMethod("GetLabelText", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tag, null);
	}

	private static T Widget<T>(string name) where T : Component
	{
		// Each call makes a new GameObject, so two widgets with the same name are still separate
		// objects.
		return new GameObject(name).AddComponent<T>();
	}

	// The language menu with its confirmation popup and a button per language, named by its code.
	private static ChangeLanguageMenuMediator LanguageMenu(out UILabel message, out UIButton english, out UIButton french)
	{
		GameObject popup = new GameObject("ConfirmationPopup");
		SettingsMenuConfirmationPopup confirmation = popup.AddComponent<SettingsMenuConfirmationPopup>();
		message = Widget<UILabel>("Message");
		Set(confirmation, "m_messageLabel", message);
		foreach (string label in new[] { "m_titleLabel", "m_buttonLabel_01", "m_buttonLabel_02" })
		{
			Set(confirmation, label, Widget<UILabel>(label));
		}
		english = Widget<UIButton>("Language_en");
		french = Widget<UIButton>("Language_fr");
		ChangeLanguageMenuMediator menu = new GameObject("ChangeLanguageMenu").AddComponent<ChangeLanguageMenuMediator>();
		Set(menu, "m_confirmationPopupPrefab", popup);
		Set(menu, "m_popupRoot", new GameObject("PopupRoot"));
		Set(menu, "m_languageSelectButtons", new[] { english, french });
		// Two frames give the new components their start-up callbacks before any button is
		// pressed.
		Engine.RunFrames(2);
		return menu;
	}

	// MenuTests checks the menu's own relabelling; here the tips and a language without a table.
	[Fact]
	public void ChoosingALanguageReTextsTheTipsAndALanguageThatDoesNotShipKeepsTheOld()
	{
		Boot();
		UILabel title = Widget<UILabel>("Title");
		title.gameObject.AddComponent<NGUILocaliser>().SetNamedTextKey("SET_ChangeLanguageTitle");
		UILabel tip = Widget<UILabel>("Tip");
		tip.gameObject.AddComponent<LoadingScreenTipsLocaliser>();
		ChangeLanguageMenuMediator menu = LanguageMenu(out _, out _, out _);
		// Before any change the tip shows the bundled English text.
		Assert.Equal("Tap the items on your list as quickly as you can to build up a combo.", tip.text);

		// The table is registered before the button press, so it can be loaded when the change is
		// confirmed.
		Resources.Register("fr.namedtext", Table(French));
		menu.OnFrenchButtonPressed();
		// The first popup button confirms the change; the tip's localiser must react to the locale
		// change on its own.
		menu.OnPopupButton01Clicked();
		Assert.Equal("Touchez vite les objets.", tip.text);

		// German without a table (a text asset in its place): the locale and the texts stay French.
		Resources.Register("de.namedtext", new TextAsset(string.Empty));
		menu.OnGermanButtonPressed();
		menu.OnPopupButton01Clicked();
		Assert.Equal("fr", SingletonManager.Get<LocalisationBehaviour>().CurrentLocaleString);
		Assert.Equal("Changer de langue", title.text);
	}

	[Fact]
	public void LabelsTakeTheFontOfTheChosenLanguage()
	{
		Boot();
		// Three separate fonts, so Assert.Same can tell which one a label or the reference font
		// ends up using.
		UIFont reference = Widget<UIFont>("Reference"), latin = Widget<UIFont>("Latin"), chinese = Widget<UIFont>("Chinese");
		FontManager.FontSet fonts = new FontManager.FontSet { Reference = reference, Default = latin, LanguageFonts = new[] { new FontManager.LanguageFont { LanguageCode = "zh", Font = chinese } } };
		Set(SingletonManager.Get<FontManager>(), "m_fontSets", new[] { fonts });
		UILabel label = Widget<UILabel>("Label");
		// The label starts on the Chinese font, so the English check below can only pass if the
		// swapper replaced it.
		label.bitmapFont = chinese;
		label.gameObject.AddComponent<RuntimeFontSwapper>();
		UILabel referencing = Widget<UILabel>("Referencing");
		referencing.bitmapFont = reference;
		referencing.gameObject.AddComponent<RuntimeFontSwapper>();
		Engine.RunFrame();
		Assert.Same(latin, label.bitmapFont);
		// The reference font is redirected to the default font, so labels that point at the
		// reference font draw with it.
		Assert.Same(latin, reference.replacement);

		// Without a zh table the change would be refused, as the German case in the test above
		// shows.
		Resources.Register("zh.namedtext", Table("SET_ChangeLanguageTitle", "更改语言"));
		ChangeLanguageMenuMediator menu = LanguageMenu(out _, out _, out _);
		menu.OnChineseButtonPressed();
		menu.OnPopupButton01Clicked();
		Assert.Same(chinese, label.bitmapFont);
		Assert.Same(chinese, reference.replacement);
	}

	[Theory]
	[InlineData("HD")]
	[InlineData("SD")]
	public void TheBuildsResolutionChoosesTheAtlasesAndTitleScreen(string resolution)
	{
		// The repository settings say HD; the SD case rewrites that value.
		Boot(settings => settings.Replace("\"resolution\": \"HD\"", "\"resolution\": \"" + resolution + "\""));
		UIAtlas sd = Widget<UIAtlas>("SD"), hd = Widget<UIAtlas>("HD");
		Set(SingletonManager.Get<AtlasManager>(), "m_atlasSets", new[] { new AtlasManager.AtlasSet { Reference = Widget<UIAtlas>("Ref"), SD = sd, HD = hd } });
		UISprite sprite = Widget<UISprite>("Sprite");
		// The sprite starts on the atlas this build does not use, so the next check only passes if
		// the swapper replaced it.
		sprite.atlas = resolution == "HD" ? sd : hd;
		sprite.gameObject.AddComponent<RuntimeAtlasSwapper>();
		TexturesSDorDHTag tag = new GameObject("Tag").AddComponent<TexturesSDorDHTag>();
		Engine.RunFrame();
		Assert.Same(resolution == "HD" ? hd : sd, sprite.atlas);
		Assert.Equal("Atlas size: " + resolution, TagText(tag));
		// Waits for any TitleScreen level and then checks that its name ends with the build's
		// resolution.
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName.StartsWith("TitleScreen"), 900));
		Assert.Equal("TitleScreen" + resolution, Application.loadedLevelName);
	}

	[Theory]
	[InlineData(RuntimePlatform.Android, "android")]
	[InlineData(RuntimePlatform.IPhonePlayer, "ios")]
	[InlineData(RuntimePlatform.LinuxPlayer, "editor")]   // other platforms keep the scene's sprite
	public void ThePlatformChoosesTheSprite(RuntimePlatform platform, string spriteName)
	{
		World.Fresh();
		Application.platform = platform;
		UISprite sprite = Widget<UISprite>("Sprite");
		sprite.spriteName = "editor";
		RuntimeSpriteSwapper swapper = sprite.gameObject.AddComponent<RuntimeSpriteSwapper>();
		Set(swapper, "m_androidSpriteName", "android");
		Set(swapper, "m_iOsSpriteName", "ios");
		Engine.RunFrame();
		Assert.Equal(spriteName, sprite.spriteName);
	}

	[Theory]
	[InlineData("", true, true)]
	[InlineData("OnRoundStart,AudioStartupInfo", false, true)]   // the ignore list, in any case
	[InlineData(null, false, false)]                             // the telemetry switch off
	public void StartupTelemetryFollowsTheSettingsSwitchAndIgnoreList(string ignored, bool audioLogged, bool currencyLogged)
	{
		string log = World.Log(() =>
		{
			Boot(gameData: data => ignored == null
				? data.Replace("\"ShouldLogTelemetry\": \"true\"", "\"ShouldLogTelemetry\": \"false\"")
				: data.Replace("\"FilterIgnoreEvent\": \"\"", "\"FilterIgnoreEvent\": \"" + ignored + "\""));
			Assert.True(Engine.RunUntil(() => PlayerPrefs.HasKey("GameRunCount"), 900));   // the title screen is up
		});
		Assert.Equal(audioLogged, log.Contains("Telemetry: AudioStartupInfo (HardwareVolume=0, HeadphonesPluggedIn=False, MusicVolume="));
		Assert.Equal(currencyLogged, log.Contains("Telemetry: StartupInGameCurrencyLevels (EnergyLevel="));
	}

	[Fact]
	public void SpendingEnergyKeepsOneRefillNotificationUntilTheEnergyIsFull()
	{
		Boot();
		SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
		LocalNotificationManager local = SingletonManager.Get<LocalNotificationManager>();
		// The manager's own list, so the checks below see it change as energy is spent and bought.
		List<LocalNotification> scheduled = (List<LocalNotification>)Field(local, "m_scheduledNotifications").GetValue(local);
		SettingData settings = SingletonManager.Get<SettingData>();
		// With, for example, energy 30 and a cap of 25, overCap is 5: the first spend of 10 leaves
		// 20, five units short of the cap, and the second leaves 15, ten units short.
		int overCap = saveGame.Energy - settings.MaximumCappedEnergyLevel;

		saveGame.DecreaseEnergy(overCap + 5);     // refilled in 25 s
		saveGame.DecreaseEnergy(5);               // then in 50 s: the one reminder moves
		LocalNotification notification = Assert.Single(scheduled);
		// Ten missing units at the per-unit refill time; the lower bound allows 30 seconds for the
		// time the test itself takes.
		Assert.InRange((notification.FireTimeUtc - DateTime.UtcNow).TotalSeconds, 10 * settings.EnergyIncreaseSecondsPerUnit - 30, 10 * settings.EnergyIncreaseSecondsPerUnit);
		Assert.Equal("Your energy is full. Come back and solve more cases!", notification.Message);

		saveGame.BuyEnergy(10);
		// Buying ten units fills the gap, so the one reminder is withdrawn, not replaced.
		Assert.Empty(scheduled);
	}

	[Fact]
	public void MessageBoxesStackWithOnlyTheTopOneShownAndTheBackgroundFaded()
	{
		Boot();
		MessageBoxManager manager = SingletonManager.Get<MessageBoxManager>();
		GameObject parent = (GameObject)Field(manager, "m_messageBoxParent").GetValue(manager);
		GameObject ui = (GameObject)Field(manager, "m_messageBoxUI").GetValue(manager);
		UIWidget fader = (UIWidget)Field(manager, "m_faderSprite").GetValue(manager);
		GameMessageBox first = Widget<GameMessageBox>("First"), second = Widget<GameMessageBox>("Second");
		Set(first, "m_messageBoxPrefab", new GameObject("FirstBox"));
		Set(second, "m_messageBoxPrefab", new GameObject("SecondBox"));
		// Searches inactive children as well, so a hidden box is still found; a prefix match also
		// finds boxes whose names carry a suffix, and the parent itself is never returned.
		Func<string, GameObject> shown = name => parent.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).FirstOrDefault(go => go.name.StartsWith(name) && go != parent);

		first.Show();
		Assert.True(Engine.RunUntil(() => shown("FirstBox") != null && shown("FirstBox").activeSelf, 120));
		Assert.True(ui.activeSelf);
		// Half alpha, compared to three decimal places.
		Assert.Equal(0.5f, fader.alpha, 3);

		second.Show();
		Assert.True(Engine.RunUntil(() => shown("SecondBox") != null && shown("SecondBox").activeSelf, 120));
		// The first box is still present but inactive while the second is on top.
		Assert.False(shown("FirstBox").activeSelf);

		second.Hide();
		// Hiding the top box removes it and brings the one beneath back into view.
		Assert.True(Engine.RunUntil(() => shown("SecondBox") == null && shown("FirstBox").activeSelf, 120));
		first.Hide();
		Assert.True(Engine.RunUntil(() => !ui.activeSelf, 120));
		Assert.Null(shown("FirstBox"));
		// With no box left, the whole UI is hidden and the fader is fully transparent.
		Assert.Equal(0f, fader.alpha, 3);
	}

	[Theory]
	[InlineData("Test", true)]
	[InlineData("Development", false)]
	public void TheAssetProfilerWatchesOnlyTestBuilds(string profile, bool enabled)
	{
		Boot(settings => settings.Replace("\"friendlyProfileName\": \"Development\"", "\"friendlyProfileName\": \"" + profile + "\""));
		Assert.True(Engine.RunUntil(() => SingletonManager.IsReady<DebugAssetProfiler>(), 60));
		WatermarkTag tag = new GameObject("Watermark").AddComponent<WatermarkTag>();
		// A 64 by 64 texture in Unity's default RGBA32 format takes 64 * 64 * 4 = 16384 bytes, the
		// least the high watermark must reach when sampling is on.
		Texture2D texture = new Texture2D(64, 64);

		string log = World.Log(() => SingletonManager.Get<DebugAssetProfiler>().TakeSample());
		Assert.Equal(enabled, log.Contains("Telemetry: AssetSummary (#Scene="));
		Assert.Equal(enabled, TagText(tag).StartsWith("Watermark"));
		Assert.Equal(enabled, SingletonManager.Get<DebugAssetProfiler>().HighWatermarkTotalBytes >= 64 * 64 * 4);
		// Keeps the texture reachable until after the sample has been taken.
		GC.KeepAlive(texture);
	}
}
