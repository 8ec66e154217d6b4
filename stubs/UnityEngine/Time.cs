// Stand-in for the game engine's Time (UnityEngine): simulated and deterministic; the host steps
// frames of a set length, timeScale scales game time, fixed steps run at fixedDeltaTime.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_time;
		internal static double s_fixedTime;
		internal static double s_realtime;
		internal static double s_levelLoadTime;
		internal static float s_deltaTime;
		internal static float s_frameDeltaTime;
		internal static bool s_inFixedStep;

		internal static void Reset()
		{
			s_time = s_fixedTime = s_realtime = s_levelLoadTime = 0.0;
			s_deltaTime = s_frameDeltaTime = 0.0f;
			s_inFixedStep = false;
			frameCount = 0;
			timeScale = 1.0f;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1.0f / 3.0f;
			captureFramerate = 0;
		}

		public static float time
		{
			get { return s_inFixedStep ? (float)s_fixedTime : (float)s_time; }
		}

		public static float fixedTime
		{
			get { return (float)s_fixedTime; }
		}

		public static float deltaTime
		{
			get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; }
		}

		public static float smoothDeltaTime
		{
			// Gives the frame's scaled delta as it stands, with no smoothing, unlike Unity, whose
			// smoothDeltaTime is a smoothed value of deltaTime over recent frames.
			get { return s_deltaTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_frameDeltaTime; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)s_realtime; }
		}

		public static float timeSinceLevelLoad
		{
			get { return (float)( s_time - s_levelLoadTime ); }
		}

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float maximumDeltaTime { get; set; } = 1.0f / 3.0f;

		public static float timeScale { get; set; } = 1.0f;

		public static int captureFramerate { get; set; }

		public static int frameCount { get; internal set; }
	}
}
