// The visuals' part of the stage: the blank materials and the atlas that the vehicle visuals and
// the grapple steam load by path, and the music player prefab and menu playlist that the race
// control prefab refers to (MusicPlayerPrefab, MenuPlaylist).
using UnityEngine;

namespace Example
{
	public static partial class Stage
	{
		public static GameObject MusicPlayerPrefab { get; private set; }
		public static Playlist MenuPlaylist { get; private set; }

		static readonly string[] s_materialPaths =
		{
			"Materials/TrailGrapple",
			"Materials/TrailGrappleShadow",
			"Materials/SnowSpray",
			"Materials/GrappleSteam",
		};

		static partial void RegisterVisuals()
		{
			foreach ( string path in s_materialPaths )
			{
				Material material = new Material( Shader.Find( path ) );
				material.name = System.IO.Path.GetFileName( path );
				EngineHost.RegisterResource( path, material );
			}

			// The snow spray sheet: 4 x 4 frames, looped at 20 frames a second.
			SimpleAtlas atlas = ScriptableObject.CreateInstance<SimpleAtlas>();
			atlas.name = "SnowSprayAtlas";
			atlas.m_framesX = 4;
			atlas.m_framesY = 4;
			SimpleAtlas.Animation spray = new SimpleAtlas.Animation();
			spray.m_beginFrame = 0;
			spray.m_endFrame = 16;
			spray.m_frameRate = 20.0f;
			atlas.m_animations = new SimpleAtlas.Animation[] { spray };
			EngineHost.RegisterResource( "Atlases/SnowSprayAtlas", atlas );

			// The menu music: one silent two-minute track.
			MenuPlaylist = ScriptableObject.CreateInstance<Playlist>();
			MenuPlaylist.name = "MenuPlaylist";
			MenuPlaylist.m_tracks = new AudioClip[] { AudioClip.Create( "MenuTheme", 120 * 44100, 2, 44100, false, true ) };

			MusicPlayerPrefab = EngineHost.NewPrefab( "Prefabs/MusicPlayer" );
			MusicPlayerPrefab.AddComponent<AudioSource>();
			MusicPlayer musicPlayer = MusicPlayerPrefab.AddComponent<MusicPlayer>();
			musicPlayer.m_fanfare = AudioClip.Create( "Fanfare", 5 * 44100, 2, 44100, false, false );
			MusicPlayerPrefab.AddComponent<PersistBetweenScenes>();
		}
	}
}
