// The visuals' part of the stage: the blank materials and the atlas that the vehicle visuals, the
// shadows, the skid marks, the player marker and the grapple steam load by path, the particle
// prefabs the tracks' render settings emit sparks, track snow and mini rewards through
// (Prefabs/Particles/Spark, TrackSnow, MiniReward), the music player prefab and menu playlist that
// the race control prefab refers to (MusicPlayerPrefab, MenuPlaylist), and the blank sounds the
// other parts give their sound fields (Sound, SoundBank).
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
			"Materials/PlayerIdentifier",
			"Materials/Shadow",
			"Materials/ShadowBlob",
			"Materials/SkidMark",
		};

		public const string c_sparkPrefab = "Prefabs/Particles/Spark";
		public const string c_trackSnowPrefab = "Prefabs/Particles/TrackSnow";
		public const string c_miniRewardPrefab = "Prefabs/Particles/MiniReward";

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

			// The emitters the render settings copy and draw through their own particle systems;
			// the code emits each particle itself
			Material particles = new Material( Shader.Find( "Particles/Additive" ) );
			foreach ( string path in new[] { c_sparkPrefab, c_trackSnowPrefab, c_miniRewardPrefab } )
			{
				GameObject prefab = EngineHost.NewPrefab( path );
				prefab.AddComponent<ParticleEmitter>().emit = false;
				prefab.AddComponent<ParticleAnimator>();
				prefab.AddComponent<ParticleRenderer>().sharedMaterial = particles;
			}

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

		// A blank placeholder sound: a second of silence
		public static AudioClip Sound( string _name )
		{
			return AudioClip.Create( _name, 44100, 1, 44100, true, false );
		}

		// A sound bank of one blank sound
		public static AudioBank SoundBank( string _name )
		{
			AudioBank bank = ScriptableObject.CreateInstance<AudioBank>();
			bank.name = _name;
			bank.m_clips = new[] { Sound( _name ) };
			return bank;
		}
	}
}
