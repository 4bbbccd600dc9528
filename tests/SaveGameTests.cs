using System;
using System.Linq;
using Belviro;
using Belviro.Core;
using Belviro.Data;
using Belviro.Data.GameData;
using HSecrets;
using HSecrets.PowerUps;
using UnityEngine;
using Xunit;

// The save game and the persisted data under it, as the booted game keeps them in the player prefs.
public class SaveGameTests
{
	private const string SaveDataKey = "HiddenSecretsSaveGame_Data";

	// The store as a build of an older save version wrote it: up to version 51 the data was
	// encrypted with the store's first key, from 52 on with its safe key (see SetKey).
	private class OlderSaveGameDataStore : SaveGameDataStore
	{
		private readonly int m_version;

		public OlderSaveGameDataStore(int version) : base(null)
		{
			m_version = version;
		}

		protected override int Version
		{
			get { return m_version; }
		}

		protected override void AddVersionUpdaters()
		{
			byte[] key = DataCypher.DecodeKey(null);
			SetKey(key, m_version < 52 ? key : DataCypher.GetSafeKey(key));
		}
	}

	// Writes, before the game runs, the save that such a build would leave: a new game, changed.
	private static void WriteSave(int version, Action<SaveGame> change)
	{
		OlderSaveGameDataStore store = new OlderSaveGameDataStore(version);
		store.Load();
		change(store.Data);
		store.Save();
	}

	private static SaveGame Boot()
	{
		Program.Boot();
		Assert.True(Engine.RunUntil(() => SingletonManager.IsReady<SaveGameBehaviour>(), 300));
		return SingletonManager.Get<SaveGameBehaviour>().Data;
	}

	// The game quits and starts again: a new engine world on the same player prefs folder.
	private static void Restart()
	{
		PlayerPrefs.Save();
		Engine.Reset();
		SingletonManager.Clear();
	}

	[Fact]
	public void SavedProgressSurvivesARestartButAnUnsavedScoreDoesNot()
	{
		World.Fresh();
		SaveGame save = Boot();
		save.DecreaseEnergy(10);
		save.SetHighScore(500, true);
		save.SetMusicVolume(0.4f, true);
		save.SaveVolumeSettings();
		save.SetHighScore(900, false);
		save.SetHighScore(300, true);   // not higher: nothing changes and nothing is saved

		Restart();
		save = Boot();
		Assert.Equal(100, save.Energy);
		Assert.Equal(500, save.GetHighScore());
		Assert.Equal(0.4f, save.MusicVolume);
		Assert.True(save.MusicMuted);
		Assert.NotEqual(DateTime.MinValue, SingletonManager.Get<SaveGameBehaviour>().LastModified);
	}

	[Fact]
	public void AnOlderSaveIsUpgradedThroughEveryVersionAndSavedAgain()
	{
		World.Fresh();
		WriteSave(38, save =>
		{
			save.LocationStatuses.RemoveAll(location => location.Name.StartsWith("EGY_") || location.Name.StartsWith("ITA_"));
			save.PremiumCurrency = 250;
			save.RoundsPlayedForAdverts = 40;
			save.IncreasePowerups(PowerUpType.TimeFreeze, 2);
		});

		SaveGame upgraded = Boot();
		Assert.Equal(250, upgraded.PremiumCurrency);
		Assert.Equal(29, upgraded.LocationStatuses.Count);                            // 60, 65
		Assert.Equal("ITA_border", upgraded.LocationStatuses.Last().Name);
		Assert.Equal(3 - 10, upgraded.RoundsPlayedForAdverts);                        // 56
		Assert.Equal(3, upgraded.GetNumberOfPowerUpsAvaliable(PowerUpType.TimeFreeze));   // 57
		Assert.Equal(1, upgraded.GetNumberOfPowerUpsAvaliable(PowerUpType.Boosted));
		Assert.Equal(68, PlayerPrefs.GetInt("HiddenSecretsSaveGame_Version"));

		Restart();
		Assert.Equal(250, Boot().PremiumCurrency);
	}

	[Theory]
	[InlineData(38, 100001, false)]   // over the limit, caught by the updater that changes the encryption
	[InlineData(55, 100001, false)]   // over the limit, caught after upgrading
	[InlineData(68, 100, true)]       // changed outside the game
	[InlineData(69, 100, false)]      // saved by a newer build
	public void AnUnusableSaveIsRefusedAndTheGameWaitsAtTheSplash(int version, int premiumCurrency, bool tamper)
	{
		World.Fresh();
		WriteSave(version, save => save.PremiumCurrency = premiumCurrency);
		if (tamper)
		{
			// the player puts a richer save's data under the stored hash
			string hash = PlayerPrefs.GetString(SaveDataKey).Split(':')[0];
			WriteSave(version, save => save.PremiumCurrency = 90000);
			string stored = PlayerPrefs.GetString(SaveDataKey);
			PlayerPrefs.SetString(SaveDataKey, hash + stored.Substring(stored.IndexOf(':')));
		}

		Program.Boot();
		Engine.RunFrames(300);
		Assert.False(SingletonManager.IsReady<SaveGameBehaviour>());
		Assert.Null(SingletonManager.Get<SaveGameBehaviour>().Data);
		Assert.Equal("SplashHD", Application.loadedLevelName);
	}

