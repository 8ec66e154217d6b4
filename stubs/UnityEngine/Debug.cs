// Stand-in for the game engine's Debug (UnityEngine): log lines go to the host (EngineHost.Log).
namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		/// <summary>
		/// Always true here; Unity gives false in release builds.
		/// </summary>
		public static bool isDebugBuild
		{
			get { return true; }
		}

		public static void Log( object _message )
		{
			EngineHost.Write( LogType.Log, _message );
		}

		public static void Log( object _message, Object _context )
		{
			EngineHost.Write( LogType.Log, _message );
		}

		public static void LogWarning( object _message )
		{
			EngineHost.Write( LogType.Warning, _message );
		}

		public static void LogWarning( object _message, Object _context )
		{
			EngineHost.Write( LogType.Warning, _message );
		}

		public static void LogError( object _message )
		{
			EngineHost.Write( LogType.Error, _message );
		}

		public static void LogError( object _message, Object _context )
		{
			EngineHost.Write( LogType.Error, _message );
		}

		public static void LogException( System.Exception _exception )
		{
			EngineHost.Write( LogType.Exception, _exception );
		}

		/// <summary>
		/// Empty in this stub; Unity draws these lines in the Scene view.
		/// </summary>
		public static void DrawLine( Vector3 _start, Vector3 _end )
		{
		}

		public static void DrawLine( Vector3 _start, Vector3 _end, Color _colour )
		{
		}

		public static void DrawRay( Vector3 _start, Vector3 _dir )
		{
		}

		public static void DrawRay( Vector3 _start, Vector3 _dir, Color _colour )
		{
		}

		public static void Break()
		{
		}
	}
}
