/*
 * Runs one race from setup to results. PrepareRace spawns vehicles on the start grid, swaps in the
 * tracking camera, builds popups and starts holding cars in place; RaceEvent_StartRace then runs
 * the countdown and launches every vehicle. While racing, a 15 Hz coroutine and each lap event
 * re-sort the nested per-vehicle records into race order, and lap handling decides who has
 * finished and reports results. Once the humans are done (or, with no humans, everyone), the end
 * sequence writes save data, steps through result screens on UI input and collects ghost
 * recordings. Abort, replay and next-screen paths tear down vehicles, popups and spawned prefabs.
 */
using UnityEngine;
using System;
using System.Collections;

[AddComponentMenu("Gameplay/Race Manager")]
public class RaceManager : MonoBehaviour
{
    /// <summary>
    /// Seconds a ghost recorder keeps recording after its vehicle finishes; EndRaceSequence waits
    /// the same time before reading the recordings, so each recorder has stopped by then.
    /// </summary>
    const float c_ghostAdditionalRecordTime = 3.0f;
    /// <summary>
    /// Seconds over which a ghost vehicle's playback is stopped once it is marked finished.
    /// </summary>
    const float c_ghostStopPlaybackTime = 2.5f;

    /// <summary>
    /// Stays null unless Settings.DynamicCamera is on, so every use checks it first.
    /// </summary>
    DynamicCamera m_trackingCamera;
    public TouchInputManager m_touchInputManager;

    StartGrid m_startGrid;

    /// <summary>
    /// Indexed by player number (the Vehicle.PlayerIndex given at creation), not by position; lap
    /// events and the GetVehicle accessors look racers up here.
    /// </summary>
    VehicleInfo[] m_vehicles;
    /// <summary>
    /// The same records held in current race order, index 0 being the leader; SortVehicles reorders
    /// it in place, and end-of-race saving walks it to assign positions 1 to n.
    /// </summary>
    VehicleInfo[] m_vehiclesInRaceOrder;

    public event EventHandler OnTrackingCameraReadyEvent;
    public event EventHandler OnRaceStartCountdownEvent;
    public event EventHandler OnRaceLaunchEvent;
    public event EventHandler OnRaceAbortedEvent;
    public event EventHandler OnRaceReplayEvent;
    public event EventHandler OnRaceCompleteEvent;

    public delegate void DisplayResultsEvent(DisplayResults _display);
    public delegate void DisplayEndRaceOptionsEvent(bool _display);
    public delegate void AllowPause(bool _enable);
    public delegate bool PostponeOption();
    public delegate void OnRacePreparedEvent();
    public delegate void UpdateRaceStats(RaceStats _raceStats);
    public delegate void FinalisedRaceStats(RaceStats _raceStats);

    public event DisplayResultsEvent OnDisplayResults;
    public event DisplayEndRaceOptionsEvent OnDisplayEndRaceOptions;

    public event AllowPause OnAllowPause;
    /// <summary>
    /// Polled once per frame before launch, and the countdown stays paused while it returns true;
    /// with several subscribers only the last one's return value counts.
    /// </summary>
    public event PostponeOption PostponeLaunch;
    public event OnRacePreparedEvent OnRacePrepared;
    public event UpdateRaceStats OnUpdateRaceStats;
    public event FinalisedRaceStats OnFinalisedRaceStats;
    public event EventHandler<SaveUpdatedArgs> OnSaveUpdatedEvent;
    /// <summary>
    /// Raised once per racer in EndRaceSequence whenever that racer's save update returns
    /// improvements.
    /// </summary>
    public class SaveUpdatedArgs : EventArgs
    {
        public SaveUpdatedArgs(RaceCampaignSave.RaceEventSaveData _saveData, RaceCampaignSave.RaceStatsImproved _improvements)
        {
            SaveData = _saveData;
            Improvements = _improvements;
        }
        public RaceCampaignSave.RaceEventSaveData SaveData { get; private set; }
        public RaceCampaignSave.RaceStatsImproved Improvements { get; private set; }
    }


    public delegate void ClearResults(int numEntries);
    public event ClearResults OnClearResults;
    /// <summary>
    /// Sent once per racer as it finishes. _position is one-based, _lapsBehind is -1 for the
    /// winner, and _raceTime is the winner's total for the winner but the gap to the winner for
    /// everyone else.
    /// </summary>
    public delegate void AddRaceResult(int _position, string _name, int _playerIndex, int _colourIndex, int _lapsBehind, float _raceTime, float _bestLap, int _points);
    public event AddRaceResult OnAddRaceResult;

    public event Action<Vehicle, RaceCampaignSave.RaceEventSaveData, byte[]> OnGhostRecorded;

