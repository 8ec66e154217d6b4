/*
 * Drives the game's screen flow as a single persistent component: it loads menu and race scenes
 * behind a fading load screen, runs races in coroutines, and records campaign progress. UI scripts
 * call its public handlers (campaign, tour and race selection, back and forward), and race
 * components report back by message (RaceEvent_Replay, RaceEvent_NextScreen and others), which set
 * flags that the running coroutines poll. Each menu transition fades out, loads BlankScene, loads
 * the target scene, configures its UIController and fades back in. m_nextScreen and m_prevScreen
 * record where GoForward, GoBack and the end of a race lead. Campaign, tour, save data and unlock
 * flags are shared between these coroutines until GotoTitleScreen clears them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Gameplay/Game Manager")]
[RequireComponent(typeof(RaceManager))]
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Created in Awake from m_loadScreenPrefab and destroyed in OnDestroy; m_loadScreen and
	/// m_busyIcon are found among its children.
	/// </summary>
	private GameObject m_loadingScreenGO = null;
	private LoadscreenManager m_loadScreen = null;
	private BusyIcon m_busyIcon = null;
	private GameObject m_musicPlayerGO = null;
	
	private RaceManager m_raceManager = null;
	private TurnBasedMatchManager m_turnBasedMatchManager = null;
	
	public GameObject m_loadScreenPrefab = null;
	public GameObject m_musicPlayerPrefab = null;
	public Playlist m_menuPlaylist = null;

	public float m_loadScreenFadeTime = 0.0f;
	public float m_blankScreenFadeTime = 0.0f;
	public float m_fadeInDelay = 0.0f;
	
	private bool m_raceCompleted = false;
	private bool m_nextRace = false;
	
	const string c_tourSelectionScene = "TourSelection";
	const string c_raceSelectionScene = "RaceSelection";
	
	/// <summary>
	/// Targets for HandlePrevScreen and HandleNextScreen; each screen coroutine sets them after
	/// loading its scene.
	/// </summary>
	private ScreenType m_prevScreen;
	private ScreenType m_nextScreen;
	
	private RaceCampaign m_campaign = null;
	private RaceTour m_tour = null;
	private RaceEvent m_race = null;
	
	private SaveManager m_saveManager = null;
	private RaceCampaignSave m_saveData = null;
	/// <summary>
	/// Clone of the tour's save data taken in RaceSelected before a single-player race, so
	/// RunRaceSelection can show the tour's pre-race state and then play a fanfare for what
	/// changed.
	/// </summary>
	private RaceCampaignSave.RaceTourSaveData m_previousSaveState = null;
	/// <summary>
	/// Unlock flags OR-ed together by UpdateSaveData across races; cleared when a race is selected,
	/// on access-all-areas and on return to the title screen.
	/// </summary>
	private RaceCampaignSave.UnlockFlags m_unlocks = 0;
	
	private bool m_reverseTrack = false;
	
	public struct TournamentScores
	{
		public int m_points;
		public int m_lastResult;
	}
	
	private TournamentScores[] m_tournamentScores = null;
	
	public static bool s_slowLoading = false;
	
	public interface IFreeplayRaceSequence
	{
		bool IsEmpty {get;}
		RaceEvent NextEvent {get;}
		int NumEvents {get;}
		bool IsFinite {get;}
	}
	
	/// <summary>
	/// Freeplay configuration set from outside through the properties at the end of the class. The
	/// default masks use bit 0 for the one human and bits 1 to 3 (1 | 14 = 15) for three AIs.
	/// </summary>
	private IFreeplayRaceSequence m_freeplayRaceSequence = null;
	private AIDifficulty m_freeplayAiDifficulty;
	private int m_freeplayHumanPlayerMask = 1;
	private int m_freeplayAIPlayerMask = 14;
	
	private bool m_freeplayRunning = false;
	
	/// <summary>
	/// Tags itself as the one RaceControl instance: if another object with that tag exists it logs
	/// and destroys its own game object, otherwise it creates the load screen and, when a prefab is
	/// set, the music player.
	/// </summary>
	void Awake()
	{
		// Low priority for background loading, which the async scene loads below use.
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		
		GameObject[] raceControls = GameObject.FindGameObjectsWithTag("RaceControl");
		
		if(raceControls.Length > 1)
		{
			Debug.LogError("There should only be one instance of RaceControl");
			Destroy(this.gameObject);
		}
		else
		{
			m_loadingScreenGO = GameObject.Instantiate(m_loadScreenPrefab) as GameObject;
			m_loadScreen = m_loadingScreenGO.GetComponentInChildren<LoadscreenManager>();
			m_busyIcon = m_loadingScreenGO.GetComponentInChildren<BusyIcon>();
			
			if(m_musicPlayerPrefab != null)
			{
				m_musicPlayerGO = GameObject.Instantiate(m_musicPlayerPrefab) as GameObject;
			}
		}
		
		m_raceManager = GetComponent<RaceManager>();
		m_turnBasedMatchManager = GetComponent<TurnBasedMatchManager>();
		
		m_saveManager = GetComponent<SaveManager>();
	}
	
	void Start()
	{
		StartMusic();
	}
	
	void OnDestroy()
	{
		if(m_loadingScreenGO != null)
		{
			Destroy(m_loadingScreenGO);
		}
		
		if(m_musicPlayerGO != null)
		{
			Destroy(m_musicPlayerGO);
		}
	}
	
	/// <summary>
	/// When m_reverseTrack was set by LoadRaceBase before a scene load, the newly loaded track is
	/// reversed.
	/// </summary>
	void OnLevelWasLoaded()
	{
		if(m_reverseTrack == true)
		{
			TrackUtils.ReverseTrack();
		}
	}
	
	/// <summary>
	/// Progress is written whenever the application is paused, not only at the end of a race.
	/// </summary>
	void OnApplicationPause(bool _pause)
	{
		if(_pause == true)
		{
			UpdateSaveData();
		}
		
		return;
	}
	
	public RaceCampaignSave SaveData
	{
		get{return m_saveData;}
	}
	
	/// <summary>
	/// Uses the campaign's stored save if the SaveManager has one; otherwise a fresh
	/// RaceCampaignSave component is attached to this object, and GotoTitleScreen later flushes and
	/// destroys it. Turn-based campaigns start a new match only when it has no races yet and it is
	/// this player's turn; otherwise they resume the match view, and nothing is started when no
	/// match data exists.
	/// </summary>
	public void OnCampaignSelected(RaceCampaign _campaign)
	{
		m_campaign = _campaign;
		m_tour = null;
		m_race = null;
		
		m_saveData = m_saveManager.GetSave(m_campaign);
		if(m_saveData == null)
		{
			m_saveData = this.gameObject.AddComponent<RaceCampaignSave>();
			m_saveData.SetCampaign(_campaign, null);
		}
		
		switch(_campaign.m_type)
		{
			case RaceCampaign.Type.SinglePlayer: StartCoroutine(RunSinglePlayerRaceCampaign()); break;
			case RaceCampaign.Type.Multiplayer: StartCoroutine(RunMultiplayerRaceCampaign()); break;
			case RaceCampaign.Type.TurnBased:
				if(m_turnBasedMatchManager != null && m_turnBasedMatchManager.CurrentMatchData != null)
				{
					if(m_turnBasedMatchManager.CurrentMatchData.NumRaces == 0 && m_turnBasedMatchManager.IsCurrentPlayersTurn())
					{
						StartCoroutine(StartNewTurnBasedRaceCampaign());
					}
					else
					{
						StartCoroutine(ResumeTurnBasedRaceCampaign());
					}
				}
				
				break;
		}
	}
	
	/// <summary>
	/// Same campaign and save setup as OnCampaignSelected, but no scene is loaded and no coroutine
	/// is started.
	/// </summary>
	public void OnCampaignSelected_NoLoad(RaceCampaign _campaign)
	{
		m_campaign = _campaign;
		m_tour = null;
		m_race = null;
		
		m_saveData = m_saveManager.GetSave(m_campaign);
		if(m_saveData == null)
		{
			m_saveData = this.gameObject.AddComponent<RaceCampaignSave>();
			m_saveData.SetCampaign(_campaign, null);
		}
	}
	
	public void StartLoadTest(RaceCampaign _campaign)
	{
		m_campaign = _campaign;
		
		m_saveData = this.gameObject.AddComponent<RaceCampaignSave>();
		m_saveData.SetCampaign(_campaign, null);
			
		StartCoroutine(RunLoadTest());
	}
	
	/// <summary>
	/// Loads every race of every tour in turn, base scenes then extras, without running any race.
	/// </summary>
	IEnumerator RunLoadTest()
	{
		foreach(RaceTour tour in m_campaign.m_tours)
		{
			foreach(RaceEvent race in tour.m_races)
			{
				yield return StartCoroutine(LoadRaceBase(race));
				yield return StartCoroutine(LoadRaceExtras(race));
			}
		}
	}
	
	/// <summary>
	/// With a tour, 50 races are run from it; without one, every tour of the campaign is cycled
	/// without end.
	/// </summary>
	public void StartSoakTest(RaceCampaign _campaign, RaceTour _tour)
	{
		m_campaign = _campaign;
		
		m_saveData = this.gameObject.AddComponent<RaceCampaignSave>();
		m_saveData.SetCampaign(_campaign, null);
		
		if(_tour != null)
		{
			StartCoroutine(RunSoakTest(_tour, 50));
		}
		else
		{
			StartCoroutine(RunSoakTest());
		}
	}
	
	/// <summary>
	/// Races run with AI driving the human slots and auto-finish enabled, and both are switched off
	/// at the end. _numTests of 0 means one pass over the tour; a larger count wraps with t %
	/// length, so 50 tests on a 3-race tour run races 0,1,2,0,... Pickups and Tutorial races are
	/// skipped but still use up a test.
	/// </summary>
	IEnumerator RunSoakTest(RaceTour _tour, int _numTests)
	{
		PersistentState state = PersistentState.Get();
		state.m_aiControlHumans = true;
		state.aiDifficulty = AIDifficulty.Hard;
		m_raceManager.AutoFinish = true;
		
		m_tour = _tour;
		m_nextScreen = ScreenType.None;
		
		int numTests = (_numTests > 0) ? _numTests : _tour.m_races.Length;
		for(int t = 0; t < numTests; ++t)
		{
			int raceIndex = t % _tour.m_races.Length;
			RaceEvent race = _tour.m_races[raceIndex];
		
			switch(race.m_objective)
			{
				case RaceEvent.ObjectiveType.Pickups:
				case RaceEvent.ObjectiveType.Tutorial:
				{
					continue;
				}
			}
			
			yield return StartCoroutine(RunSinglePlayerRaceEvent(race, false));
		}
		
		state.m_aiControlHumans = false;
		m_raceManager.AutoFinish = false;
	}
	
	IEnumerator RunSoakTest()
	{
		while(true)
		{
			foreach(RaceTour tour in m_campaign.m_tours)
			{
				yield return StartCoroutine(RunSoakTest(tour, 0));
			}
		}
	}
	
	public void OnOptionsSelected()
	{
		StartCoroutine(GotoScreenSimple("OptionsScreen"));
	}

	public void OnCreditsSelected()
	{
		StartCoroutine(GotoScreenSimple("CreditsScreen"));
	}

	public void OnOptionsReturnToMainMenu()
	{
		StartCoroutine(GotoTitleScreen());
	}
	
	public void OnFreeplayOptionsGoBack()
	{
		StartCoroutine(GotoTitleScreen());
	}
	
	/// <summary>
	/// Unlocks everything through the SaveManager, drops the pending fanfare state, and reloads
	/// whichever selection screen is current, detected by the UIController component present.
	/// </summary>
	public bool OnAccessAllAreas()
	{
		if(m_saveManager == null)
		{
			return false;
		}
		
		m_saveManager.OnAccessAllAreas();
		m_previousSaveState = null;
		m_unlocks = 0;
		
		GameObject uiController = GameObject.FindGameObjectWithTag("UIController");
		if(uiController != null)
		{
			if(uiController.GetComponent<PipeGUI_RaceSelectionUIController>())
			{
				StartCoroutine(RunRaceSelection(m_tour));
			}
			else if(uiController.GetComponent<PipeGUI_TourPlateSelection>())
			{
				StartCoroutine(RunSinglePlayerRaceCampaign());
			}
		}
		
		return true;
	}
	
	#region Race Control
	
	/// <summary>
	/// The race is started by broadcast and then polled each frame until one of the RaceEvent_
	/// message handlers sets m_raceCompleted, after which progress is saved.
	/// </summary>
	IEnumerator RunRace(RaceEvent _raceEvent, bool _quickStart)
	{
		if(m_raceCompleted == false)
		{
			BroadcastMessage("RaceEvent_StartRace", _quickStart);
		}
		
		while(m_raceCompleted == false)
		{
			yield return null;
		}
		
		UpdateSaveData();
	}
	
	void UpdateSaveData()
	{
		if(m_saveData != null)
		{
			// Flags returned by each save update accumulate, so several races can add up to one
			// fanfare.
			m_unlocks |= m_saveData.UpdateSaveData();		
		}
	}
	
	/// <summary>
	/// Replay ends the current RunRace but leaves m_nextRace false, so RunRaceEvent2 loops and runs
	/// the race again.
	/// </summary>
	void RaceEvent_Replay()
	{
		m_raceCompleted = true;
	}
	
	void RaceEvent_NextScreen()
	{
		m_raceCompleted = true;
		m_nextRace = true;
	}
	
	/// <summary>
	/// Also clears m_freeplayRunning so RunFreeplayRaceSequence stops after this race instead of
	/// taking the next event.
	/// </summary>
	void RaceEvent_LeaveRace()
	{
		m_raceCompleted = true;
		m_nextRace = true;
		
		m_freeplayRunning = false;
	}
	
	/// <summary>
	/// Stops every running coroutine, including any race or load in progress, before returning to
	/// the title screen.
	/// </summary>
	void RaceEvent_ReturnToMainMenu()
	{
		StopAllCoroutines();
		
		StartMusic();
		
		FlushSocialUpdates();
		
		StartCoroutine(GotoTitleScreen());
	}
	
	IEnumerator LoadRaceBase(RaceEvent _raceEvent)
	{
		// Go to the blank scene.
		
		{
			// Loading BlankScene first replaces the previous scene before the race's scenes load.
			AsyncOperation asyncOp = Application.LoadLevelAsync("BlankScene");
			yield return asyncOp;
		}
		
		// Reversal needs a layout that can reverse and either the layout or the event asking for
		// it. The flag is read by OnLevelWasLoaded and the ReverseTrack property.
		m_reverseTrack = (_raceEvent.m_layout.CanReverse == true && (_raceEvent.m_layout.m_reverseTrack == true || _raceEvent.m_forceReverseTrack == true));
		
		bool isAsync = true;
		
		// Load the ruleset scenes.
		
		bool firstScene = true;
		for(int i = 0; i < _raceEvent.m_layout.NumScenes; ++i)
		{		
			// The first scene replaces BlankScene and the rest are added to it; a scene whose name
			// matches the loaded level is not loaded again.
			string scene = _raceEvent.m_layout.GetScene(i, _raceEvent.m_variant);
			
			if(isAsync == true)
			{
				if(Application.loadedLevelName != scene)
				{
					AsyncOperation asyncOp = firstScene ? Application.LoadLevelAsync(scene) : Application.LoadLevelAdditiveAsync(scene);
					yield return asyncOp;
				}
			}
			else
			{
				if(firstScene)
				{
					Application.LoadLevel(scene);
				}
				else
				{
					Application.LoadLevelAdditive(scene);
				}
				
				yield return null;
			}
			
			// Cleared after each scene, so only the first scene load runs with the reverse flag
			// set.
			m_reverseTrack = false;
			firstScene = false;
		}
		
		// Load the GUI scene.
		
		if(isAsync == true)
		{
			// The event's GUI scene is always added last, on top of the track scenes.
			AsyncOperation asyncOp = Application.LoadLevelAdditiveAsync(_raceEvent.GUIScene);
			yield return asyncOp;
		}
		else
		{
			Application.LoadLevelAdditive(_raceEvent.GUIScene);
			yield return null;
		}
	}
	
	/// <summary>
	/// Extra scenes are loaded additively one at a time with an extra frame after each;
	/// RunRaceEvent2 calls this again before every replay.
	/// </summary>
	IEnumerator LoadRaceExtras(RaceEvent _raceEvent)
	{
		bool isAsync = true;
		
		// Load extra scenes.
		
		foreach(string scene in _raceEvent.m_extraScenes)
		{
			if(isAsync == true)
			{
				AsyncOperation asyncOp = Application.LoadLevelAdditiveAsync(scene);
				yield return asyncOp;
			}
			else
			{
				Application.LoadLevelAdditive(scene);
				yield return null;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Without a tour or save data, or when no entry is found, throwaway save data is built from
	/// the race event, so RaceManager always gets a non-null record. Mesh batching and shader
	/// warmup run after the race is prepared, while the load screen still covers the scene.
	/// </summary>
	IEnumerator PrepareRace(RaceEvent _raceEvent, bool _quickStart)
	{
		RaceCampaignSave.RaceEventSaveData saveData = null;
		
		// Find the save data for this race in the current sequences.
		
		if(m_tour != null && m_saveData != null)
		{
			saveData = m_saveData.GetSaveData(m_tour, _raceEvent);
		}
		
		// There was no valid save data from the current campaign.
		// Create one from the current race event level.
		
		if(saveData == null)
		{
			saveData = new RaceCampaignSave.RaceEventSaveData();
			saveData.InitSaveData(null, _raceEvent);
		}
		
		// Prepare the race.
		
		m_raceManager.PrepareRace(_raceEvent, saveData, _quickStart);
		yield return null;
		
		// Prepare scene.
		
		SceneSettings.RenderSettings.MeshBatcher.Batch();
		Shader.WarmupAllShaders();
		yield return null;
	}
	
	// Runs a tour. Sent from the TourSelection scene.
	IEnumerator RunTour(RaceTour _tour)
	{
		m_nextScreen = ScreenType.None;
		
		for(int i = 0; i < _tour.m_races.Length; ++i)
		{
			RaceEvent raceEvent = _tour.m_races[i];
			
			// If the save data for the tour exists, check the equivalent race, and skip if locked.
			
			if(m_saveData != null)
			{
				RaceCampaignSave.RaceEventSaveData saveData = m_saveData.GetSaveData(_tour, raceEvent);
				if(saveData.Locked == true)
				{
					continue;
				}
			}
			
			yield return StartCoroutine(RunSinglePlayerRaceEvent(raceEvent, false));
		}
		
		m_nextScreen = ScreenType.TourSelection;
		HandleNextScreen();
		
		yield return null;
	}
	
	// Runs a race with the given race event description.
	IEnumerator RunSinglePlayerRaceEvent(RaceEvent _raceEvent, bool _quickStart)
	{
		int humanMask = 1 << Settings.PlayerColour;
		int aiMask = 0;
		
		int numRacers = _raceEvent.m_numRacers;

		int numAIs = numRacers - 1;
		
		int aiColour = 0;
		while(numAIs > 0)
		{
			if(Settings.PlayerColour != aiColour)
			{
				// If more than 31 AIs were ever requested, the shift count would wrap and set bits
				// again that are already set.
				aiMask |= (1 << aiColour);
				--numAIs;
			}
			
			++aiColour;
		}
		
		_raceEvent.m_humanMask = humanMask;
		_raceEvent.m_aiMask = aiMask;
		
		return RunRaceEvent(_raceEvent, _quickStart);
	}
	
	// Runs a race event.
	// This can be run from the TourSelection, or RaceSelection scenes.
	IEnumerator RunRaceEvent(RaceEvent _raceEvent, bool _quickStart)
	{
		yield return StartCoroutine(RunRaceEvent2(_raceEvent, _quickStart));

		StartMusic();
		
		FlushSocialUpdates();
		
		HandleNextScreen();
	}
	
	// Runs a race event.
	// This can be run from the TourSelection, or RaceSelection scenes.
	IEnumerator RunRaceEvent2(RaceEvent _raceEvent, bool _quickStart)
	{
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_loadScreenFadeTime, false, 0.0f));
		
		m_raceManager.TournamentScores = m_tournamentScores;
		
		yield return StartCoroutine(LoadRaceBase(_raceEvent));
		
		bool haveRaced = false;
		
		m_nextRace = false;
		
		while(m_nextRace == false)
		{
			// Prepare for replay.
			
			if(haveRaced == true)
			{
				yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, 0.0f));
				
				// Replays reset the race in place, so objects tagged DeleteOnReplay are removed
				// before extras are loaded again.
				m_raceManager.PrepareToReplayRace();
				
				// Delete any objects with the DeleteOnReplay tag.
				// Not the nicest thing in the world but it's simple and works.
				
				GameObject[] objectsToDelete = GameObject.FindGameObjectsWithTag("DeleteOnReplay");
				if(objectsToDelete != null)
				{
					foreach(GameObject x in objectsToDelete)
					{
						Destroy(x);
					}
				}
				
				yield return null;
			}
			
			// Load the extra stuff.
			
			yield return StartCoroutine(LoadRaceExtras(_raceEvent));
				
			// Call the configuration function kind of late.
			
			BroadcastMessage("Event_ConfigureForHumanPlayers", _raceEvent.m_humanMask, SendMessageOptions.DontRequireReceiver);
			
			// Replays quick-start unless the event disables quick start; the first run uses the
			// caller's _quickStart.
			bool quickStart = _raceEvent.m_disableQuickStart == true ? false : haveRaced | _quickStart;

			yield return StartCoroutine(PrepareRace(_raceEvent, quickStart));
			
			// The first fade-in uses the load screen timing; replays use the shorter blank-screen
			// fade to colour.
			float fadeTime = haveRaced ? m_blankScreenFadeTime : m_loadScreenFadeTime;
			bool fadeToColour = haveRaced;
			
			yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, fadeTime, fadeToColour, m_fadeInDelay));
			
			// Run the race, waiting for the replay or next screen buttons.
			
			m_raceCompleted = false;
			
			yield return StartCoroutine(RunRace(_raceEvent, quickStart));
			
			// Counts down replays left for the event without going below zero.
			if(_raceEvent.m_replaysRemaining > 0)
			{
				--_raceEvent.m_replaysRemaining;
			}

			haveRaced = true;
		}

		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}
	
	// Runs a freeplay race.
	// This is the handler for the FreeplayRaceSequence.
	IEnumerator RunFreeplayRaceSequence()
	{
		int numPlayers = BitUtils.BitCount(m_freeplayHumanPlayerMask | m_freeplayAIPlayerMask);
		
		m_tournamentScores = new TournamentScores[numPlayers];
		
		m_freeplayRunning = true;
		
		int raceCount = 0;
		m_raceManager.SetRaceCount(-1, -1);
		
		while(m_freeplayRunning == true && m_freeplayRaceSequence.IsEmpty == false)
		{
			RaceEvent raceEvent = m_freeplayRaceSequence.NextEvent;
			
			// Every event taken from the sequence is overwritten with the shared freeplay
			// difficulty and player masks.
			raceEvent.m_aiDifficulty = m_freeplayAiDifficulty;
			raceEvent.m_allAIsTheSame = true;
			raceEvent.m_humanMask = m_freeplayHumanPlayerMask;
			raceEvent.m_aiMask = m_freeplayAIPlayerMask;
			
			if(m_freeplayRaceSequence.IsFinite == true)
			{
				++raceCount;
				m_raceManager.SetRaceCount(raceCount, m_freeplayRaceSequence.NumEvents);
			}
			
			yield return StartCoroutine(RunRaceEvent2(raceEvent, false));
		}
		
		m_raceManager.SetRaceCount(-1, -1);
		
		m_tournamentScores = null;
		StartMusic();
		
		FlushSocialUpdates();
		
		m_nextScreen = ScreenType.FreeplayTrackSelection;
		HandleNextScreen();
	}
	
	/// <summary>
	/// Runs one tournament race with the given scores and race position, then clears both and goes
	/// back to the async match view.
	/// </summary>
	IEnumerator RunTournamentReplay(RaceEvent _raceEvent, int _raceIndex, int _raceCount, TournamentScores[] _scores)
	{
		m_tournamentScores = _scores;
		m_raceManager.SetRaceCount(_raceIndex, _raceCount);
		
		yield return StartCoroutine(RunRaceEvent2(_raceEvent, false));
		
		m_raceManager.SetRaceCount(-1, -1);
		m_tournamentScores = null;
		StartMusic();
		
		FlushSocialUpdates();
		
		m_nextScreen = ScreenType.AsyncMatchView;
		HandleNextScreen();
	}
	
	#endregion
	
	#region SinglePlayerRaceCampaign
	
	// Runs a race selection level based on a race tour.
	// This is sent from the TourSelection scene on tour selection.
	// Fades from black, goes to the BlankScene (to make sure the loaded assets are unloaded),
	// goes to RaceSelection, then fades back in.
	IEnumerator RunRaceSelection(RaceTour _tour)
	{
		bool fadeToColour = false;
		float fadeTime = m_loadScreenFadeTime;
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, fadeTime, fadeToColour, 0.0f));
		
		Application.LoadLevel("BlankScene");
		yield return null;
		
		if(m_saveData != null)
		{
			// Cloud sync runs while BlankScene is loaded, between the two scene loads.
			m_saveData.CloudSync();
		}
		
		Application.LoadLevel(c_raceSelectionScene);
		yield return null;
		
		m_prevScreen = ScreenType.TourSelection;
		
		PipeGUI_RaceSelectionUIController gui =
			GameObjectUtils.FindComponentWithTag<PipeGUI_RaceSelectionUIController>("UIController");
		
		RaceCampaignSave.RaceTourSaveData saveData;
		
		if((m_previousSaveState != null) && (m_previousSaveState.Tour == m_tour))
		{
			saveData = m_previousSaveState;
		}
		else
		{
			m_previousSaveState = null;
			saveData = m_saveData.GetSaveData(m_tour);
		}
		
		gui.SetCampaign(m_campaign, m_saveData, m_tour, saveData);

		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, fadeTime, fadeToColour, m_fadeInDelay));
		
		if(m_previousSaveState != null)
		{
			RaceTour unlockedTour = null;
			
			if((m_unlocks & RaceCampaignSave.UnlockFlags.Tour) != 0)
			{
				unlockedTour = m_saveData.GetHighestUnlockedTour();
			}
			
			gui.PlayFanfare(m_saveData.GetSaveData(m_tour), m_busyIcon, unlockedTour);
		}
		
		m_previousSaveState = null;
	}
	
	// Runs a single player race campaign on the main menu screen.
	// Fades out to black, goes to the BlankScene, then TourSelection, and fades back in.
	IEnumerator RunSinglePlayerRaceCampaign()
	{
		m_race = null;
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, 0.5f));
		
		Application.LoadLevel("BlankScene");
		yield return null;
		
		Application.LoadLevel(c_tourSelectionScene);
		yield return null;
		
		m_prevScreen = ScreenType.MainMenu;
		
		PipeGUI_TourPlateSelection gui =
			GameObjectUtils.FindComponentWithTag<PipeGUI_TourPlateSelection>("UIController");
		
		gui.SetCampaign(m_campaign, m_saveData, m_tour);
		gui.PlayFanfare(m_saveData, m_busyIcon);
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));
	}
	
	#endregion
	
	#region MultiplayerRaceCampaign
	
	IEnumerator RunMultiplayerRaceCampaign()
	{
		yield return StartCoroutine(GotoFreeplayPlayerSelection());
	}
	
	IEnumerator GotoFreeplayPlayerSelection()
	{
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, 0.5f));
		
		Application.LoadLevel("BlankScene");
		yield return null;
		
		Application.LoadLevel("FreeplayPlayerSelection");
		yield return null;
		
		m_prevScreen = ScreenType.MainMenu;
		m_nextScreen = ScreenType.FreeplayTrackSelection;
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));
	}
	
	/// <summary>
	/// Freeplay screens chain forward: player selection leads to track selection, which leads to
	/// the race sequence; both menus use the campaign's first tour.
	/// </summary>
	IEnumerator GotoFreeplayTrackSelection()
	{
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, 0.5f));
		
		Application.LoadLevel("BlankScene");
		yield return null;
		
		Application.LoadLevel("FreeplayTrackSelection");
		yield return null;
		
		m_prevScreen = ScreenType.FreeplayPlayerSelection;
		m_nextScreen = ScreenType.FreeplayRaceSequence;
		
		PipeGUI_TournamentTrackSelection gui =
			GameObjectUtils.FindComponentWithTag<PipeGUI_TournamentTrackSelection>("UIController");
		
		gui.SetTour(m_campaign.m_tours[0]);
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));	
	}
	
	#endregion

	#region TurnBasedRaceCampaign
	
	IEnumerator StartNewTurnBasedRaceCampaign()
	{
		yield return StartCoroutine(GotoAsyncMatchSelection());	
	}
	
	IEnumerator GotoAsyncMatchSelection()
	{
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, 0.5f));
		
		Application.LoadLevel("BlankScene");
		yield return null;
		
		Application.LoadLevel("AsyncMatchSelection");
		yield return null;
		
		m_prevScreen = ScreenType.MainMenu;
		m_nextScreen = ScreenType.AsyncMatchView;
		
		PipeGUI_TournamentTrackSelection gui =
			GameObjectUtils.FindComponentWithTag<PipeGUI_TournamentTrackSelection>("UIController");
		
		gui.SetTour(m_campaign.m_tours[0]);
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));	
	}

	IEnumerator ResumeTurnBasedRaceCampaign()
	{
		yield return StartCoroutine(GotoAsyncMatchView());
	}
	
	IEnumerator GotoAsyncMatchView()
	{
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, 0.5f));
		
		Application.LoadLevel("BlankScene");
		yield return null;
		
		Application.LoadLevel("AsyncMatchView");
		yield return null;
		
		m_prevScreen = ScreenType.MainMenu;
		m_nextScreen = ScreenType.AsyncMatchView;

		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));	
	}
	#endregion
	
	#region Impl
	
	private enum ScreenType
	{
		Race,
		RaceSelection,
		TourSelection,
		MainMenu,
		FreeplayPlayerSelection,
		FreeplayTrackSelection,
		FreeplayRaceSequence,
		AsyncMatchSelection,
		AsyncMatchView,
		None,
	}
	
	/// <summary>
	/// A save that the SaveManager does not hold for this campaign was attached by this class, so
	/// it is written once and its component destroyed. All campaign, tour, unlock and freeplay
	/// state is then cleared, so the next campaign selection starts fresh.
	/// </summary>
	IEnumerator GotoTitleScreen()
	{
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, 0.5f));
		
		Application.LoadLevel("BlankScene");
		yield return null;
		
		Application.LoadLevel("TitleScreen");
		yield return null;
		
		if(m_saveData && m_saveManager.GetSave(m_campaign) == null)
		{
			m_saveData.UpdateSaveData();
			Destroy(m_saveData);
		}
		
		m_saveData = null;
		m_campaign = null;
		m_tour = null;
		m_previousSaveState = null;
		m_unlocks = 0;
		
		m_raceManager.SetRaceCount(-1, -1);
		m_tournamentScores = null;
		FreeplayRaceSequence = null;

		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));
	}
	
	// Goto screens that don't have save data or load/unload overheads.
	IEnumerator GotoScreenSimple(string _levelName)
	{
		// Waits half a second before the fade starts.
		yield return YieldCache.WaitForHalfSecond;
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(true, m_blankScreenFadeTime, true, 0.5f));
		
		Application.LoadLevel("BlankScene");
		yield return null;
		
		Application.LoadLevel(_levelName);
		yield return null;
		
		yield return StartCoroutine(m_loadScreen.ShowLoadingScreen(false, m_blankScreenFadeTime, true, m_fadeInDelay));
	}
	
	public void GoForward()
	{
		HandleNextScreen();
	}
	
	public void GoBack()
	{
		HandlePrevScreen();
	}
	
	public void GoBackToTitleScreen()
	{
		HandleScreen(ScreenType.MainMenu);
	}
	
	/// <summary>
	/// Selects the highest unlocked tour only when the Tour flag was collected, then goes back,
	/// which normally reloads race selection for that tour.
	/// </summary>
	public void GotoUnlockedTour()
	{
		if(m_saveData != null)
		{
			if((m_unlocks & RaceCampaignSave.UnlockFlags.Tour) != 0)
			{
				m_tour = m_saveData.GetHighestUnlockedTour();
			}
		}
		
		HandlePrevScreen();
	}
	
	public void TournamentReplaySelected(RaceEvent _race, int _raceIndex, int _raceCount, TournamentScores[] _scores)
	{
		StartCoroutine(RunTournamentReplay(_race, _raceIndex, _raceCount, _scores));
	}
	
	public void RaceSelected(RaceEvent _race)
	{
		RaceSelected(_race, false);
	}
	
	public void RaceSelected(RaceTour _tour, RaceEvent _race)
	{
		m_tour = _tour;
		RaceSelected(_race, false);
	}
	
	/// <summary>
	/// Single-player, or no campaign at all: a clone of the tour's save data is kept for the
	/// post-race fanfare and the flow returns to race selection, or to the title screen without a
	/// campaign. Multiplayer fills the four slots from Settings: humans take the low bits and AIs
	/// the next ones, so 2 players with AIs enabled give humanMask 3 and aiMask 15 - 3 = 12.
	/// </summary>
	public void RaceSelected(RaceEvent _race, bool _quickStart)
	{
		m_race = _race;
		
		if(m_campaign == null || m_campaign.m_type == RaceCampaign.Type.SinglePlayer)
		{
			if(m_saveData)
			{
				m_previousSaveState = m_saveData.GetSaveData(m_tour).Clone();
			}
			
			m_unlocks = 0;
			
			m_nextScreen = (m_campaign != null) ? ScreenType.RaceSelection : ScreenType.MainMenu;
			StartCoroutine(RunSinglePlayerRaceEvent(_race, _quickStart));
		}
		else if(m_campaign.m_type == RaceCampaign.Type.TurnBased)
		{
			m_nextScreen = ScreenType.AsyncMatchView;
			StartCoroutine(RunRaceEvent(_race, _quickStart));
		}
		else if(m_campaign.m_type == RaceCampaign.Type.Multiplayer)
		{
			m_nextScreen = ScreenType.FreeplayTrackSelection;
			m_tour = m_campaign.m_tours[0];
			
			int numPlayers = Settings.FreePlayNumPlayers;
			int numLaps = Settings.FreePlayNumLaps;
			int numAIs = (Settings.FreePlayEnableAIs) ? (4 - numPlayers) : 0;
			
			int humanMask = (1 << numPlayers) - 1;
			int aiMask = ((1 << (numPlayers + numAIs)) - 1) - humanMask;
			
			_race.m_numLaps = numLaps;
			_race.m_humanMask = humanMask;
			_race.m_aiMask = aiMask;
			
			StartCoroutine(RunRaceEvent(_race, _quickStart));
		}
	}
	
	/// <summary>
	/// A tutorial tour with one race skips race selection. m_nextScreen is overwritten after
	/// RaceSelected so the race returns to tour selection; this works because it is read only after
	/// the race ends.
	/// </summary>
	public void TourSelected(RaceTour _tour)
	{
		m_tour = _tour;
		
		if(_tour.m_type == RaceTour.Type.Tutorial && _tour.m_races.Length == 1)
		{
			RaceSelected(_tour.m_races[0]);
			m_nextScreen = ScreenType.TourSelection;
		}
		else
		{
			m_race = null;
			m_nextScreen = ScreenType.RaceSelection;
			StartCoroutine(RunRaceSelection(_tour));
		}
	}
	
	private void HandleNextScreen()
	{
		HandleScreen(m_nextScreen);
	}
	
	private void HandlePrevScreen()
	{
		HandleScreen(m_prevScreen);
	}
	
	/// <summary>
	/// None does nothing; Race and RaceSelection both fall through to RunRaceSelection for the
	/// current tour.
	/// </summary>
	private void HandleScreen(ScreenType _type)
	{
		if(_type == ScreenType.MainMenu)
		{
			StartCoroutine(GotoTitleScreen());
		}
		else if(_type != ScreenType.None)
		{
			if(_type == ScreenType.TourSelection)
			{
				StartCoroutine(RunSinglePlayerRaceCampaign());
			}
			else if(_type == ScreenType.FreeplayPlayerSelection)
			{
				StartCoroutine(GotoFreeplayPlayerSelection());
			}
			else if(_type == ScreenType.FreeplayTrackSelection)
			{
				StartCoroutine(GotoFreeplayTrackSelection());
			}
			else if(_type == ScreenType.FreeplayRaceSequence)
			{
				StartCoroutine(RunFreeplayRaceSequence());
			}
			else if(_type == ScreenType.AsyncMatchSelection)
			{
				StartCoroutine(GotoAsyncMatchSelection());
			}
			else if(_type == ScreenType.AsyncMatchView)
			{
				StartCoroutine(GotoAsyncMatchView());
			}
			else
			{
				StartCoroutine(RunRaceSelection(m_tour));
			}
		}
	}
	
	private void StartMusic()
	{
		if(m_musicPlayerGO != null)
		{
			m_musicPlayerGO.BroadcastMessage("TransitionToPlaylist", m_menuPlaylist);
		}
	}
	
	private void FlushSocialUpdates()
	{
		SocialManager socialManager = GetComponent<SocialManager>();
		if(socialManager == null)
		{
			return;
		}
		
		socialManager.FlushUpdates();
	}
	
	/// <summary>
	/// Bronze or better unlocks the tour's all-complete achievement and Gold or better also unlocks
	/// all-mastered; the check returns early without a SocialManager, tour or tour save data.
	/// </summary>
	public void UpdateTourAchievements()
	{
		SocialManager socialManager = GetComponent<SocialManager>();
		if(socialManager == null)
		{
			return;
		}
		
		if(m_tour == null)
		{
			return;
		}
		
		// This assumes m_saveData is set whenever m_tour is set. Awards are ordered, so Gold
		// also meets the Bronze test.
		RaceCampaignSave.RaceTourSaveData saveData = m_saveData.GetSaveData(m_tour);
		if(saveData == null)
		{
			return;
		}
		
		RaceCampaignSave.AwardType award = saveData.Award;
		
		// All races complete.
		if(award >= RaceCampaignSave.AwardType.Bronze && m_tour.m_allCompleteAchievement != null)
		{
			socialManager.UnlockAchievement(m_tour.m_allCompleteAchievement, false);
		}
		
		// All races mastered.
		if(award >= RaceCampaignSave.AwardType.Gold && m_tour.m_allMasteredAchievement != null)
		{
			socialManager.UnlockAchievement(m_tour.m_allMasteredAchievement, false);
		}
	}
	
	/// <summary>
	/// Totals are added only when the current save is set to contribute to them.
	/// </summary>
	public void UpdateTotalNuts(long _numNuts)
	{
		if(m_saveData == null)
		{
			return;
		}

		if(m_saveData.ContributesTotalNuts == false)
		{
			return;
		}
		
		m_saveManager.AddTotalNuts(_numNuts);
	} 
	
	public bool ReverseTrack
	{
		get { return m_reverseTrack; }
	}
	
	public IFreeplayRaceSequence FreeplayRaceSequence
	{
		set { m_freeplayRaceSequence = value; }
	}
	
	public AIDifficulty FreeplayAiDifficulty
	{
		get { return m_freeplayAiDifficulty; }
		set { m_freeplayAiDifficulty = value; }
	}
	
	public int FreeplayHumanPlayerMask
	{
		get { return m_freeplayHumanPlayerMask; }
		set { m_freeplayHumanPlayerMask = value; }
	}
	
	public int FreeplayAIPlayerMask
	{
		get { return m_freeplayAIPlayerMask; }
		set { m_freeplayAIPlayerMask = value; }
	}
	
	public RaceTour CurrentTour
	{
		get { return m_tour; }
	}
	
	public RaceEvent CurrentRace
	{
		get { return m_race; }
	}
	
	public SaveManager SaveManager
	{
		get { return m_saveManager; }
	}

	#endregion
}
