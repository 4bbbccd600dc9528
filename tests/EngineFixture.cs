using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time, each on a fresh world whose
// player prefs live in a folder of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
	/// <summary>What the game writes to the console while it runs.</summary>
	public static string Log(Action run)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			run();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	public static void Fresh()
	{
		string folder = Path.Combine(Path.GetTempPath(), "hsecrets-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", folder);
		Engine.Reset();
		Belviro.Core.SingletonManager.Clear();
		PlayerPrefs.DeleteAll();
	}

	public static string RepoFile(string relative)
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "src", "Game.csproj")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		return Path.Combine(dir, relative);
	}
}