	[Fact]
	public void EnergyRefillsStopAtTheCapButPurchasesGoBeyondIt()
	{
		World.Fresh();
		SaveGame save = Boot();

		Assert.False(save.IncreaseEnergyTimeBased(5, DateTime.UtcNow));   // 110 is above the cap of 100
		save.DecreaseEnergy(20);
		Assert.Equal(90, save.Energy);
		Assert.InRange(save.GetTimeToFullEnergy().Value.TotalSeconds, 49, 50);   // 10 units of 5 s
		save.DecreaseEnergy(500);                                                // more than held: ignored
		Assert.Equal(90, save.Energy);
		Assert.True(save.IncreaseEnergyTimeBased(25, DateTime.UtcNow));
		Assert.Equal(100, save.Energy);
		Assert.Equal(TimeSpan.Zero, save.GetTimeToFullEnergy());
		Assert.True(save.BuyEnergy(15));
		Assert.Equal(115, save.Energy);
	}

	[Fact]
	public void ALocationUnlocksOnlyStepByStep()
	{
		World.Fresh();
		SaveGame save = Boot();
		const string vault = "ENG_bankVault";

		save.StartBuildingTrackToLocation(vault);   // still locked: nothing happens
		Assert.Equal(SaveGame.LocationState.Locked, save.FindLocationStatus(vault).State);
		save.UnlockLocationWithClues(vault);
		save.FullyUnlockLocation(vault);            // tracks not built yet: nothing happens
		Assert.Equal(SaveGame.LocationState.UnlockedWithClues, save.FindLocationStatus(vault).State);
		save.StartBuildingTrackToLocation(vault);
		Assert.True(save.FindLocationStatus(vault).IsBuildingTrack());
		save.FinishBuildingTrackToLocation(vault);
		save.FullyUnlockLocation(vault);

		Assert.Equal(vault, save.GetLastUnlockedLocationName());
		Assert.Equal(3, save.GetDistanceInFrontOfPlayer("FRA_chateau"));   // tower, border, chateau; not the entrance
		Assert.Equal(0, save.GetDistanceInFrontOfPlayer("ENG_trainStation"));
	}

	[Fact]
	public void PowerUpsOpenAfterTheTutorialTheTowerAndTheirIntro()
	{
		World.Fresh();
		SaveGame save = Boot();
		foreach (SaveGame.LocationStatus location in save.LocationStatuses.Take(3))
		{
			location.State = SaveGame.LocationState.FullyUnlocked;
		}
		Assert.False(save.ShouldShowPowerUpIntroDialog());   // tutorial not finished
		save.SetTutorialState(SaveGame.TutorialState.Finished);
		Assert.True(save.ShouldShowPowerUpIntroDialog());
		Assert.False(save.ArePowerUpsAvailable());
		save.ClearShowPowerUpIntroFlag();
		Assert.True(save.ArePowerUpsAvailable());

		Assert.True(save.DecreasePowerups(PowerUpType.TimeFreeze, 5));   // more than held: none left
		Assert.Equal(0, save.GetNumberOfPowerUpsAvaliable(PowerUpType.TimeFreeze));
	}

	[Theory]
	[InlineData("0", 7)]   // a cached copy without a version (ServerTests: a newer one is used)
	[InlineData("2", 6)]   // one cached in an older format
	public void CachedGameDataIsNotUsedWhenInvalid(string cachedVersion, int cacheFormat)
	{
		World.Fresh();
		Boot();
		CloudServiceGameDataProvider provider = UnityEngine.Object.FindObjectOfType<CloudServiceGameDataProvider>();
		GameDataTable data = provider.BlobData;
		data.Rows["Version"]["Version"] = cachedVersion;
		data.Rows["Energy"]["EnergyStartAmount"] = "120";
		provider.SaveDownloadedDataToPlayerPrefs();
		PlayerPrefs.SetInt("CloudProvider_Version", cacheFormat);

		Restart();
		Program.Boot();
		Assert.True(Engine.RunUntil(() => SingletonManager.IsReady<SettingData>(), 300));
		Assert.Equal(110, SingletonManager.Get<SettingData>().EnergyStartAmount);
	}
}
