using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Belviro;
using Belviro.Core;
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
	[Fact]
	public void WithTheServerTheGameIsOnlineOnItsClockAndTakesItsGameData()
	{
		using (new StudioServerRun(StudioServerRun.GameData(new[] { "Energy", "EnergyStartAmount", "130" })))
		{
			World.Fresh();
			Program.Boot();
			Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<HSecrets.SettingData>()));

			Assert.True(SetupNetworking.IsNetworkReady);
			Assert.InRange((SetupNetworking.ServerTimeUtcNow - DateTime.UtcNow).TotalSeconds, -2, 2);
			Assert.Equal(130, SingletonManager.Get<HSecrets.SettingData>().EnergyStartAmount);
		}
	}
}
