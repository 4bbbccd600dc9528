// Stand-in for the Unity engine (UnityEngine): Time. Every frame run by Engine advances the clock
// by the same fixed step (Engine.FrameStep, 1/30 s by default), so runs repeat exactly; the real
// time since start-up advances by the same unscaled step.
namespace UnityEngine
{
	public static class Time
	{
		private static double s_time;
		private static double s_realtime;
		private static float s_deltaTime;
		private static float s_timeScale = 1f;

		/// <summary>Game time of the current frame, in seconds (scaled by timeScale).</summary>
		public static float time
		{
			get { return (float)s_time; }
		}

		public static float deltaTime
		{
			get { return s_deltaTime; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)s_realtime; }
		}

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		internal static double Internal_timeDouble
		{
			get { return s_time; }
		}

		internal static void Internal_Advance(float step)
		{
			s_deltaTime = step * s_timeScale;
			s_time += s_deltaTime;
			s_realtime += step;
		}

		internal static void Internal_Reset()
		{
			s_time = 0;
			s_realtime = 0;
			s_deltaTime = 0f;
			s_timeScale = 1f;
		}
	}
}
