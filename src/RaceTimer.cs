/*
 * Counts race time in fixed-update steps and shows it on four digit widgets: minutes, tens of
 * seconds, seconds and tenths. It finds the race manager by tag and follows its launch, complete
 * and abort events. With ManualStart set, launch and complete are ignored so other code must call
 * StartTimer and StopTimer, but an abort still stops it. If no race manager is found, it starts
 * itself after one second and stops and hides after fifteen. StartTimer restarts from the value
 * last given to SetStartTime, counting down instead of up when CountDown is set.
 */
using System;
using UnityEngine;

using static Localisation;


public class RaceTimer : MonoBehaviour {
    private RaceManager m_raceManager;
    private float m_startTime;
    private float m_time;
    private PipeGUI_TimerNumber[] m_allNumbers;
    private bool m_active;
    private bool m_countDown;

    public GameObject m_visuals;
    public PipeGUI_TimerNumber m_minutes;
    public PipeGUI_TimerNumber m_tens;
    public PipeGUI_TimerNumber m_seconds;
    public PipeGUI_TimerNumber m_tenths;

    public bool ManualStart {
        get;
        set;
    }

    public bool CountDown {
        set { m_countDown = value; }
    }

    void Start() {
        m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>( "RaceControl" );
        if ( m_raceManager != null ) {
            m_raceManager.OnRaceLaunchEvent += OnLaunch;
            m_raceManager.OnRaceCompleteEvent += OnRaceComplete;
            m_raceManager.OnRaceAbortedEvent += OnRaceAborted;
        }
        // Fixed order used when starting and stopping the digits.
        m_allNumbers = new PipeGUI_TimerNumber[4];
        m_allNumbers[0] = m_minutes;
        m_allNumbers[1] = m_tens;
        m_allNumbers[2] = m_seconds;
        m_allNumbers[3] = m_tenths;

        // Stays hidden until a timer start calls Reset, which shows it.
        Hide( true );

        if ( m_raceManager == null ) {
            // Invoke calls methods by name with no arguments, so the parameterless StopTimer
            // overload is the one that runs here.
            Invoke( "StartTimer", 1f );
            Invoke( "StopTimer", 15f );
        }
    }

    void OnDestroy() {
        if ( m_raceManager != null ) {
            m_raceManager.OnRaceLaunchEvent -= OnLaunch;
            m_raceManager.OnRaceCompleteEvent -= OnRaceComplete;
            m_raceManager.OnRaceAbortedEvent -= OnRaceAborted;
        }

    }
    void FixedUpdate() {
        if ( m_active ) {
            // Counting down subtracts the step. SetText clamps the shown value at zero, but m_time
            // itself can go negative.
            m_time += m_countDown ? -Time.fixedDeltaTime : Time.fixedDeltaTime;
            SetText( false );
        }
    }

    private void OnLaunch( object _sender, EventArgs _args ) {
        if ( enabled && ManualStart == false ) {
            StartTimer();
        }
    }

    private void OnRaceComplete( object _sender, EventArgs _args ) {
        if ( enabled && ManualStart == false ) {
            StopTimer( true );
        }
    }

    private void OnRaceAborted( object _sender, EventArgs _args ) {
        if ( enabled ) {
            StopTimer( true );
        }
    }

    private void Hide( bool _hide ) {
        // Covers every timer digit among the children, not just the four assigned fields.
        PipeGUI_TimerNumber[] nums = GetComponentsInChildren<PipeGUI_TimerNumber>();
        foreach ( PipeGUI_TimerNumber num in nums ) {
            num.Hide( _hide );
        }

        if ( m_visuals != null ) {
            m_visuals.renderer.enabled = _hide == false;
        }
    }

    public float GetCurrentTime() {
        return m_time;
    }

    public float GetStartTime() {
        return m_startTime;
    }

    /// <summary>
    /// Start the timer.
    /// </summary>
    public void StartTimer() {
        m_active = true;

        // Reset loads the start time, redraws at once and unhides, so a restart never shows the
        // previous race's time.
        Reset();

        foreach ( PipeGUI_TimerNumber num in m_allNumbers ) {
            num.OnStart();
        }
    }

    public void StopTimer() {
        StopTimer( true );
    }

    public void StopTimer( bool _hide ) {
        m_active = false;

        foreach ( PipeGUI_TimerNumber num in m_allNumbers ) {
            num.OnStop();
        }

        // Passing false keeps the final time visible, drawn immediately rather than animated.
        if ( _hide ) {
            Hide( true );
        } else {
            SetText( true );
        }
    }

    public void SetStartTime( float _startTime ) {

        m_startTime = _startTime;
    }

    public void Reset() {
        m_time = m_startTime;
        SetText( true );
        Hide( false );
    }

    /// <summary>
    /// Splits seconds into digits by repeated floor and scale. For 125.37: fullMinutes 2.0895 gives
    /// minutes 2, 0.0895×6 = 0.537 gives tens 0, 5.37 gives seconds 5, 3.7 gives tenths 3, shown as
    /// 2:05.3.
    /// </summary>
    private void SetText( bool _immediate ) {
        float time = Mathf.Max( 0.0f, m_time );
        float fullMinutes = time * ( 1.0f / 60.0f ); // no. of seconds in minute
        float minutes = Mathf.Floor( fullMinutes );
        float partMinutes = ( fullMinutes - minutes ) * 6.0f;
        float tens = Mathf.Floor( partMinutes );
        float partTens = ( partMinutes - tens ) * 10.0f;
        float seconds = Mathf.Floor( partTens );
        float partSeconds = ( partTens - seconds ) * 10.0f;
        float tenths = Mathf.Floor( partSeconds );

        // Only one minute digit exists, so times of ten minutes or more show 9 in that digit.
        minutes = Mathf.Clamp( minutes, 0, 9 );

        // Digits are updated only when a visuals object is assigned.
        if ( m_visuals != null ) {
            m_minutes.Set( (int)minutes, _immediate );
            m_tens.Set( (int)tens, _immediate );
            m_seconds.Set( (int)seconds, _immediate );
            m_tenths.Set( (int)tenths, _immediate );
        }
    }
}
