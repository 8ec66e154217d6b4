/*
 * Keeps a reference-counted pause request for each PauseLevel and turns them into Unity's global
 * timeScale and listener volume, while Update tracks a real-time delta that paused code can still
 * use. Callers pair RequestPause and RequestUnPause on the same level, and each call recomputes
 * the pause state.
 */
using UnityEngine;

public class TimeEx : MonoBehaviour
{
    struct PauseData
    {
        int m_refs;
        public void AddRef() {++m_refs;}
        public void Release() {--m_refs;}
        public int RefCount {get {return m_refs;}}
    }

    static float s_lastTimeSinceStartup = 0.0f;
    static float s_unscaledDeltaTime = 0.0f;
    static float s_timeScale = 1.0f;
    /// <summary>
    /// Only meaningful while s_paused is true; unpausing leaves the old value in place.
    /// </summary>
    static PauseLevel s_highestPauseLevel = (PauseLevel)(-1);
    static bool s_paused = false;
    static bool s_valid = false;
    static int s_numPauseLevels = System.Enum.GetValues( typeof(PauseLevel) ).Length;
    static PauseData[] s_pauseData = new PauseData[ System.Enum.GetValues( typeof(PauseLevel) ).Length ];

    void Awake()
    {
        s_valid = true;
    }
    void Update()
    {
        // Always track the realTimeSinceStartup
        s_unscaledDeltaTime = Mathf.Clamp( Time.realtimeSinceStartup - s_lastTimeSinceStartup, 0.0f, Time.maximumDeltaTime );
        s_lastTimeSinceStartup = Time.realtimeSinceStartup;
    }

    public static void RequestPause( PauseLevel _level )
    {
        s_pauseData[ (int)_level ].AddRef();
        CalculatePauseLevels();
    }
    public static void RequestUnPause( PauseLevel _level )
    {
        s_pauseData[ (int)_level ].Release();
        CalculatePauseLevels();
    }

    public static float DeltaTime( PauseLevel _level )
    {
        // Use the unscaled deltaTime if paused at or below the requested level...
        if ( s_paused && (int)_level <= (int)s_highestPauseLevel )
        {
            // Example: with level 1 paused, levels 0 and 1 get the real elapsed time, while level
            // 2 gets Time.deltaTime, which is zero while timeScale is 0.
            return s_unscaledDeltaTime;
        }

        return Time.deltaTime;
    }

    static void CalculatePauseLevels()
    {
        s_paused = false;
        // Scans from the lowest enum index and stops at the first level with outstanding requests,
        // so the paused level is the lowest-numbered one requested.
        for ( int i=0; i<s_numPauseLevels; ++i )
        {
            if ( s_pauseData[i].RefCount > 0 )
            {
                s_paused = true;
                s_highestPauseLevel = (PauseLevel)i;
                break;
            }
        }
        Time.timeScale = s_paused ? 0.0f : s_timeScale;
        AudioListener.volume = s_paused ? 0.0f : Settings.SoundVolume;
    }
    public static bool IsAvailable { get { return s_valid; } }
    public static float TimeScale 
    { 
        set { s_timeScale = value; CalculatePauseLevels(); }
        get { return s_timeScale; }
    }

}
