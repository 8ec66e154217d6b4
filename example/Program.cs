// The host's part: a console program that plays the engine's role. It builds the stage, loads
// the first scene, then reads commands, one a line, from standard input or from the file named
// as its argument, stepping frames and printing the log, the scenes loaded and what is shown.
using System;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		public static int Main( string[] _args )
		{
			TextReader input = _args.Length > 0 ? File.OpenText( _args[0] ) : Console.In;
			string dataPath = Environment.GetEnvironmentVariable( "GAME_DATA_DIR" );
			if ( !string.IsNullOrEmpty( dataPath ) )
			{
				EngineHost.PersistentDataPath = dataPath;
			}
			string cloudPath = Environment.GetEnvironmentVariable( "GAME_CLOUD_DIR" );
			if ( !string.IsNullOrEmpty( cloudPath ) )
			{
				PlatformHost.CloudContainer = Path.GetFullPath( cloudPath );
			}
			string matchPath = Environment.GetEnvironmentVariable( "GAME_MATCH_DIR" );
			if ( !string.IsNullOrEmpty( matchPath ) )
			{
				PlatformHost.MatchFolder = Path.GetFullPath( matchPath );
			}
			// the device's game-service player, its ID made from its name
			string player = Environment.GetEnvironmentVariable( "GAME_PLAYER" );
			if ( !string.IsNullOrEmpty( player ) )
			{
				PlatformHost.PlayerAlias = player;
				PlatformHost.PlayerID = "G:" + player;
			}
			// a device whose graphics run no image effects
			EngineHost.SupportsImageEffects = string.IsNullOrEmpty( Environment.GetEnvironmentVariable( "GAME_NO_IMAGE_EFFECTS" ) );
			// the device's game-service account stays signed out across starts once signed out
			PlatformHost.GameCenterAccount = !File.Exists( SignedOutPath );
			EngineHost.OnLog += ( _type, _text ) => Console.WriteLine( _text );
			EngineHost.OnSceneLoaded += _name => Console.WriteLine( "[scene] " + _name );
			Stage.Register();
			EngineHost.LoadScene( Stage.c_firstScene );
			EngineHost.Step();

			string line;
			while ( !EngineHost.QuitRequested && ( line = input.ReadLine() ) != null )
			{
				line = line.Trim();
				if ( line.Length == 0 || line.StartsWith( "#" ) )
				{
					continue;
				}
				Console.WriteLine( "> " + line );
				if ( !Run( line ) )
				{
					break;
				}
			}
			EngineHost.Shutdown();
			return 0;
		}

		static string SignedOutPath
		{
			get { return Path.Combine( Application.persistentDataPath, "GameServiceSignedOut" ); }
		}

		static float Number( string _text )
		{
			return float.Parse( _text, CultureInfo.InvariantCulture );
		}

		// Runs one command; false on quit.
		static bool Run( string _line )
		{
			string[] words = _line.Split( new[] { ' ' }, 2 );
			string rest = words.Length > 1 ? words[1].Trim() : "";
			try
			{
				switch ( words[0] )
				{
				case "wait":
					EngineHost.Run( Number( rest ) );
					return true;
				case "press":
					Press( rest );
					break;
				case "set":
					int split = rest.LastIndexOf( ' ' );
					Set( rest.Substring( 0, split ), rest.Substring( split + 1 ) );
					break;
				case "touch":
					string[] xy = rest.Split( ' ' );
					EngineHost.TouchBegin( Number( xy[0] ), Number( xy[1] ) );
					break;
				case "release":
					EngineHost.TouchEnd();
					break;
				case "click":
					// "click LABEL #N" clicks the Nth control showing that label
					Match nth = Regex.Match( rest, @"^(.*) #(\d+)$" );
					if ( nth.Success )
					{
						EngineHost.ClickGUI( nth.Groups[1].Value, int.Parse( nth.Groups[2].Value ) );
					}
					else
					{
						EngineHost.ClickGUI( rest );
					}
					break;
				case "signin":
					File.Delete( SignedOutPath );
					PlatformHost.SignIn();
					break;
				case "signout":
					File.WriteAllText( SignedOutPath, "" );
					PlatformHost.SignOut();
					break;
				case "key":
					EngineHost.PressKey( (KeyCode)Enum.Parse( typeof( KeyCode ), rest, true ) );
					break;
				case "show":
					Show();
					return true;
				case "quit":
					return false;
				default:
					Console.WriteLine( "unknown command: " + words[0] );
					return true;
				}
			}
			catch ( FormatException )
			{
				Console.WriteLine( "bad arguments: " + _line );
				return true;
			}
			EngineHost.Step();
			return true;
		}

		static GameObject Find( string _name )
		{
			GameObject go = GameObject.Find( _name );
			if ( go == null )
			{
				Console.WriteLine( "no active object named " + _name );
			}
			return go;
		}

		static void Press( string _name )
		{
			GameObject go = Find( _name );
			if ( go != null && !UIHost.Press( go ) )
			{
				Console.WriteLine( _name + " is not an enabled control" );
			}
		}

		static void Set( string _name, string _value )
		{
			// an immediate-mode text field showing that text when no object has that name
			if ( GameObject.Find( _name ) == null && EngineHost.DrawnGUI.Contains( _name ) )
			{
				EngineHost.SetGUIText( _name, _value );
				return;
			}
			GameObject go = Find( _name );
			if ( go != null && !UIHost.Set( go, _value ) )
			{
				Console.WriteLine( _name + " is not a slider or text field" );
			}
		}

		static void Show()
		{
			Console.WriteLine( "[scenes] " + string.Join( ", ", EngineHost.LoadedScenes ) );
			foreach ( string text in UIHost.VisibleTexts() )
			{
				Console.WriteLine( "  " + text );
			}
			foreach ( string text in EngineHost.DrawnGUI )
			{
				Console.WriteLine( "  [gui] " + text );
			}
		}
	}
}
