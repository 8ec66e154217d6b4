// Stand-in for the game engine's lightmap data (UnityEngine): LightmapData, LightmapSettings and
// LightmapsMode; the scene's lightmaps are whatever the stage sets.
namespace UnityEngine
{
	public enum LightmapsMode
	{
		Single = 0,
		Dual = 1,
		Directional = 2
	}

	public sealed class LightmapData
	{
		public Texture2D lightmapFar { get; set; }

		public Texture2D lightmapNear { get; set; }
	}

	public sealed class LightmapSettings : Object
	{
		LightmapSettings()
		{
		}

		public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];

		public static LightmapsMode lightmapsMode { get; set; } = LightmapsMode.Single;

		internal static void Reset()
		{
			lightmaps = new LightmapData[0];
			lightmapsMode = LightmapsMode.Single;
		}
	}
}
