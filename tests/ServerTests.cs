using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Belviro;
using Belviro.Core;
using HSecrets;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The studio's server stand-in (stubs/StudioServer) for a test, on a free port of 127.0.0.1. The
// boot scene's networking finds it through GAME_SERVER, as a run from the README would; disposing
// stops it and leaves the game offline again for the tests after.
public sealed class StudioServerRun : IDisposable
{
	public readonly StudioServer.Server Server;

	/// <summary>Serves the game data file given, else the bundled one.</summary>
	public StudioServerRun(string gameDataFile = null)
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Server = StudioServer.Server.Start(port, gameDataFile ?? World.RepoFile("src/Resources/GameData.json"));
		Environment.SetEnvironmentVariable("GAME_SERVER", Server.Address);
	}

	/// <summary>
	/// A copy of the bundled game data with the values changed: each change is a row, a column
	/// and the new value.
	/// </summary>
	public static string GameData(params string[][] changes)
	{
		JObject data = JObject.Parse(File.ReadAllText(World.RepoFile("src/Resources/GameData.json")));
		foreach (string[] change in changes)
		{
			data["Rows"][change[0]][change[1]] = change[2];
		}
		string file = Path.Combine(Path.GetTempPath(), "hsecrets-gamedata-" + Guid.NewGuid().ToString("N") + ".json");
		File.WriteAllText(file, data.ToString());
		return file;
	}

	/// <summary>Runs frames until the condition holds, giving the server's answers real time to come.</summary>
	public static bool Until(Func<bool> condition, double seconds = 10)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!condition() && clock.Elapsed.TotalSeconds < seconds)
		{
			Engine.RunFrame();
			Thread.Sleep(1);
		}
		return condition();
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_SERVER", null);
		Server.Dispose();
		World.Fresh();
		Program.Boot();
		Assert.True(Engine.RunUntil(() => SingletonManager.IsReady<SetupNetworking>() && !SetupNetworking.IsNetworkReady, 600));
	}
}

public class ServerTests
{
	// Game data that turns cloud save on, with a second between uploads.
	private static readonly string[][] CloudSave =
	{
		new[] { "ServerRequestSettings", "CloudSaveEnabled", "true" },
		new[] { "ServerRequestSettings", "SaveWaitIntervalBetweenSyncInSeconds", "1" },
	};

	// Boots the game on a new device (a data folder of its own) and waits for its save game.
	private static SaveGame BootDevice()
	{
		World.Fresh();
		Program.Boot();
		Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<SaveGameBehaviour>()));
		return SingletonManager.Get<SaveGameBehaviour>().Data;
	}

	// The game quits and starts again on the same device.
	private static void Restart()
	{
		PlayerPrefs.Save();
		Engine.Reset();
		SingletonManager.Clear();
		Program.Boot();
	}

	// The requests of a service (VERSION for the game's version in the path).
	private static int Count(StudioServerRun run, string request)
	{
		Regex pattern = new Regex("^" + Regex.Escape(request).Replace("VERSION", "[^/]+") + "$");
		lock (run.Server.Requests)
		{
			return run.Server.Requests.Count(pattern.IsMatch);
		}
	}

	private static bool Uploaded(StudioServerRun run, int uploads)
	{
		return StudioServerRun.Until(() => Count(run, "POST /api/v1/savegame/VERSION/save") >= uploads);
	}

	[Fact]
	public void ServedGameDataReplacesTheBundledAndIsCachedForAnOfflineStart()
	{
		using (new StudioServerRun(StudioServerRun.GameData(new[] { "Energy", "EnergyStartAmount", "130" })))
		{
			World.Fresh();
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<SettingData>()));
			Assert.True(SetupNetworking.IsNetworkReady);
			Assert.InRange((SetupNetworking.ServerTimeUtcNow - DateTime.UtcNow).TotalSeconds, -2, 2);
			Assert.Equal(130, SingletonManager.Get<SettingData>().EnergyStartAmount);

			Environment.SetEnvironmentVariable("GAME_SERVER", null);
			Restart();
			Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<SettingData>()));
			Assert.False(SetupNetworking.IsNetworkReady);
			Assert.Equal(130, SingletonManager.Get<SettingData>().EnergyStartAmount);
		}
	}

	[Fact]
	public void ServedGameDataAskingForAnUpgradeStopsAtTheFatalError()
	{
		using (new StudioServerRun(StudioServerRun.GameData(new[] { "Version", "LowestValidVersion", "2.0.0" })))
		{
			World.Fresh();
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "FatalErrorScene"));
			Assert.False(SingletonManager.IsReady<SettingData>());
		}
	}

	[Fact]
	public void ASaveReachesTheServerAndComesBackOnAnotherDevice()
	{
		using (StudioServerRun run = new StudioServerRun(StudioServerRun.GameData(CloudSave)))
		{
			SaveGame save = BootDevice();
			Assert.True(SingletonManager.Get<SettingData>().IsCloudSaveEnabled);
			Assert.True(Uploaded(run, 1));
			save.DecreaseEnergy(10);
			Assert.True(Uploaded(run, 2));

			Assert.Equal(100, BootDevice().Energy);
		}
	}

	[Fact]
	public void ACloudSaveFromANewerGameVersionStopsAtTheFatalError()
	{
		using (StudioServerRun run = new StudioServerRun(StudioServerRun.GameData(CloudSave)))
		{
			World.Fresh();
			string settings = File.ReadAllText(World.RepoFile("src/Resources/ApplicationSettings.json"));
			Resources.Register("ApplicationSettings", new TextAsset(settings.Replace("\"1.0.0\"", "\"1.1.0\"")));
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<SaveGameBehaviour>()));
			Assert.True(Uploaded(run, 1));

			World.Fresh();
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "FatalErrorScene"));
			Assert.False(SingletonManager.IsReady<SaveGameBehaviour>());
		}
	}
}
