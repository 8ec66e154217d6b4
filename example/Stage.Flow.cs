// The flow's part of the stage: the game's own object, the race-control prefab
// "Prefabs/RaceControl" (tagged RaceControl, kept between scenes: GameManager with its loading
// screen and music, RaceManager with its touch input and dynamic camera, SaveManager holding the
// saved campaigns, the store, social and turn-based services, the pause clock, the platform
// settings and the cloud downloads), the loading screen it fades through (Prefabs/LoadingScreen),
// the blank scene between screens, the second layout's track scenes (Track02_Blockout and its night
// form Track02_Night: the small track again, with its race objects, at night under a dim moon with
// a lamp), the debug menu "Menu" (MenuScript) and the scenes its buttons load: each track name
// builds the small track with its race objects (racers spawned by the finish line for the menu's
// players and AIs, a label of where they are, the Menu button back, the video capture's controls;
// "Track_1" instead starts a test race through RaceControlTest),
// and "SoakTest", whose buttons start the game manager's soak and load tests.
using UnityEngine;

namespace Example
{
	public static partial class Stage
	{
		public const string c_loadingScreenPrefab = "Prefabs/LoadingScreen";
		public const string c_raceControlTestScene = "Track_1";

		// The menu's track scenes (src/MenuScript.cs) but the network test track
		static readonly string[] s_debugTrackScenes =
		{
			"Track_Tutorial_1.3_Blockout",
			"Track_DJS_1",
			"Track_MAH_1",
			"Track_MAH_2",
			"Track_MAH_3",
			"Track_MAH_4",
			"Track_MJS_1",
			"Track_MJS_2",
			"Track_TJH_2_Blockout",
			"Track_TJH_3",
		};

		// The tracks the races' layouts name (src/Resources/Layouts)
		static readonly string[] s_raceTrackScenes = { "Track02_Blockout" };
		public const string c_nightTrackScene = "Track02_Night";

		static GUISkin s_debugSkin;

		static partial void RegisterFlow()
		{
			EngineHost.RegisterScene( "BlankScene", () => { } );
			EngineHost.RegisterScene( "Menu", BuildMenu );
			EngineHost.RegisterScene( "SoakTest", BuildSoakTest );
			EngineHost.RegisterScene( c_raceControlTestScene, BuildRaceControlTest );
			foreach ( string scene in s_debugTrackScenes )
			{
				EngineHost.RegisterScene( scene, BuildDebugTrack );
			}
			foreach ( string scene in s_raceTrackScenes )
			{
				EngineHost.RegisterScene( scene, () =>
				{
					BuildTrack();
					AddRaceObjects();
				} );
			}
			EngineHost.RegisterScene( c_nightTrackScene, BuildNightTrack );

			s_debugSkin = ScriptableObject.CreateInstance<GUISkin>();
			s_debugSkin.name = "DebugSkin";

			RaceControlPrefab( LoadingScreenPrefab() );
		}

		// The persistent GUI, found by name: the fade over everything while scenes load (with its
		// input blocker) and, beside it so that it can spin while the screen shows, the busy icon
		static GameObject LoadingScreenPrefab()
		{
			GameObject root = EngineHost.NewPrefab( c_loadingScreenPrefab );
			LoadscreenManager loading;
			BusyIcon busyIcon;
			Material unlit = new Material( Shader.Find( "Unlit/Transparent" ) );
			using ( EngineHost.CreatingAssets() )
			{
				GameObject loadScreen = Part( "Loadscreen", root, Vector3.zero );
				loading = loadScreen.AddComponent<LoadscreenManager>();
				loading.m_fadeColour = Color.black;
				loading.m_backgroundRenderer = Part( "Background", loadScreen, Vector3.zero ).AddComponent<MeshRenderer>();
				loading.m_foregroundRenderer = Part( "Foreground", loadScreen, Vector3.zero ).AddComponent<MeshRenderer>();
				loading.m_inputDisabler = Part( "InputDisabler", loadScreen, Vector3.zero );
				loading.m_otherRenderers = new MeshRenderer[0];

				GameObject icon = Part( "BusyIcon", root, Vector3.zero );
				icon.AddComponent<MeshRenderer>();
				busyIcon = icon.AddComponent<BusyIcon>();
				busyIcon.m_colour = Color.white;
				loading.m_busyIcon = busyIcon;
			}
			foreach ( Renderer renderer in new Renderer[] { loading.renderer, loading.m_backgroundRenderer, loading.m_foregroundRenderer, busyIcon.renderer } )
			{
				renderer.sharedMaterial = unlit;
			}
			PersistentGUI gui = root.AddComponent<PersistentGUI>();
			gui.m_busyIcon = busyIcon;
			gui.m_loadscreen = loading;
			root.AddComponent<PersistBetweenScenes>();
			return root;
		}

