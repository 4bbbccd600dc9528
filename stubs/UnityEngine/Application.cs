// Stand-in for the Unity engine (UnityEngine): Application. The program runs as a desktop player
// (not the editor; platform LinuxPlayer unless set otherwise). Levels are the builders registered
// with Engine.RegisterScene: LoadLevel replaces the scene (at once between frames, at the end of
// the frame when asked during one), LoadLevelAsync at the start of the next frame. OpenURL only
// logs; Quit sets Engine.QuitRequested. Files live under GAME_PERSISTENT_DATA_PATH (default
// ~/.hsecrets-data) and GAME_DATA_PATH (default <program folder>/Data).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		private const RuntimePlatform DefaultPlatform = RuntimePlatform.LinuxPlayer;

		private static RuntimePlatform s_platform = DefaultPlatform;
		private static string s_loadedLevelName = string.Empty;

		/// <summary>The platform the game believes it runs on; settable by the host and the tests.</summary>
		public static RuntimePlatform platform
		{
			get { return s_platform; }
			set { s_platform = value; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isMobilePlatform
		{
			get { return s_platform == RuntimePlatform.Android || s_platform == RuntimePlatform.IPhonePlayer; }
		}

		public static string loadedLevelName
		{
			get { return s_loadedLevelName; }
		}

		public static int targetFrameRate
		{
			set { }
		}

		public static string dataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(AppContext.BaseDirectory, "Data");
				}
				return path;
			}
		}

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".hsecrets-data");
				}
				return path;
			}
		}

		public static string temporaryCachePath
		{
			get
			{
				// The engine's cache folder always exists, so files can be written straight into it.
				string path = Path.Combine(Path.GetTempPath(), "hsecrets-cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void LoadLevel(string name)
		{
			EngineRuntime.LoadLevel(name, false);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return EngineRuntime.LoadLevelAsync(levelName, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			EngineRuntime.LoadLevel(name, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return EngineRuntime.LoadLevelAsync(levelName, true);
		}

		/// <summary>No browser here: the address is only logged.</summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			Engine.Internal_RequestQuit();
		}

		internal static void Internal_SetLoadedLevel(string name)
		{
			s_loadedLevelName = name;
		}

		internal static void Internal_Reset()
		{
			s_platform = DefaultPlatform;
			s_loadedLevelName = string.Empty;
		}
	}
}
