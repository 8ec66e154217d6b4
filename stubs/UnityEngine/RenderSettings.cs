// Stand-in for the game engine's RenderSettings (UnityEngine): the scene's ambient light, fog and
// skybox values, held for the scripts to read.
namespace UnityEngine
{
	public enum FogMode
	{
		Linear = 1,
		Exponential = 2,
		ExponentialSquared = 3
	}

	public sealed class RenderSettings : Object
	{
		RenderSettings()
		{
		}

		public static Color ambientLight { get; set; }

		public static bool fog { get; set; }

		public static Color fogColor { get; set; }

		public static FogMode fogMode { get; set; }

		public static float fogDensity { get; set; }

		public static float fogStartDistance { get; set; }

		public static float fogEndDistance { get; set; }

		public static Material skybox { get; set; }

		internal static void Reset()
		{
			ambientLight = new Color( 0.2f, 0.2f, 0.2f, 1.0f );
			fog = false;
			fogColor = new Color( 0.5f, 0.5f, 0.5f, 1.0f );
			fogMode = FogMode.ExponentialSquared;
			fogDensity = 0.01f;
			fogStartDistance = 0.0f;
			fogEndDistance = 300.0f;
			skybox = null;
		}

		static RenderSettings()
		{
			Reset();
		}
	}
}
