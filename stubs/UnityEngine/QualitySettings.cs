// Stand-in for the game engine's QualitySettings (UnityEngine): the quality values, held.
namespace UnityEngine
{
	public sealed class QualitySettings : Object
	{
		QualitySettings()
		{
		}

		static int s_level = 3;

		public static string[] names
		{
			get { return new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; }
		}

		public static int antiAliasing { get; set; }

		public static int vSyncCount { get; set; } = 1;

		public static int pixelLightCount { get; set; } = 2;

		public static int GetQualityLevel()
		{
			return s_level;
		}

		public static void SetQualityLevel( int _index )
		{
			s_level = Mathf.Clamp( _index, 0, names.Length - 1 );
		}

		/// <summary>
		/// Unlike Unity, _applyExpensiveChanges is ignored, and a level change leaves antiAliasing,
		/// vSyncCount and pixelLightCount as they were.
		/// </summary>
		public static void SetQualityLevel( int _index, bool _applyExpensiveChanges )
		{
			SetQualityLevel( _index );
		}

		internal static void Reset()
		{
			s_level = 3;
			antiAliasing = 0;
			vSyncCount = 1;
			pixelLightCount = 2;
		}
	}
}
