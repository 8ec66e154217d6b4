// Stand-in for the game engine's Screen (UnityEngine): the size is the host's.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; internal set; } = 1024;

		public static int height { get; internal set; } = 768;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static float dpi
		{
			get { return 132.0f; }
		}
	}
}
