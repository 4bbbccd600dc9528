// Stand-in for the Unity engine (UnityEngine): Time. Every frame run by Engine advances the clock
// by the same fixed step (Engine.FrameStep, 1/30 s by default), so runs repeat exactly; the real
// time since start-up advances by the same unscaled step.
namespace UnityEngine
{
	public static class Time
	{
		private static double s_time;
		private static double s_realtime;
		private static double s_levelLoadTime;
		private static float s_deltaTime;
		private static float s_unscaledDeltaTime;
		private static float s_timeScale = 1f;
		private static int s_frameCount;

		/// <summary>Game time of the current frame, in seconds (scaled by timeScale).</summary>
		public static float time
		{
			get { return (float)s_time; }
		}

		public static float deltaTime
		{
			get { return s_deltaTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_unscaledDeltaTime; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)s_realtime; }
		}

		public static float timeSinceLevelLoad
		{
			get { return (float)(s_time - s_levelLoadTime); }
		}

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		public static int frameCount
		{
			get { return s_frameCount; }
		}

		internal static double Internal_timeDouble
		{
			get { return s_time; }
		}

		internal static void Internal_Advance(float step, int frameCount)
		{
			s_unscaledDeltaTime = step;
			s_deltaTime = step * s_timeScale;
			s_time += s_deltaTime;
			s_realtime += step;
			s_frameCount = frameCount;
		}

		internal static void Internal_LevelLoaded()
		{
			s_levelLoadTime = s_time;
		}

		internal static void Internal_Reset()
		{
			s_time = 0;
			s_realtime = 0;
			s_levelLoadTime = 0;
			s_deltaTime = 0f;
			s_unscaledDeltaTime = 0f;
			s_timeScale = 1f;
			s_frameCount = 0;
		}
	}
}
