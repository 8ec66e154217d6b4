// The stage: what the game's scenes and prefabs would hold, built in code with no art: only the
// objects, components and field values that the scripts look up or read. Each scene is
// registered under the name the code loads it by; each part of the game adds its own in a file
// of its own (Stage.<Part>.cs).
using UnityEngine;

namespace Example
{
	public static partial class Stage
	{
		public const string c_firstScene = "Boot";

		static partial void RegisterFlow();
		static partial void RegisterTrack();
		static partial void RegisterRace();
		static partial void RegisterVisuals();
		static partial void RegisterScreens();
		static partial void RegisterSocial();
		static partial void RegisterTurnBased();
		static partial void RegisterNetwork();

		public static void Register()
		{
			// The project's script execution order: a ghost's player hands it each recorded frame
			// before the ghost car updates its place on the track from it
			EngineHost.SetExecutionOrder( typeof( GhostPlayer ), -100 );
			EngineHost.RegisterScene( c_firstScene, BuildBoot );
			RegisterTrack();
			RegisterRace();
			RegisterVisuals();
			RegisterScreens();
			RegisterSocial();
			RegisterTurnBased();
			RegisterNetwork();
			// Last: the race control refers to the others' prefabs and assets
			RegisterFlow();
		}

		// The boot scene plays the intro movies, then loads the title.
		static void BuildBoot()
		{
			MoviePlayer player = new GameObject( "MoviePlayer" ).AddComponent<MoviePlayer>();
			player.m_movies = new string[0];
			player.m_nextScene = "TitleScreen";
		}
	}
}
