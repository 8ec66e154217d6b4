// Stand-in for the game engine's Application (UnityEngine): scenes load by name from the host's
// registry at the end of the frame; URLs and script calls are logged; a screenshot is logged and
// written as a blank PNG.
namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public static class Application
	{
		public static void LoadLevel( string _name )
		{
			Engine.RequestLevel( _name, false );
		}

		public static void LoadLevel( int _index )
		{
			LoadLevel( _index >= 0 && _index < Engine.s_sceneNames.Count ? Engine.s_sceneNames[_index] : "#" + _index );
		}

		public static void LoadLevelAdditive( string _name )
		{
			Engine.RequestLevel( _name, true );
		}

		public static AsyncOperation LoadLevelAsync( string _name )
		{
			return Engine.RequestLevel( _name, false );
		}

		public static AsyncOperation LoadLevelAdditiveAsync( string _name )
		{
			return Engine.RequestLevel( _name, true );
		}

		public static int loadedLevel
		{
			get { return Engine.s_loadedLevel; }
		}

		public static string loadedLevelName
		{
			get { return Engine.s_loadedLevelName; }
		}

		public static int levelCount
		{
			get { return Engine.s_sceneNames.Count; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.IPhonePlayer; }
		}

		public static string persistentDataPath
		{
			get { return System.IO.Directory.CreateDirectory( EngineHost.PersistentDataPath ).FullName; }
		}

		public static string temporaryCachePath
		{
			get { return System.IO.Path.Combine( EngineHost.PersistentDataPath, "Cache" ); }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static NetworkReachability internetReachability
		{
			get { return EngineHost.InternetReachability; }
		}

		public static void OpenURL( string _url )
		{
			Debug.Log( "[Application.OpenURL] " + _url );
		}

		public static void ExternalEval( string _script )
		{
			Debug.Log( "[Application.ExternalEval] " + _script );
		}

		// Nothing is drawn: the screen's size in cleared pixels, written as the device's engine
		// writes it, under persistentDataPath unless the name is a full path.
		public static void CaptureScreenshot( string _filename )
		{
			Debug.Log( "[Application.CaptureScreenshot] " + _filename );
			Texture2D frame = new Texture2D( Screen.width, Screen.height );
			System.IO.File.WriteAllBytes( System.IO.Path.Combine( persistentDataPath, _filename ), frame.EncodeToPNG() );
		}

		public static void Quit()
		{
			EngineHost.QuitRequested = true;
			Debug.Log( "[Application.Quit]" );
		}
	}
}