    /// <summary>
    /// Linear search that returns -1 when the object is not one of this race's vehicles; the index
    /// it returns is the player number the other accessors take.
    /// </summary>
    public int GetVehicleIndex(GameObject _vehicle)
    {
        for (int i = 0; i < m_vehicles.Length; i++)
        {
            if (m_vehicles[i].VehicleGO == _vehicle)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// These accessors index m_vehicles directly by player number, so they need a prepared race and
    /// an index below NumRacers.
    /// </summary>
    public Vehicle GetVehicle(int _playerIndex)
    {
        return m_vehicles[_playerIndex].Vehicle;
    }
    public float GetVehicleTimeSinceStart(int _playerIndex)
    {
        return m_vehicles[_playerIndex].TimeSinceRaceStart;
    }
    public Vector3 GetVehicleLaunchPosition(int _playerIndex)
    {
        return m_vehicles[_playerIndex].m_launchPosition;
    }

    public int GetVehicleRacePosition(int _playerIndex)
    {
        return m_vehicles[_playerIndex].RacePosition;
    }
    /// <summary>
    /// With _addRemainingTime true, the current partial lap is added to the racer's total; a racer
    /// that has already finished is left unchanged.
    /// </summary>
    public void SetVehicleFinishedNow(int _playerIndex, bool _addRemainingTime)
    {
        m_vehicles[_playerIndex].FinishNow(_addRemainingTime);
    }

    public bool AutoFinish { get; set; }
    public bool SuppressEndRaceInput { get; set; }
    /// <summary>
    /// Only stored here and exposed through RaceNumber and NumRaces.
    /// </summary>
    public void SetRaceCount(int _raceNumber, int _numRaces)
    {
        m_raceNumber = _raceNumber;
        m_numRaces = _numRaces;
    }

    /// <summary>
    /// PrepareRace resets it to Running. Lap handling and RaceComplete advance it, and the position
    /// updater and end-of-race checks read it.
    /// </summary>
    private RaceState m_raceState;
    /// <summary>
    /// Set while a HandleLapsCompleted coroutine is pending, so that several lap events in one
    /// frame share a single pass.
    /// </summary>
    private bool m_handleLapsCompleted;
    /// <summary>
    /// True from RaceEvent_StartRace until an abort; the leave, restart and main-menu UI events are
    /// ignored while it is false.
    /// </summary>
    private bool m_allowAbort;

    /// <summary>
    /// Current results screen; UIEvent_NextScreen steps it through Medals, Times and Points and
    /// back to Hide.
    /// </summary>
    private DisplayResults m_displayResults = DisplayResults.Hide;

    /// <summary>
    /// Handle of the help coroutine, or null when help is not shown; LaunchCountdown waits on it
    /// before counting down.
    /// </summary>
    Coroutine m_helpCoroutine;

    /// <summary>
    /// Localised position labels, filled in Start for positions 1 to 8. SortVehicles and lap
    /// handling index it by race-order index, so it covers race orders of up to eight vehicles.
    /// </summary>
    string[] m_positionStrings;
    private string m_popup_Lap;
    private string m_popup_FinalLap;
    private string m_popup_Finished;

    /// <summary>
    /// Per-racer bookkeeping for one race: lap counts, lap and total times, finish state and
    /// current position, plus the launch pose used by the start-line hold.
    /// </summary>
    class VehicleInfo
    {
        public Vector3 m_launchPosition;
        public Quaternion m_launchRotation;
        /// <summary>
        /// Vertical gap between where the body settled on the grid and its launch position;
        /// measured in HoldOnStartLine and kept while easing the car back.
        /// </summary>
        public float m_launchHeightOffset = 0.0f;

        /// <summary>
        /// Starts at the race's lap count and drops by one per completed lap. With a lap count of 0
        /// it goes negative and so counts the laps done.
        /// </summary>
        private int m_lapsRemaining;
        private float m_timeForCompletedLaps;
        /// <summary>
        /// Stays 0 unless FinishNow is asked to add the unfinished lap's time.
        /// </summary>
        private float m_timeForIncompletedLaps;

        /// <summary>
        /// IsHuman and AIDifficulty are read from the components present now; CreateRacers
        /// overwrites IsHuman straight afterwards from its human or AI pass.
        /// </summary>
        public VehicleInfo(GameObject _vehicle)
        {
            VehicleGO = _vehicle;
            Vehicle = _vehicle.GetComponent<Vehicle>();
            IsHuman = (VehicleGO.GetComponent<VehicleController>() != null);

            VehicleAIController vai = VehicleGO.GetComponent<VehicleAIController>();
            if (vai != null)
            {
                AIDifficulty = vai.m_difficulty;
            }
        }

        /// <summary>
        /// Orders two racers for SortVehicles: negative puts left ahead, positive puts right ahead,
        /// and 0 leaves them as they are. Any pair involving a finished racer counts as equal, so a
        /// finished racer is never moved as the key being sorted. Otherwise fewer laps remaining
        /// wins, then the higher last waypoint, then the greater distance along a shared spline.
        /// </summary>
        public static int PartialCompare(VehicleInfo left, VehicleInfo right)
        {
            if (left.IsFinished || right.IsFinished)
            {
                return 0;
            }

            // E.g. left with 2 laps remaining against right with 3 gives -1, so left ranks ahead.
            if (left.m_lapsRemaining != right.m_lapsRemaining)
            {
                return left.m_lapsRemaining - right.m_lapsRemaining;
            }

            // Both have run out of laps without yet being marked finished (FinishNow comes a frame
            // later in HandleLapsCompleted), so the smaller completed time ranks ahead. Equal
            // times give +1, since Mathf.Sign(0) returns 1.
            if (left.m_lapsRemaining == 0)
            {
                return (int)Mathf.Sign(left.m_timeForCompletedLaps - right.m_timeForCompletedLaps);
            }

            Vehicle lvehicle = left.Vehicle;
            Vehicle rvehicle = right.Vehicle;

            int lwaypoint = lvehicle.LastWaypoint;
            int rwaypoint = rvehicle.LastWaypoint;
            // A higher waypoint index means further round the lap: left on waypoint 7 and right on
            // 5 gives -2, which puts left ahead.
            if (lwaypoint != rwaypoint)
            {
                return (rwaypoint - lwaypoint);
            }

            TrackSpline lspline = lvehicle.CurrentTrackSpline;
            if (lspline != null)
            {
                TrackSpline rspline = rvehicle.CurrentTrackSpline;
                // Distance is only compared when both cars sit on the same spline; the T parameter
                // is converted to distance S with ReParamTtoS.
                if (lspline == rspline)
                {
                    float ls = lspline.ReParamTtoS(lvehicle.CurrentT);
                    float rs = rspline.ReParamTtoS(rvehicle.CurrentT);

                    // Gaps of two distance units or less count as a tie. This keeps close racers
                    // from swapping places, and popping position popups, on every update.
                    const float epsilon = 2.0f;

                    if (ls > rs + epsilon)
                    {
                        return -1;
                    }
                    if (rs > ls + epsilon)
                    {
                        return +1;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// A BestLapTime of 0 means no lap has been recorded yet, so the first lap always becomes
        /// the best. LapJustCompleted is left for HandleLapsCompleted to consume.
        /// </summary>
        public void OnLapComplete(float _lapTime)
        {
            LastLapTime = _lapTime;
            if (BestLapTime == 0.0f || _lapTime < BestLapTime)
            {
                BestLapTime = _lapTime;
            }

            m_lapsRemaining--;
            m_timeForCompletedLaps += _lapTime;

            LapJustCompleted = true;
        }

        /// <summary>
        /// Resets the racer for a new start: laps remaining go to numLaps, times go to zero, and
        /// RacePosition goes to -1 so that the first SortVehicles assigns a position without a
        /// popup. Ghost playback uses the player entry at this vehicle's colour index, and any
        /// recorder starts here.
        /// </summary>
        public void Launch(int numLaps, RaceEvent _race)
        {
            VehicleGO.BroadcastMessage("RaceEvent_Launch", SendMessageOptions.DontRequireReceiver);

            IsFinished = false;

            m_timeForCompletedLaps = 0;
            m_timeForIncompletedLaps = 0;
            m_lapsRemaining = numLaps;
            RacePosition = -1;

            Vehicle.EnableEasyRewards = _race.m_enableEasyRewards;
            Vehicle.Visuals.EmitLaunchParticles(0.40f);

            GhostPlayer gp = Vehicle.GetComponent<GhostPlayer>();
            if (gp != null)
            {
                gp.Play(_race.m_playerData[Vehicle.ColourIndex].m_ghostData);
            }

            GhostRecorder recorder = Vehicle.GetComponent<GhostRecorder>();
            if (recorder != null)
            {
                recorder.BeginRecord();
            }
        }
        /// <summary>
        /// Marks the vehicle finished. The human controller is removed, and a hard, non-adaptive AI
        /// (added if missing, except on ghosts) drives on after the line. Ghost playback fades out,
        /// and a recorder keeps going for c_ghostAdditionalRecordTime with the handbrake on. Repeat
        /// calls do nothing.
        /// </summary>
        public void FinishNow(bool _addRemainingTime)
        {
            if (!IsFinished)
            {
                VehicleController vc = VehicleGO.GetComponent<VehicleController>();
                VehicleAIController vai = VehicleGO.GetComponent<VehicleAIController>();
                if (vc != null)
                {
                    UnityEngine.Object.Destroy(vc);
                }
                GhostVehicle gv = VehicleGO.GetComponent<GhostVehicle>();
                if (vai == null && gv == null)
                {
                    vai = VehicleGO.AddComponent<VehicleAIController>();
                }
                if (vai != null)
                {
                    vai.DynamicDifficulty = false;
                    vai.m_difficulty = AIDifficulty.Hard;
                }
                if (gv != null)
                {
                    gv.StopPlayback(c_ghostStopPlaybackTime);
                }
                IsFinished = true;
                // Adds the unfinished lap only when asked, as the RaceComplete paths do; a normal
                // finish keeps just the completed laps.
                if (_addRemainingTime)
                {
                    m_timeForIncompletedLaps = Vehicle.CurrentLapTime;
                }

                GhostRecorder recorder = Vehicle.GetComponent<GhostRecorder>();
                if (recorder != null)
                {
                    PhysicsVehicle pv = Vehicle as PhysicsVehicle;
                    if (pv != null)
                    {
                        pv.HandbrakeOn = true;
                    }
                    recorder.EndRecordIn(c_ghostAdditionalRecordTime);
                }
            }
        }

        /// <summary>
        /// Builds RaceStats only for the human with player index 0; every other racer returns null.
        /// The update callback runs before the award is computed, so the award reflects anything
        /// the callback changes in the stats, and the finalised callback then sees that award.
        /// </summary>
        public RaceCampaignSave.RaceStatsImproved UpdateSave(RaceCampaignSave.RaceEventSaveData _saveData, int _position, int _numLaps, UpdateRaceStats _updateCallback, FinalisedRaceStats _finalisedCallback)
        {
            RaceCampaignSave.RaceStatsImproved improvements = null;

            if (IsHuman && Vehicle.PlayerIndex == 0)
            {
                RaceStats raceStats = new RaceStats(_saveData.Race);

                raceStats.m_stats = GameObjectUtils.GetComponentInChildren<VehicleStats>(VehicleGO);
                raceStats.m_finishPosition = _position;
                raceStats.m_raceTime = m_timeForCompletedLaps + m_timeForIncompletedLaps;
                raceStats.m_bestLapTime = BestLapTime;
                // With no lap count (_numLaps 0), laps remaining starts at 0 and goes negative.
                // Three completed laps leave -3, so the stats record 3 completed and 0 remaining.
                raceStats.m_numLapsCompleted = _numLaps > 0 ? (_numLaps - m_lapsRemaining) : -m_lapsRemaining;
                raceStats.m_numLapsRemaining = _numLaps > 0 ? m_lapsRemaining : 0;

                if (_updateCallback != null)
                {
                    _updateCallback(raceStats);
                }

                raceStats.m_award = _saveData.GetAwardType(raceStats.m_finishPosition, raceStats.m_raceTime, raceStats.m_bestLapTime);

                if (_finalisedCallback != null)
                {
                    _finalisedCallback(raceStats);
                }

                RaceCampaignSave.VehicleRaceSummary summary = raceStats.SaveSummary;
                improvements = _saveData.UpdateSave(summary);
            }

            return improvements;
        }

        /// <summary>
        /// Reading this ends the recording before serialising it, so read it only once recording
        /// should stop. Returns null when the vehicle has no recorder.
        /// </summary>
        public byte[] GhostData
        {
            get
            {
                GhostRecorder recorder = Vehicle.GetComponent<GhostRecorder>();
                if (recorder != null)
                {
                    recorder.EndRecord();
                    return recorder.ToByteArray();
                }
                return null;
            }
        }

        public GameObject VehicleGO { get; private set; }
        public Vehicle Vehicle { get; private set; }
        public float BestLapTime { get; private set; }
        public float LastLapTime { get; private set; }
        public bool LapJustCompleted { get; set; }
        public float TimeForCompletedLaps { get { return m_timeForCompletedLaps; } set { m_timeForCompletedLaps = value; } }
        /// <summary>
        /// While racing this adds the live lap time; after finishing it adds only the stored
        /// partial lap, which is 0 unless the finish added the remaining time.
        /// </summary>
        public float TimeSinceRaceStart { get { return m_timeForCompletedLaps + (IsFinished ? m_timeForIncompletedLaps : Vehicle.CurrentLapTime); } }

        public bool IsHuman { get; set; }
        public bool IsGhost { get; set; }
        public int RacePosition { get; set; }
        public bool IsFinished { get; private set; }
        /// <summary>
        /// True only for a finish that used up all laps, not for one forced early with laps still
        /// left.
        /// </summary>
        public bool IsFinishedAllLaps { get { return IsFinished && (m_lapsRemaining == 0); } }
        public int LapsRemaining { get { return m_lapsRemaining; } }
        public AIDifficulty AIDifficulty { get; private set; }
    }

    /// <summary>
    /// Looked up under the camera tagged MainCamera on every access, so it follows the camera that
    /// CreateCamera may swap in.
    /// </summary>
    private Tickerboard Countdown
    {
        get
        {
            GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
            if (camera != null)
            {
                return camera.GetComponentInChildren<Tickerboard>();
            }
            return null;
        }
    }

    /// <summary>
    /// Set-only; ignored when no timer object is found.
    /// </summary>
    public bool EnableTimer
    {
        set
        {
            RaceTimer timer = Timer;
            if (timer != null)
            {
                timer.enabled = value;
            }
        }
    }

    /// <summary>
    /// Searches the scene by object name on every read and can return null.
    /// </summary>
    public RaceTimer Timer
    {
        get
        {
            GameObject timer = GameObject.Find("PipeGUI_Timer");
            if (timer != null)
            {
                return timer.GetComponentInChildren<RaceTimer>();
            }
            return null;
        }
    }

    public int NumLaps
    {
        get
        {
            return m_numLaps;
        }
    }
    public int NumRacers
    {
        get
        {
            return m_numHumans + m_numAIs;
        }
    }
    public int NumHumans
    {
        get
        {
            return m_numHumans;
        }
    }
    public int NumAIs
    {
        get
        {
            return m_numAIs;
        }
    }

    public RaceEvent.ObjectiveType Objective
    {
        get
        {
            return m_currentRace.m_objective;
        }
    }
    public RaceEvent CurrentRace
    {
        get
        {
            return m_currentRace;
        }
    }
    public VehicleFactory.Type VehicleType
    {
        get
        {
            return m_currentRace.VehicleType;
        }
    }
    public string VehicleTypeStr
    {
        get
        {
            // Custom races take the vehicle type name from Settings, and all others use the enum's
            // name; the result is passed to VehicleFactory.Create.
            return VehicleType == VehicleFactory.Type.Custom ? Settings.VehicleType : VehicleType.ToString();
        }
    }

    public RaceAISchedule AISchedule
    {
        get
        {
            return m_currentRace.m_aiSchedule;
        }
    }

    public GameManager.TournamentScores[] TournamentScores
    {
        set
        {
            m_tournamentScores = value;
        }
    }

    /// <summary>
    /// Tournament mode is signalled only by TournamentScores having been assigned.
    /// </summary>
    public bool IsTournament
    {
        get { return (m_tournamentScores != null); }
    }

    public int RaceNumber
    {
        get
        {
            return m_raceNumber;
        }
    }

    public int NumRaces
    {
        get
        {
            return m_numRaces;
        }
    }

    /// <summary>
    /// Lap popups are skipped for the listed objectives and shown for all others.
    /// </summary>
    bool DoLapPopUps
    {
        get
        {
            switch (Objective)
            {
                case RaceEvent.ObjectiveType.Pickups:
                case RaceEvent.ObjectiveType.Overtake:
                case RaceEvent.ObjectiveType.Survival:
                case RaceEvent.ObjectiveType.LastStanding:
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Position popups are shown only for position-based objectives.
    /// </summary>
    bool DoPositionPopups
    {
        get
        {
            switch (Objective)
            {
                case RaceEvent.ObjectiveType.RacePosition:
                case RaceEvent.ObjectiveType.HeadsUp:
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Caches localised strings once, using keys ID_Position1 to ID_Position8, and makes sure an
    /// AudioPlayer exists for the end-of-race sound.
    /// </summary>
    void Start()
    {
        const int kMaxNumVehicles = 8;
        m_positionStrings = new string[kMaxNumVehicles];
        for (int i = 0; i < kMaxNumVehicles; i++)
        {
            m_positionStrings[i] = Localisation.Strings.GetString("ID_Position" + (i + 1).ToString());
        }

        m_popup_Lap = Localisation.Strings.GetString("ID_Popup_Lap");
        m_popup_FinalLap = Localisation.Strings.GetString("ID_Popup_FinalLap");
        m_popup_Finished = Localisation.Strings.GetString("ID_Popup_Finished");

        m_audioPlayer = GetComponent<AudioPlayer>();
        if (m_audioPlayer == null)
            m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Sets up a race ready for RaceEvent_StartRace. The order matters: racers must exist before
    /// the camera tracks them, and popups are built from m_vehicles. HoldOnStartLine starts at once
    /// so cars settle while help or the countdown play, and pause stays disabled until the
    /// countdown begins.
    /// </summary>
    public void PrepareRace(RaceEvent _raceEvent, RaceCampaignSave.RaceEventSaveData _saveData, bool _quickStart)
    {
        if (OnAllowPause != null)
        {
            OnAllowPause(false);
        }

        m_currentRace = _raceEvent;
        m_saveData = _saveData;
        // Racer counts are the number of set bits in each mask, one bit per colour slot.
        m_numHumans = BitUtils.BitCount(_raceEvent.m_humanMask);
        m_numAIs = BitUtils.BitCount(_raceEvent.m_aiMask);
        m_numLaps = _raceEvent.m_numLaps;
        m_displayResults = DisplayResults.Hide;
        this.SuppressEndRaceInput = false;

        m_handleLapsCompleted = false;

        GameObject finishLine = FinishLine.Get().gameObject;
        m_uiController = GameObject.FindWithTag("UIController");
        m_startGrid = finishLine.GetComponent<StartGrid>();

        m_raceState = RaceState.Running;

        CreateRacers(_raceEvent);
        CreateCamera();
        TrackRacers();
        CreateInRaceGUI();
        CreatePrefabObjects();
        CreateLapTimings();

        StartCoroutine("HoldOnStartLine");

        // Help is shown only for a single local human outside tournaments, without quick start,
        // when humans are not AI-driven and the race allows it.
        if (m_tournamentScores == null && !_quickStart && m_numHumans == 1 && !PersistentState.Get().m_aiControlHumans && !_raceEvent.NoHelp)
        {
            m_helpCoroutine = StartCoroutine("DisplayHelp");
        }
        else
        {
            m_helpCoroutine = null;
        }

        if (OnRacePrepared != null)
        {
            OnRacePrepared();
        }

        // Keeps the screen awake during the race; the system setting is restored on completion, on
        // abort and in the end sequence.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    // Can be called externally to quickly complete a race
    public void RaceComplete()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        // Sorting first fixes the order from current progress before every racer is frozen as
        // finished with its partial lap included.
        SortVehicles();

        foreach (VehicleInfo vehicle in m_vehicles)
        {
            vehicle.FinishNow(true);
        }

        // Starts the end sequence only if lap handling has not already started it; the state then
        // jumps to AllFinished either way.
        if ((m_raceState == RaceState.Running) || (m_raceState == RaceState.RunningFinishing))
        {
            StartCoroutine(EndRaceSequence());
        }

        m_raceState = RaceState.AllFinished;
    }

    /// <summary>
    /// _vehiclePositions is indexed by player number and holds zero-based positions. It must cover
    /// every racer and give each one a distinct position, or m_vehiclesInRaceOrder ends up with
    /// duplicates and gaps.
    /// </summary>
    public void RaceCompleteWithCustomOrder(int[] _vehiclePositions)
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        for (int index=0; index<m_vehicles.Length; index++)
        {
            int racePosition = _vehiclePositions[index];

            m_vehicles[index].FinishNow(true);
            m_vehicles[index].RacePosition = racePosition;
            m_vehiclesInRaceOrder[racePosition] = m_vehicles[index];
        }

        if ((m_raceState == RaceState.Running) || (m_raceState == RaceState.RunningFinishing))
        {
            StartCoroutine(EndRaceSequence());
        }

        m_raceState = RaceState.AllFinished;
    }

    /// <summary>
    /// Enables the abort options, then starts the countdown by name.
    /// </summary>
    public void RaceEvent_StartRace(bool _quickStart)
    {
        m_allowAbort = true;
        StartCoroutine("LaunchCountdown", _quickStart);

    }
    /// <summary>
    /// Also reached through this component's own BroadcastMessage from the UI events. Stops every
    /// coroutine running on this component, including help, countdown and position updates, and
    /// clears the UI reference, prefabs and popups. Vehicles are unhooked from lap events but left
    /// in the scene.
    /// </summary>
    void RaceEvent_RaceAborted()
    {
        m_allowAbort = false;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        if (OnRaceAbortedEvent != null)
        {
            OnRaceAbortedEvent(this, new EventArgs());
        }
        Tickerboard tickerboard = Countdown;
        if (tickerboard != null)
        {
            tickerboard.AbortCountdown();
        }

        InRaceHelp inRaceHelp = m_uiController.GetComponent<InRaceHelp>();
        if (inRaceHelp != null)
        {
            inRaceHelp.HideImmediate();
        }

        StopAllCoroutines();
        DestroyScreens();
        DestroyPrefabObjects();
        DestroyVehicles(false);
        DestroyPopups();
    }

    void UIEvent_LeaveRace()
    {
        // Each abort path broadcasts the abort first, so teardown runs before the follow-up
        // message tells other receivers where to go next.
        if (m_allowAbort)
        {
            BroadcastMessage("RaceEvent_RaceAborted");
            BroadcastMessage("RaceEvent_LeaveRace");
        }
    }
    void UIEvent_RestartRace()
    {
        if (m_allowAbort)
        {
            BroadcastMessage("RaceEvent_RaceAborted");
            BroadcastMessage("RaceEvent_Replay");
        }
    }
    void UIEvent_GotoMainMenu()
    {
        if (m_allowAbort)
        {
            BroadcastMessage("RaceEvent_RaceAborted");
            BroadcastMessage("RaceEvent_ReturnToMainMenu");
        }
    }
    /// <summary>
    /// Hides results and end options, then broadcasts the replay after one second.
    /// </summary>
    void UIEvent_Replay()
    {
        if (this.SuppressEndRaceInput)
        {
            return;
        }

        m_displayResults = DisplayResults.Hide;
        if (OnDisplayResults != null)
        {
            OnDisplayResults(m_displayResults);
        }
        if (OnDisplayEndRaceOptions != null)
        {
            OnDisplayEndRaceOptions(false);
        }

        Invoke("ReplayRace", 1.0f);
    }
    void ReplayRace()
    {
        BroadcastMessage("RaceEvent_Replay");
    }
    /// <summary>
    /// Advances the results screen. Outside tournaments, a graded race goes Hide, Medals, then
    /// Times if results are being listened to, then Hide. In a tournament it goes Hide, Times,
    /// Points, Hide. Reaching Hide hides the options and moves on after one second.
    /// </summary>
    void UIEvent_NextScreen()
    {
        if (this.SuppressEndRaceInput)
        {
            return;
        }

        switch (m_displayResults)
        {
            case DisplayResults.Hide:
                m_displayResults = m_tournamentScores == null && !CurrentRace.NoGrade ? DisplayResults.Medals : DisplayResults.Times;
                break;
            case DisplayResults.Medals:
                m_displayResults = OnAddRaceResult != null ? DisplayResults.Times : DisplayResults.Hide;
                break;
            case DisplayResults.Points:
                m_displayResults = DisplayResults.Hide;
                break;
            case DisplayResults.Times:
                m_displayResults = m_tournamentScores != null ? DisplayResults.Points : DisplayResults.Hide;
                break;
        }
        if (OnDisplayResults != null)
        {
            OnDisplayResults(m_displayResults);
        }

        if (m_displayResults == DisplayResults.Hide)
        {
            if (OnDisplayEndRaceOptions != null)
            {
                OnDisplayEndRaceOptions(false);
            }

            Invoke("NextScreen", 1.0f);
        }
    }
    /// <summary>
    /// Full teardown that leaves the vehicle objects in place, then hands control to whoever
    /// handles RaceEvent_NextScreen.
    /// </summary>
    void NextScreen()
    {
        StopAllCoroutines();
        DestroyScreens();
        DestroyPrefabObjects();
        DestroyVehicles(false);
        DestroyPopups();
        BroadcastMessage("RaceEvent_NextScreen");
    }

    /// <summary>
    /// Launch sequence. It waits for help, enables pause, raises the countdown event, waits out any
    /// PostponeLaunch hold, plays the identifiers, pauses two seconds unless quick start or help
    /// just played, and runs the tickerboard countdown. It then stops the start-line hold,
    /// re-enables physics and AI, and launches each vehicle before position updates begin.
    /// </summary>
    IEnumerator LaunchCountdown(bool _quickStart)
    {
        bool helpDisplayed = false;
        if (m_helpCoroutine != null)
        {
            // Yielding a Coroutine resumes only when that coroutine ends, so the countdown starts
            // after the help is dismissed.
            yield return m_helpCoroutine;
            m_helpCoroutine = null;
            
            helpDisplayed = true;
        }

        if (OnAllowPause != null)
        {
            OnAllowPause(true);
        }

        if (_quickStart && m_trackingCamera)
        {
            m_trackingCamera.m_startLerpRate = m_trackingCamera.m_quickStartLerpRate;
        }

        if (OnRaceStartCountdownEvent != null)
        {
            OnRaceStartCountdownEvent(this, new EventArgs());
        }

        if (PostponeLaunch != null)
        {
            while (PostponeLaunch())
            {
                yield return null;
            }
        }

        InRaceIdentifiers identifiers = m_uiController.GetComponent<InRaceIdentifiers>();
        if (identifiers != null)
        {
            identifiers.Play(this, _quickStart);
        }

        yield return (_quickStart || helpDisplayed) ? null : YieldCache.WaitForTwoSeconds;

        Tickerboard timer = Countdown;
        if (timer != null)
        {
            yield return timer.StartCoroutine(timer.Countdown(_quickStart));
        }

        // This works because HoldOnStartLine was started by name; if it were still running it
        // would keep pulling bodies back to the grid after launch.
        StopCoroutine("HoldOnStartLine");

        for (int i = 0; i < m_vehicles.Length; i++)
        {
            VehicleAIController vehicleAI = m_vehicles[i].VehicleGO.GetComponent<VehicleAIController>();
            if (vehicleAI != null)
            {
                vehicleAI.enabled = true;
            }

            if (m_vehicles[i].Vehicle.rigidbody != null)
            {
                m_vehicles[i].Vehicle.rigidbody.isKinematic = false;
                m_vehicles[i].Vehicle.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            }
        }

        if (OnRaceLaunchEvent != null)
        {
            OnRaceLaunchEvent(this, new EventArgs());
        }

        // Launch sets each RacePosition to -1, and UpdatePositions starts only afterwards, so the
        // first sort assigns starting positions without popups.
        foreach (VehicleInfo vehicleInfo in m_vehicles)
        {
            vehicleInfo.Launch(NumLaps, CurrentRace);
        }

        StartCoroutine("UpdatePositions");

        if (m_trackingCamera != null)
        {
            m_trackingCamera.OnRaceLaunch();
        }

        GameObject finishLine = FinishLine.Get().gameObject;
        StartFanfare sf = finishLine.GetComponent<StartFanfare>();
        if (sf != null)
        {
            sf.LaunchFanfare();
        }
    }

    /// <summary>
    /// Re-sorts at 15 Hz until the race reaches HumansFinished or AllFinished; lap events also sort
    /// in between.
    /// </summary>
    IEnumerator UpdatePositions()
    {
        while (m_raceState == RaceState.Running || m_raceState == RaceState.RunningFinishing)
        {
            SortVehicles();

            yield return YieldCache.Wait15Hz;
        }
    }

    IEnumerator DisplayHelp()
    {
        InRaceHelp help = m_uiController.GetComponent<InRaceHelp>();
        if (help != null)
        {
            yield return StartCoroutine(help.DisplayHelp(CurrentRace));
        }
    }

    /// <summary>
    /// Lets the cars settle under physics for about 0.125 s, then freezes them (AI off, kinematic).
    /// Over another 0.125 s it moves each body from where it came to rest back to its grid position
    /// and rotation, keeping the settled height, and then ends.
    /// </summary>
    IEnumerator HoldOnStartLine()
    {
        yield return YieldCache.WaitForFixedUpdate;

        float countdownTime = 0.0f;
        while ((countdownTime += Time.deltaTime) < 0.125f)
        {
            yield return YieldCache.WaitForFixedUpdate;
        }

        for (int i = 0; i < m_vehicles.Length; i++)
        {
            VehicleAIController vehicleAI = m_vehicles[i].VehicleGO.GetComponent<VehicleAIController>();
            if (vehicleAI != null)
            {
                vehicleAI.enabled = false;
            }

            if (m_vehicles[i].Vehicle.rigidbody != null)
            {
                m_vehicles[i].Vehicle.rigidbody.isKinematic = true;
                m_vehicles[i].Vehicle.rigidbody.interpolation = RigidbodyInterpolation.None;
            }
        }

        yield return YieldCache.WaitForFixedUpdate;

        countdownTime = 0;

        Vector3[] positions = new Vector3[m_vehicles.Length];
        Quaternion[] rotations = new Quaternion[m_vehicles.Length];
        for (int i = 0; i < m_vehicles.Length; i++)
        {
            Rigidbody rb = m_vehicles[i].Vehicle.rigidbody;
            if (rb == null)
            {
                continue;
            }

            positions[i] = rb.position;
            rotations[i] = rb.rotation;

            // Keeps the ride height the suspension found: a car that settled 0.3 above its launch
            // point is put back at launch height plus 0.3.
            m_vehicles[i].m_launchHeightOffset = positions[i].y - m_vehicles[i].m_launchPosition.y;
        }


        while (true)
        {
            countdownTime += Time.deltaTime;
            // Fraction of the 0.125 s blend; after 0.0625 s it is 0.5, and each body sits halfway
            // between its settled and target poses.
            float lerp = countdownTime / 0.125f;
            lerp = Mathf.Clamp01(lerp);

            for (int i = 0; i < m_vehicles.Length; i++)
            {
                Rigidbody rb = m_vehicles[i].Vehicle.rigidbody;
                if (rb == null)
                {
                    continue;
                }

                Vector3 targetPos = m_vehicles[i].m_launchPosition;
                targetPos.y += m_vehicles[i].m_launchHeightOffset;

                rb.MovePosition(Vector3.Lerp(positions[i], targetPos, lerp));
                rb.MoveRotation(Quaternion.Slerp(rotations[i], m_vehicles[i].m_launchRotation, lerp));
            }

            if (countdownTime >= 0.125f)
            {
                break;
            }
            yield return YieldCache.WaitForFixedUpdate;
        }
    }

    // called after all racers are created & positioned
    private void CreateCamera()
    {
        GameObject camera = GameObject.FindWithTag("MainCamera");
        DynamicCamera dynamicCamera = null;

        // With the dynamic camera on, the scene's main camera is replaced by a new instance of the
        // DynamicCamera prefab that keeps the old background colour. Otherwise m_trackingCamera
        // stays null and the existing camera is left alone. The ready event fires either way.
        if (Settings.DynamicCamera)
        {
            GameObject newCameraGO = Instantiate(DynamicCamera) as GameObject;
            dynamicCamera = newCameraGO.GetComponent<DynamicCamera>();
            dynamicCamera.camera.backgroundColor = camera.camera.backgroundColor;
            Destroy(camera);
            camera = newCameraGO;

            dynamicCamera.TouchInputManager = m_touchInputManager;
            dynamicCamera.PreRaceLaunch();
        }

        m_trackingCamera = dynamicCamera;
        if (OnTrackingCameraReadyEvent != null)
        {
            OnTrackingCameraReadyEvent(this, new EventArgs());
        }
    }

    /// <summary>
    /// Spawns every racer in two passes, humans first and then AIs. Each pass walks colour slots
    /// upward and spawns one vehicle per set mask bit until index reaches the pass's total, so
    /// humans take player numbers 0 to numHumans-1 and AIs follow. Vehicles are stored in
    /// m_vehicles by player number.
    /// </summary>
    void CreateRacers(RaceEvent _raceEvent)
    {
        int humanMask = _raceEvent.m_humanMask;
        int aiMask = _raceEvent.m_aiMask;
        int numHumans = BitUtils.BitCount(humanMask);
        int numAIs = BitUtils.BitCount(aiMask);
        int numRacers = numHumans + numAIs;


        m_vehicles = new VehicleInfo[numRacers];
        m_vehiclesInRaceOrder = new VehicleInfo[numRacers];

        int tournamentUsedMask = 0;

        int index = 0;
        for (int type = 0; type != 2; type++)
        {
            int vehicleTypeMask = (type == 0) ? humanMask : aiMask;
            // The AI pass continues from index numHumans, so its limit is numRacers rather than
            // numAIs.
            int count = (type == 0) ? numHumans : numRacers;

            for (int colourIndex = 0; index != count; colourIndex++)
            {
                if ((vehicleTypeMask & (1 << colourIndex)) == 0)
                {
                    continue;
                }

                int playerNumber = index;
                // Outside tournaments every human uses the player's chosen colour; AIs and
                // tournament humans use their slot's colour.
                int colour = (type == 0 && !IsTournament) ? Settings.PlayerColour : colourIndex;

                bool isGhost = false;
                // A player entry with ghost data at this colour turns the slot into a ghost,
                // optionally fixing its player number.
                if (_raceEvent.m_playerData != null && colour < _raceEvent.m_playerData.Length && _raceEvent.m_playerData[colour].m_ghostData != null)
                {
                    isGhost = true;
                    if (_raceEvent.m_playerData[colour].m_playerIndex >= 0)
                    {
                        playerNumber = _raceEvent.m_playerData[colour].m_playerIndex;
                    }
                }

                // The default grid slot reverses the player number: with 4 racers, player 0 gets
                // slot 3 and player 3 gets slot 0.
                int racePosition = numRacers - playerNumber - 1;
                // Multi-human tournaments place racers by last result. Racers with no result yet
                // draw random free slots, and the rest take numRacers - lastResult, so with 4
                // racers the last winner gets slot 3 and last place gets slot 0.
                // tournamentUsedMask marks taken slots, and the random draw repeats until it hits
                // a free one.
                if (m_tournamentScores != null && numHumans > 1)
                {
                    int lastResult = m_tournamentScores[playerNumber].m_lastResult;
                    if (lastResult == 0)
                    {
                        // allocate a random start position
                        do
                        {
                            racePosition = UnityEngine.Random.Range(0, numRacers);
                        } while ((tournamentUsedMask & (1 << racePosition)) != 0);
                    }
                    else
                    {
                        racePosition = numRacers - lastResult;
                    }

                    tournamentUsedMask |= 1 << racePosition;
                }

                // Same-start races put everyone at slot 0 of a one-slot grid.
                int numStartingPositions = _raceEvent.SameStartPosition ? 1 : numRacers;
                racePosition = _raceEvent.SameStartPosition ? 0 : racePosition;

                Vector3 position, convergePos;
                Quaternion rotation, convergeRot;
                float targetSpeed;

                m_startGrid.GetLaunchTransform(racePosition, numStartingPositions, out position, out rotation, out convergePos, out convergeRot, out targetSpeed);

                Vehicle vehicle = null;

                if (isGhost)
                {
                    GhostVehicle vehicleGO = VehicleFactory.CreateGhost(playerNumber, colour, position, rotation);
                    vehicle = vehicleGO;
                    VehicleFactory.AddGhostController(vehicle);
                    vehicleGO.IsLocalPlayer = (colour == Settings.PlayerColour);
                }
                else
                {
                    vehicle = VehicleFactory.Create(VehicleTypeStr, playerNumber, colour, position, rotation);

                    if (type == 0) // human
                    {
                        VehicleFactory.AddHumanController(vehicle, m_touchInputManager.GetTouchRegion(playerNumber));

                        if (_raceEvent.RecordPlayerGhost)
                        {
                            VehicleFactory.AddGhostRecorder(vehicle);
                        }
                    }
                    else
                    {
                        AIDifficulty difficulty;
                        if (m_currentRace.m_allAIsTheSame)
                        {
                            difficulty = m_currentRace.m_aiDifficulty;
                        }
                        else
                        {
                            // Spreads difficulty across AIs using player number minus the human
                            // count, which is 0 for the first AI.
                            difficulty = AIUtils.GetAIRacerDifficulty(m_currentRace.m_aiDifficulty, (playerNumber - numHumans), numAIs);
                        }

                        VehicleFactory.AddAIController(vehicle, difficulty, m_currentRace.m_noAIMistakes);
                    }

                    if (type == 0) // human
                    {
                        // add the info component once we know it's a local human
                        vehicle.gameObject.AddComponent<VehicleStats>();
                    }
                }

                GameObject gameObj = vehicle.gameObject;


                // Lap events drive HandleLapsCompleted; DestroyVehicles unsubscribes them.
                vehicle.OnLapEvent += new Action<Vehicle, float>(VehicleEvent_OnLapComplete);
                VehicleInfo vehicleInfo = new VehicleInfo(gameObj);

                m_vehicles[playerNumber] = vehicleInfo;
                // The initial race order mirrors the default grid, with player numRacers-1 at
                // index 0.
                m_vehiclesInRaceOrder[(numRacers - 1) - playerNumber] = vehicleInfo;
                index++;

                PhysicsVehicle physical = vehicleInfo.Vehicle as PhysicsVehicle;
                if (physical != null)
                {
                    // The handbrake holds the car on the grid until launch.
                    physical.HandbrakeOn = true;
                }

                vehicleInfo.m_launchPosition = position;
                vehicleInfo.m_launchRotation = rotation;
                vehicleInfo.IsHuman = (type == 0);
                vehicleInfo.IsGhost = isGhost;
            }
        }
    }

    /// <summary>
    /// Treats the first m_numHumans entries as humans, matching the order CreateRacers fills them
    /// in. Humans and ghosts are always tracked; AIs are tracked only when that setting is on.
    /// </summary>
    void TrackRacers()
    {
        if (m_trackingCamera)
        {
            for (int i = 0; i < NumRacers; i++)
            {
                bool human = (i < m_numHumans);
                if (human || m_vehicles[i].IsGhost || Settings.DynamicCameraTrackAI)
                {
                    m_trackingCamera.TrackObject(m_vehicles[i].Vehicle, human);
                }
            }
        }
    }

    private void CreateInRaceGUI()
    {
        InRaceGrappleButtons grappleButtons = m_uiController.GetComponent<InRaceGrappleButtons>();
        if (grappleButtons != null)
        {
            grappleButtons.Configure(this, m_touchInputManager);
        }

        if (OnClearResults != null)
        {
            // Tells the results display how many rows to expect.
            OnClearResults(this.NumRacers);
        }
    }

    /// <summary>
    /// Spawned objects are parented under this manager and destroyed by DestroyPrefabObjects.
    /// </summary>
    private void CreatePrefabObjects()
    {
        m_instantiatedObjects = new GameObject[m_currentRace.m_raceControlPrefabs.Length];
        for (int i = 0; i < m_currentRace.m_raceControlPrefabs.Length; i++)
        {
            m_instantiatedObjects[i] = Instantiate(m_currentRace.m_raceControlPrefabs[i]) as GameObject;
            m_instantiatedObjects[i].transform.parent = this.transform;
        }
    }

    /// <summary>
    /// Both popup arrays are indexed by player number and hold null for racers without a popup, so
    /// every reader checks for null.
    /// </summary>
    private void CreateLapTimings()
    {
        UnityEngine.Object lapPopup = Resources.Load("Prefabs/Popups/LapPopup");
        UnityEngine.Object positionPopup = Resources.Load("Prefabs/Popups/PositionPopup");

        int numVehicles = NumRacers;
        m_lapPopups = new PositionPopup[numVehicles];
        m_positionPopups = new PositionPopup[numVehicles];

        for (int i = 0; i < numVehicles; ++i)
        {
            Vehicle vehicle = m_vehicles[i].Vehicle;

            if (DoLapPopUps && m_vehicles[i].IsHuman)
            {
                GameObject lapObj = (GameObject)Instantiate(lapPopup);
                PositionPopup lap = lapObj.GetComponent<PositionPopup>();
                lap.Colour = vehicle.Colour;
                lap.Target = vehicle.transform;
                m_lapPopups[i] = lap;
            }

            if (DoPositionPopups)
            {
                GameObject positionObj = (GameObject)Instantiate(positionPopup);
                PositionPopup position = positionObj.GetComponent<PositionPopup>();
                position.Colour = vehicle.Colour;
                position.Target = vehicle.transform;
                m_positionPopups[i] = position;
            }
        }
    }

    /// <summary>
    /// Laps by finished racers are ignored. The first lap in a frame schedules HandleLapsCompleted,
    /// and later ones in the same frame only update their own records.
    /// </summary>
    private void VehicleEvent_OnLapComplete(Vehicle vehicleComponent, float lapTime)
    {
        int playerIndex = vehicleComponent.PlayerIndex;
        VehicleInfo vehicle = m_vehicles[playerIndex];

        if (!vehicle.IsFinished)
        {
            vehicle.OnLapComplete(lapTime);

            if (!m_handleLapsCompleted)
            {
                m_handleLapsCompleted = true;
                StartCoroutine(HandleLapsCompleted());
            }
        }
    }

    /// <summary>
    /// Insertion sort by PartialCompare. For each entry it scans toward the front, remembering the
    /// furthest entry it beats, passing over ties and stopping at the first entry that beats it,
    /// then shifts it there. Positions are then written back, and position popups fire on change.
    /// </summary>
    private void SortVehicles()
    {
        int numItems = m_vehiclesInRaceOrder.Length;
        for (int i = 1; i < numItems; i++)
        { 
            VehicleInfo key = m_vehiclesInRaceOrder[i];
            int bestIndex = i;

            for (int pi = i; pi-- != 0; )
            {
                int cmpResult = VehicleInfo.PartialCompare(key, m_vehiclesInRaceOrder[pi]);

                if (cmpResult < 0)
                {
                    bestIndex = pi;
                }
                else if (cmpResult > 0)
                {
                    break;
                }
            }

            if (bestIndex != i)
            {
                for (int pi = i; pi != bestIndex; pi--)
                {
                    m_vehiclesInRaceOrder[pi] = m_vehiclesInRaceOrder[pi - 1];
                }
                m_vehiclesInRaceOrder[bestIndex] = key;
            }
        }

        for (int i = 0; i != numItems; i++)
        {
            VehicleInfo vehicle = m_vehiclesInRaceOrder[i];

            if (vehicle.RacePosition != i)
            {
                // A RacePosition of -1 marks the first assignment after launch, which gets no
                // popup.
                if (vehicle.RacePosition != -1)
                {
                    PositionPopup popup = m_positionPopups[vehicle.Vehicle.PlayerIndex];
                    if (popup != null)
                    {
                        popup.Popup(m_positionStrings[i]);
                    }
                }

                vehicle.RacePosition = i;
            }
        }
    }

    /// <summary>
    /// Runs one frame after the first lap event so that every lap in that frame is counted, then
    /// sorts and walks the race order. Racers with a new lap get lap and position popups, finishers
    /// are frozen and reported, and the race state advances. The pending flag is cleared last.
    /// </summary>
    private IEnumerator HandleLapsCompleted()
    {
        yield return null;

        SortVehicles();

        bool humansCompleted = true;
        bool allcompleted = true;

        for (int i = 0; i != m_vehiclesInRaceOrder.Length; i++)
        {
            VehicleInfo racer = m_vehiclesInRaceOrder[i];
            int index = racer.Vehicle.PlayerIndex;
            int colour = racer.Vehicle.ColourIndex;

            if (racer.LapJustCompleted)
            {
                racer.LapJustCompleted = false;

                PositionPopup lapPopup = m_lapPopups[index];
                if (lapPopup != null)
                {
                    string lapString = null;
                    RaceEvent.PointsType awardsPoints = m_currentRace.AwardPointsType;
                    if (awardsPoints == RaceEvent.PointsType.Position)
                    {
                        if (racer.LapsRemaining == 0)
                        {
                            lapString = m_popup_Finished;
                        }
                        else if (racer.LapsRemaining == 1)
                        {
                            lapString = m_popup_FinalLap;
                        }
                        else
                        {
                            // E.g. 3 laps with 2 remaining shows lap 2 of 3.
                            lapString = string.Format("{0} {1}/{2}", m_popup_Lap, 1 + NumLaps - racer.LapsRemaining, NumLaps);
                        }
                    }
                    else if (awardsPoints == RaceEvent.PointsType.BestLap)
                    {
                        lapString = string.Format("{0:0.00}s", racer.BestLapTime);
                    }
                    else if (awardsPoints == RaceEvent.PointsType.TotalTime)
                    {
                        lapString = string.Format("{0:0.00}s", racer.TimeForCompletedLaps);
                    }

                    if (lapString != null)
                    {
                        m_lapPopups[index].Popup(lapString);
                    }
                }

                PositionPopup positionPopup = m_positionPopups[index];
                if (positionPopup != null)
                {
                    positionPopup.Popup(m_positionStrings[i]);
                }

                if (racer.IsFinished == false)
                {
                    // A racer finishes on its last lap, or on any lap completed after someone else
                    // has finished, so each car's race ends when it next crosses the line.
                    if ((racer.LapsRemaining == 0) || (m_raceState != RaceState.Running))
                    {
                        if (m_raceState == RaceState.Running)
                        {
                            m_raceState = RaceState.RunningFinishing;
                        }

                        racer.FinishNow(false);

                        // Raises the finisher's total to at least that of every racer placed ahead
                        // of it, so no result shows a faster time than a higher position: 118 s
                        // behind a 120 s racer becomes 120 s.
                        for (int pi = 0; pi != i; pi++)
                        {
                            if (racer.TimeForCompletedLaps < m_vehiclesInRaceOrder[pi].TimeForCompletedLaps)
                            {
                                racer.TimeForCompletedLaps = m_vehiclesInRaceOrder[pi].TimeForCompletedLaps;
                            }
                        }

                        if (OnAddRaceResult != null)
                        {
                            // The winner gets -1 laps behind and its own total. Others get their
                            // laps remaining minus the leader's, plus the time gap; 1 lap
                            // remaining against the leader's 0 gives 1 lap behind.
                            int lapsBehind = (i == 0) ? -1 : racer.LapsRemaining - m_vehiclesInRaceOrder[0].LapsRemaining;
                            float raceTime = (i == 0) ? racer.TimeForCompletedLaps : racer.TimeForCompletedLaps - m_vehiclesInRaceOrder[0].TimeForCompletedLaps;

                            int points = RaceCampaign.GetPointsForPosition(i + 1);
                            // In tournaments the position is stored for the next grid. With
                            // DontTrackTournamentPoints the running total is shown without being
                            // changed; otherwise this race's points are added to it.
                            if (m_tournamentScores != null)
                            {
                                m_tournamentScores[index].m_lastResult = i + 1;

                                if (CurrentRace.DontTrackTournamentPoints)
                                {
                                    points += m_tournamentScores[index].m_points;
                                }
                                else
                                {
                                    points = (m_tournamentScores[index].m_points += points);
                                }
                            }

                            // An empty name falls back to the Game Center alias for a lone
                            // authenticated human, otherwise to a colour-based name; AI names are
                            // also keyed on difficulty.
                            string name = CurrentRace.GetPlayerName(colour);
                            if (name.Length == 0)
                            {
                                if (racer.IsHuman)
                                {
                                    if (m_numHumans == 1 && GameCenterBinding.isPlayerAuthenticated())
                                    {
                                        name = GameCenterBinding.playerAlias();
                                    }
                                    else
                                    {
                                        name = PlayerNames.GetName(colour);
                                    }
                                }
                                else
                                {
                                    name = PlayerNames.GetName(colour, racer.AIDifficulty);
                                }
                            }

                            OnAddRaceResult(i + 1, name, index, colour, lapsBehind, raceTime, racer.BestLapTime, points);
                        }
                    }
                }
            }

            humansCompleted &= (!racer.IsHuman || racer.IsFinished);
            allcompleted &= racer.IsFinished;
        }

        // With humans racing, the end sequence starts once someone has finished and every human is
        // done; with no humans it waits for all racers.
        if ((m_raceState == RaceState.RunningFinishing && humansCompleted && m_currentRace.m_humanMask != 0) ||
            (m_currentRace.m_humanMask == 0 && allcompleted))
        {
            StartCoroutine(EndRaceSequence());
        }

        if (allcompleted)
        {
            m_raceState = RaceState.AllFinished;
        }
        else if (m_currentRace.m_humanMask != 0 && humansCompleted)
        {
            m_raceState = RaceState.HumansFinished;
        }

        m_handleLapsCompleted = false;
    }

    /// <summary>
    /// Found or added in Start; plays the fallback end-of-race clip.
    /// </summary>
    AudioPlayer m_audioPlayer;
    /// <summary>
    /// Prefab instantiated by CreateCamera when the dynamic camera is on.
    /// </summary>
    public GameObject DynamicCamera;

    /// <summary>
    /// Random GUI clip played at the end of the race when the music player plays no fanfare.
    /// </summary>
    public AudioBank m_endOfRace = null;

    /// <summary>
    /// Started once the deciding racers are done. Plays end audio, disables pause, slows time and
    /// saves results in finishing order. It then opens the first results screen, waits as needed
    /// for the rest of the field and the ghost recordings, and shows the end options.
    /// </summary>
    private IEnumerator EndRaceSequence()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        GameObject musicPlayerGO = GameObject.Find("__MusicPlayer");
        MusicPlayer musicPlayer = musicPlayerGO != null ? musicPlayerGO.GetComponent<MusicPlayer>() : null;
        m_audioPlayer.Refresh();
        bool played = false;

        if (musicPlayer != null)
            played = musicPlayer.PlayFanfare();

        if (!played && m_endOfRace != null)
        {
            m_audioPlayer.PlayRandomGUIClip(m_endOfRace, 1.0f, 1.0f);
        }

        if (OnRaceCompleteEvent != null)
        {
            OnRaceCompleteEvent(this, new EventArgs());
        }

        if (OnAllowPause != null)
        {
            OnAllowPause(false);
        }

        SlowMotion.DoSlowMotion(gameObject, 0.1f, 0.1f, 0.9f);

        int position = 1;
        // Positions 1 to n follow the current race order; only the local first human actually
        // updates the save.
        foreach (VehicleInfo vehicle in m_vehiclesInRaceOrder)
        {
            RaceCampaignSave.RaceStatsImproved improvements;

            if (m_saveData != null)
            {
                improvements = vehicle.UpdateSave(m_saveData, position, NumLaps, OnUpdateRaceStats, OnFinalisedRaceStatsInternal);
            }
            else
            {
                // Without save data, an empty improvements object is still raised, with null save
                // data.
                improvements = new RaceCampaignSave.RaceStatsImproved();
            }

            if (OnSaveUpdatedEvent != null && improvements != null)
            {
                OnSaveUpdatedEvent(this, new SaveUpdatedArgs(m_saveData, improvements));
            }

            position++;
        }
        
        // update tour achievements at the end of the race
        SendMessage("UpdateTourAchievements");

        // The camera drops AI cars so that it frames the humans at the end, unless AI tracking is
        // switched on.
        if (m_trackingCamera && !Settings.DynamicCameraTrackAI)
        {
            // stop tracking AI racers
            for (int i = NumHumans; i < NumRacers; i++)
            {
                if (!m_vehicles[i].IsGhost)
                {
                    m_trackingCamera.TrackObject(m_vehicles[i].Vehicle, false);
                }
            }
        }

        yield return YieldCache.WaitForHalfSecond;

        UIEvent_NextScreen();

        // Tournaments wait for every racer to finish, since points and the next grid depend on the
        // full order.
        while (m_tournamentScores != null && m_raceState != RaceState.AllFinished)
        {
            yield return null;
        }

        if (CurrentRace.RecordPlayerGhost)
        {
            while (m_raceState != RaceState.AllFinished)
            {
                yield return null;
            }

            // Matches the recorders' extra recording time after the last finish, so each one has
            // stopped before its data is read.
            yield return YieldCache.WaitForSeconds(c_ghostAdditionalRecordTime);

            if (m_vehicles != null)
            {
                foreach (VehicleInfo vehicle in m_vehicles)
                {
                    if (vehicle.IsFinished && OnGhostRecorded != null && m_saveData != null)
                    {
                        byte[] data = vehicle.GhostData;
                        if (data != null)
                        {
                            OnGhostRecorded(vehicle.Vehicle, m_saveData, data);
                        }
                    }
                }
            }
        }

        if (OnDisplayEndRaceOptions != null)
        {
            OnDisplayEndRaceOptions(true);
        }

        // AutoFinish leaves the race five seconds after the options appear; UIEvent_LeaveRace acts
        // only while aborting is allowed.
        if (this.AutoFinish)
        {
            yield return YieldCache.WaitForFiveSeconds;

            this.UIEvent_LeaveRace();
        }
    }

    /// <summary>
    /// Posts the race time to the leaderboard in hundredths, rounded, so 83.456 s becomes 8346;
    /// non-positive times are not posted. Then sends the award value and forwards the stats.
    /// </summary>
    void OnFinalisedRaceStatsInternal(RaceStats _raceStats)
    {
        SocialManager socialManager = GetComponent<SocialManager>();
        if (socialManager != null && m_currentRace.m_leaderboard != null && _raceStats.m_raceTime > 0)
        {
            socialManager.UpdateScore(m_currentRace.m_leaderboard, Mathf.RoundToInt(_raceStats.m_raceTime * 100), false);
        }

        SendMessage("UpdateTotalNuts", (long)(int)_raceStats.m_award);

        if (OnFinalisedRaceStats != null)
        {
            OnFinalisedRaceStats(_raceStats);
        }
    }

    /// <summary>
    /// Full teardown, including the vehicle objects, before the race runs again. Destroy on the
    /// camera component removes only that component.
    /// </summary>
    public void PrepareToReplayRace()
    {
        if (m_trackingCamera != null)
        {
            Destroy(m_trackingCamera);
            m_trackingCamera = null;
        }
        DestroyScreens();
        DestroyPrefabObjects();
        DestroyVehicles(true);
        DestroyPopups();

        if (OnRaceReplayEvent != null)
        {
            OnRaceReplayEvent(this, new EventArgs());
        }
    }

    /// <summary>
    /// Always unhooks lap events and stops the position updater. Objects and arrays are removed
    /// only when _destroyObjects is true, so abort and next-screen leave the cars in the scene.
    /// </summary>
    void DestroyVehicles(bool _destroyObjects)
    {
        if (m_vehicles != null)
        {
            foreach (VehicleInfo vehicle in m_vehicles)
            {
                vehicle.Vehicle.OnLapEvent -= VehicleEvent_OnLapComplete;

                if (_destroyObjects)
                {
                    Destroy(vehicle.VehicleGO);
                }
            }
        }

        if (_destroyObjects)
        {
            m_vehicles = null;
            m_vehiclesInRaceOrder = null;
        }

        // This works by name because UpdatePositions was started by name.
        StopCoroutine("UpdatePositions");
    }

    void DestroyPopups()
    {
        if (m_lapPopups != null)
        {
            foreach (PositionPopup lapPopup in m_lapPopups)
            {
                if (lapPopup != null)
                {
                    Destroy(lapPopup.gameObject);
                }
            }
            m_lapPopups = null;
        }

        if (m_positionPopups != null)
        {
            foreach (PositionPopup positionPopup in m_positionPopups)
            {
                if (positionPopup != null)
                {
                    Destroy(positionPopup.gameObject);
                }
            }
            m_positionPopups = null;
        }
    }


    /// <summary>
    /// Only drops the UI controller reference; later UI lookups rely on PrepareRace finding it
    /// again.
    /// </summary>
    void DestroyScreens()
    {
        m_uiController = null;
    }

    void DestroyPrefabObjects()
    {
        if (m_instantiatedObjects != null)
        {
            foreach (GameObject instantiatedObject in m_instantiatedObjects)
            {
                Destroy(instantiatedObject);
            }
            m_instantiatedObjects = null;
        }
    }

    /// <summary>
    /// Running means nobody has finished. RunningFinishing means there is a finisher and the others
    /// finish on their next lap. HumansFinished means every human is done and AIs are still racing.
    /// AllFinished means everyone is done.
    /// </summary>
    private enum RaceState
    {
        Running,
        RunningFinishing,
        HumansFinished,
        AllFinished
    }

    private int m_numHumans;
    private int m_numAIs;
    private int m_numLaps;

    private RaceEvent m_currentRace;
    private RaceCampaignSave.RaceEventSaveData m_saveData;
    private GameObject[] m_instantiatedObjects;

    private GameObject m_uiController;

    private int m_raceNumber;
    private int m_numRaces;

    /// <summary>
    /// Non-null marks a tournament; entries are indexed by player number and carry the last result
    /// and points between races.
    /// </summary>
    private GameManager.TournamentScores[] m_tournamentScores;

    /// <summary>
    /// Indexed by player number, with null for racers that have no popup.
    /// </summary>
    private PositionPopup[] m_lapPopups;
    private PositionPopup[] m_positionPopups;

    /// <summary>
    /// Results screens stepped through by UIEvent_NextScreen; Hide means no screen is shown.
    /// </summary>
    public enum DisplayResults
    {
        Hide,
        Times,
        Points,
        Medals,
    }
}
