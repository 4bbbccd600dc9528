// Stand-in for the Unity engine (UnityEngine): Engine, the stand-in-only driver that does the
// engine's part for the host and the tests: it runs frames, registers the scene loaders that
// Application.LoadLevel uses, builds a scene, and resets everything between tests.
//
// One frame: the clock advances one fixed step; level loads asked for with LoadLevelAsync happen;
// outside libraries' answers queued with Engine.Later run; Start runs for components that have not started; Update; coroutines; LateUpdate;
// coroutines waiting for the end of the frame; Destroy calls take effect; level loads asked for
// with LoadLevel during the frame happen; after Application.Quit, OnApplicationQuit is sent.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		private const float DefaultFrameStep = 1f / 30f;

		private static float s_frameStep = DefaultFrameStep;
		private static int s_frameCount;
		private static bool s_quitRequested;
		private static List<Action> s_later = new List<Action>();

		/// <summary>Seconds of game time (before timeScale) that each frame lasts.</summary>
		public static float FrameStep
		{
			get { return s_frameStep; }
			set { s_frameStep = value; }
		}

		/// <summary>The number of frames run since start (or the last Reset).</summary>
		public static int FrameCount
		{
			get { return s_frameCount; }
		}

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested
		{
			get { return s_quitRequested; }
			internal set { s_quitRequested = value; }
		}

		public static void RunFrame()
		{
			if (EngineRuntime.IsBusy)
			{
				throw new InvalidOperationException("Engine.RunFrame cannot run inside a frame or a scene build.");
			}
			EngineRuntime.EnterBusy();
			try
			{
				s_frameCount++;
				Time.Internal_Advance(s_frameStep);
				EngineRuntime.RunAsyncLoads();
				RunLater();
				EngineRuntime.StartPhase();
				EngineRuntime.UpdatePhase("Update");
				CoroutineScheduler.RunPhase();
				EngineRuntime.UpdatePhase("LateUpdate");
				CoroutineScheduler.RunEndOfFrame();
				EngineRuntime.ProcessDestroys();
			}
			finally
			{
				EngineRuntime.LeaveBusy();
			}
			EngineRuntime.RunSyncLoads();
			EngineRuntime.HandleQuit();
			EngineRuntime.Compact();
		}

		/// <summary>
		/// Stand-in-only: an outside library's answer (an SDK callback, a native plugin's message)
		/// runs at the start of the next frame, never inside the call that asked for it, as the
		/// device's plugins answer. Answers queued while these run wait for the frame after.
		/// </summary>
		public static void Later(Action answer)
		{
			s_later.Add(answer);
		}

		private static void RunLater()
		{
			List<Action> due = s_later;
			s_later = new List<Action>();
			foreach (Action answer in due)
			{
				try
				{
					answer();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
			{
				RunFrame();
			}
		}

		/// <summary>
		/// Runs frames until the condition holds (checked before the first frame and after each
		/// one); false when it still does not hold after maxFrames frames.
		/// </summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			if (condition())
			{
				return true;
			}
			for (int i = 0; i < maxFrames; i++)
			{
				RunFrame();
				if (condition())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Registers the builder that Application.LoadLevel(name) runs to create the level's
		/// objects. Level indices follow the order of registration.
		/// </summary>
		public static void RegisterScene(string name, Action build)
		{
			EngineRuntime.RegisterScene(name, build);
		}

		/// <summary>
		/// Runs a builder as a scene build (its components get their serialized references filled,
		/// then Awake and OnEnable), without unloading anything or renaming the level; for the
		/// start-up scene.
		/// </summary>
		public static void BuildScene(Action build)
		{
			if (EngineRuntime.IsBusy)
			{
				SceneBuild.Run(build);
				return;
			}
			EngineRuntime.EnterBusy();
			try
			{
				SceneBuild.Run(build);
			}
			finally
			{
				EngineRuntime.LeaveBusy();
			}
			EngineRuntime.RunSyncLoads();
		}

		/// <summary>
		/// Stand-in-only: the scene data's value for a serialized field of an object that a scene
		/// build creates (the field's owner, the field), or null when the scene gives it none.
		/// Objects it creates are part of the scene being built.
		/// </summary>
		public static Func<Object, FieldInfo, object> SceneValue { get; set; }

		/// <summary>
		/// Stand-in-only: marks a new object as a prefab asset: it stays out of the running scene
		/// (its components never wake), and Instantiate's copy of it is active.
		/// </summary>
		public static void MarkPrefab(GameObject prefab)
		{
			prefab.Internal_SetActiveRaw(false);
			prefab.Internal_isPrefab = true;
		}

		/// <summary>
		/// Destroys every object (with OnDisable/OnDestroy) and forgets all engine state: scene
		/// table, loaded level, clock, frame count, coroutines, pending loads and destroys, quit
		/// request, Application settings, registered resources and the player prefs cache (which
		/// reloads from its file on next use); billing (Unibill) is not initialised again.
		/// </summary>
		public static void Reset()
		{
			EngineRuntime.Reset();
			s_frameCount = 0;
			s_frameStep = DefaultFrameStep;
			s_quitRequested = false;
			s_later.Clear();
			SceneValue = null;
			Time.Internal_Reset();
			Application.Internal_Reset();
			Resources.Internal_Reset();
			PlayerPrefs.Internal_ClearCache();
			Unibiller.Internal_Reset();
		}

		internal static void Internal_RequestQuit()
		{
			s_quitRequested = true;
			if (!EngineRuntime.IsBusy)
			{
				EngineRuntime.HandleQuit();
			}
		}
	}
}