		static void RaceControlPrefab( GameObject _loadScreen )
		{
			RaceCampaign[] saved = System.Array.ConvertAll( s_savedCampaigns, Campaign );

			GameObject raceControl = EngineHost.NewPrefab( c_raceControlPrefab );
			raceControl.tag = "RaceControl";
			raceControl.AddComponent<PersistBetweenScenes>();
			raceControl.AddComponent<TimeEx>();
			PlatformSettings platform = raceControl.AddComponent<PlatformSettings>();
			platform.m_settings = new[] { new PlatformSettings.Settings() };
			raceControl.AddComponent<RaceCampaignDownloader>().m_campaigns = saved;
			raceControl.AddComponent<SaveManager>().m_campaigns = saved;

			RaceManager raceManager = raceControl.AddComponent<RaceManager>();
			raceManager.m_touchInputManager = raceControl.AddComponent<TouchInputManager>();
			raceManager.DynamicCamera = (GameObject)Resources.Load( c_dynamicCameraPrefab );
			raceManager.m_endOfRace = SoundBank( "EndOfRace" );

			AddSocialServices( raceControl );
			AddTurnBased( raceControl );
			raceControl.AddComponent<IAPHandler>().m_singlePlayerCampaigns = new[] { Campaign( c_singlePlayerCampaign ), Campaign( c_bonusCampaign ) };

			GameManager gameManager = raceControl.AddComponent<GameManager>();
			gameManager.m_loadScreenPrefab = _loadScreen;
			gameManager.m_musicPlayerPrefab = MusicPlayerPrefab;
			gameManager.m_menuPlaylist = MenuPlaylist;
			gameManager.m_loadScreenFadeTime = 0.5f;
			gameManager.m_blankScreenFadeTime = 0.25f;
			gameManager.m_fadeInDelay = 0.1f;
		}

		// The night track: the small track with its race objects under a dim blue moon, the sky's and
		// the spotlights' ambient light, and a lamp beside the line (its beam, flare and fan)
		static void BuildNightTrack()
		{
			BuildTrack();
			AddRaceObjects();
			UnityEngine.RenderSettings.ambientLight = new Color( 0.05f, 0.05f, 0.1f, 1.0f );
			Light moon = GameObject.FindWithTag( "MainLight" ).GetComponent<Light>();
			moon.color = new Color( 0.5f, 0.6f, 1.0f, 1.0f );
			moon.intensity = 0.4f;
			RenderSettings settings = GameObject.Find( "RenderSettings" ).GetComponent<RenderSettings>();
			settings.m_night = true;
			settings.m_skyAmbientColor = new Color( 0.2f, 0.25f, 0.4f, 1.0f );
			settings.m_skyAmbientIntensity = 0.5f;
			settings.m_spotLightAmbientColor = new Color( 1.0f, 0.9f, 0.7f, 1.0f );
			settings.m_spotLightAmbientIntensity = 0.3f;

			GameObject post = new GameObject( "LampPost" );
			post.transform.position = new Vector3( 0.0f, 0.0f, -40.0f );
			post.AddComponent<MeshRenderer>().sharedMaterial = new Material( Shader.Find( "LightBeam" ) );
			GameObject lamp = Part( "Lamp", post, new Vector3( 0.0f, 8.0f, -38.0f ) );
			Light spot = lamp.AddComponent<Light>();
			spot.type = LightType.Spot;
			post.AddComponent<LightAttachment>().m_attachment = lamp;
			Part( "Flare", lamp, lamp.transform.position ).AddComponent<StaticLightFlare>();
			Part( "Fan", lamp, lamp.transform.position ).AddComponent<StaticSpotlightFan>();
		}

		// ---- Debug ----

		static void BuildMenu()
		{
			new GameObject( "Menu" ).AddComponent<MenuScript>().guiSkin = s_debugSkin;
		}

		// A menu track: the finish line spawns the menu's players and AIs; the GUI's Menu button
		// goes back
		static void BuildDebugTrack()
		{
			BuildTrack();
			AddRaceObjects();
			new GameObject( "GUI" ).AddComponent<GUIScript>().guiSkin = s_debugSkin;
			new GameObject( "Cars" ).AddComponent<CarsLabel>();
			VideoCapture capture = new GameObject( "VideoCapture" ).AddComponent<VideoCapture>();
			capture.m_name = "Capture";
			capture.m_framerate = 30;
		}

		// Not the game's: shows where each car is and who drives it, so that `show` tells that the
		// menu's racers drive
		public sealed class CarsLabel : MonoBehaviour
		{
			void OnGUI()
			{
				foreach ( Vehicle car in FindObjectsOfType( typeof( Vehicle ) ) )
				{
					string driver = car.GetComponent<VehicleController>() != null ? "human" : "AI";
					GUILayout.Label( "car " + car.PlayerIndex + " (" + driver + ") at " + car.transform.position );
				}
			}
		}

		// The track with a test race: with no race control yet, one is made and races the event
		static void BuildRaceControlTest()
		{
			BuildTrack();
			AddRaceObjects();
			GameObject.Find( "FinishLine" ).GetComponent<FinishLine>().m_spawnVehicles = false;
			RaceControlTest test = new GameObject( "RaceControlTest" ).AddComponent<RaceControlTest>();
			test.m_raceControlPrefab = (GameObject)Resources.Load( c_raceControlPrefab );
			test.m_testEvent = Campaign( c_singlePlayerCampaign ).m_tours[0].m_races[0];
			test.m_quickStart = true;
		}

		// The debug options' async test scenes (src/TitleOptionsGUI.cs): the match's track selection
		// given the turn-based campaign, which it hands to the game manager, so the match found
		// opens on its own screens (a new one on the track selection, one under way on its view)
		static void BuildAsyncTest()
		{
			BuildFreeplayTrackSelection();
			GameObject.Find( "FreeplayTrackSelection" ).GetComponent<PipeGUI_TournamentTrackSelection>().m_testCampaign = Campaign( c_turnBasedCampaign );
		}

		// The game's soak and load tests on the single-player campaign (src/SoakTestGUI.cs)
		static void BuildSoakTest()
		{
			SoakTestGUI soakTest = new GameObject( "SoakTest" ).AddComponent<SoakTestGUI>();
			soakTest.m_raceControlPrefab = (GameObject)Resources.Load( c_raceControlPrefab );
			soakTest.m_campaign = Campaign( c_singlePlayerCampaign );
		}
	}
}
