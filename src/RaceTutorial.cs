/*
 * A tutorial component that teaches grappling on a track with trigger zones. On countdown start it
 * takes vehicle 0 from the race manager and subscribes to its lap event and its controller's
 * button events. Entering a trigger picks one of two grapple watchers by the trigger's ID. A start
 * zone lights the indicator sprites and shows a hint popup on the vehicle. A finish-begin zone
 * starts a coroutine that clears the indicators once the vehicle faces its target, and a
 * finish-end zone clears everything. Completing the race stops further hints, and an abort drops
 * the vehicle and controller subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Gameplay/Race Tutorial 3")]
public class RaceTutorial : MonoBehaviour {
    public PackedSprite[] m_grappleIndicators;
    public Transform[] m_targets;

    private RaceManager m_raceManager;
    private PhysicsVehicle m_vehicle;
    private VehicleController m_controller;

    /// <summary>
    /// Trigger IDs index this array and m_targets, so each ID must be 0 or 1 and have a matching
    /// target.
    /// </summary>
    private GrappleWatcher[] m_watchers = new GrappleWatcher[2];
    private GrappleWatcher m_activeWatcher;
    private bool m_buttonDown;
    private bool m_raceCompleted;

    private PositionPopup m_hintPopup;
    private string m_popupText;

    void Awake() {
        // Filled in Awake so the watchers exist before any trigger can be entered.
        for ( int i = 0; i < m_watchers.Length; i++ ) {
            m_watchers[i] = new GrappleWatcher();
        }
    }

    void Start() {
        m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>( "RaceControl" );
        if ( m_raceManager != null ) {
            m_raceManager.OnRaceStartCountdownEvent += OnCountdownStarted;
            m_raceManager.OnRaceLaunchEvent += OnLaunch;
            m_raceManager.OnRaceAbortedEvent += OnRaceAborted;
            m_raceManager.PostponeLaunch += PostponeLaunch;
            m_raceManager.OnRaceCompleteEvent += OnRaceComplete;
        }

        // The popup is made from a prefab loaded from Resources, and its text is looked up once
        // here.
        GameObject prefab = Resources.Load( "Prefabs/Popups/TutorialHintPopup" ) as GameObject;
        GameObject go = Instantiate( prefab ) as GameObject;
        m_hintPopup = go.GetComponent<PositionPopup>();
        m_popupText = Localisation.Strings.GetString( "ID_TutorialTouchToGrapple" );
    }

    void OnDestroy() {
        if ( m_raceManager != null ) {
            m_raceManager.OnRaceStartCountdownEvent -= OnCountdownStarted;
            m_raceManager.OnRaceLaunchEvent -= OnLaunch;
            m_raceManager.OnRaceAbortedEvent -= OnRaceAborted;
            m_raceManager.PostponeLaunch -= PostponeLaunch;
            m_raceManager.OnRaceCompleteEvent -= OnRaceComplete;
        }
        if ( m_controller != null ) {
            m_controller.OnButtonDownEvent -= OnButtonDown;
            m_controller.OnButtonUpEvent -= OnButtonUp;
        }
        if ( m_vehicle != null ) {
            m_vehicle.OnLapEvent -= OnLapComplete;
        }
        if ( m_hintPopup != null ) {
            // The target is cleared before the popup object is destroyed.
            m_hintPopup.Target = null;
            GameObject.Destroy( m_hintPopup.gameObject );
            m_hintPopup = null;
        }
    }

    private void OnLaunch( object _sender, EventArgs _args ) {
    }

    private void OnRaceComplete( object _sender, EventArgs _args ) {
        m_raceCompleted = true;
        HighlightGrappleNeeded( false );
        m_hintPopup.Target = null;
    }

    private void OnCountdownStarted( object _sender, EventArgs _args ) {
        // Vehicle 0 is taken as the player and assumed to be a PhysicsVehicle, since it is used
        // without a null check.
        m_vehicle = m_raceManager.GetVehicle( 0 ) as PhysicsVehicle;
        m_vehicle.OnLapEvent += OnLapComplete;
        m_controller = m_vehicle.GetComponent<VehicleController>();
        if ( m_controller != null ) {
            m_controller.OnButtonDownEvent += OnButtonDown;
            m_controller.OnButtonUpEvent += OnButtonUp;
        }
        // Cleared so that a restarted race shows hints again.
        m_raceCompleted = false;
    }

    private void OnRaceAborted( object _sender, EventArgs _args ) {
        Debug.Log( "Race Aborted" );
        // Ends any running release watch, whose loop also depends on m_vehicle, which is cleared
        // below.
        StopAllCoroutines();
        if ( m_controller != null ) {
            m_controller.OnButtonDownEvent -= OnButtonDown;
            m_controller.OnButtonUpEvent -= OnButtonUp;
        }
        if ( m_vehicle != null ) {
            m_vehicle.OnLapEvent -= OnLapComplete;
        }
        m_vehicle = null;
        m_controller = null;
        m_hintPopup.Target = null;
    }

    private void OnLapComplete( Vehicle vehicle, float lapTime ) {
    }

    private bool PostponeLaunch() {
        // Returning false never holds back the launch.
        return false;
    }

    private void OnButtonDown( object _sender, EventArgs _args ) {
        // Kept so that trigger handling knows whether the button is held on entry.
        m_buttonDown = true;
        if ( m_activeWatcher != null ) {
            m_activeWatcher.OnButtonDown();
        }
    }

    private void OnButtonUp( object _sender, EventArgs _args ) {
        m_buttonDown = false;
        if ( m_activeWatcher != null ) {
            m_activeWatcher.OnButtonUp();
        }
    }

    private void TutorialEvent_EnterTrigger( TutorialTrigger _trigger ) {
        int index = _trigger.m_triggerID;
        GrappleWatcher watcher = m_watchers[index];

        // Switching to the watcher for this trigger's ID; the previous one is simply left.
        if ( watcher != m_activeWatcher ) {
            m_activeWatcher = watcher;
        }
        // The watcher records the zone even after the race is complete. It returns true for either
        // start zone.
        bool grappleNeeded = m_activeWatcher.OnTrigger( _trigger, m_buttonDown );
        if ( m_raceCompleted == false ) {
            if ( _trigger.m_zone == TutorialTrigger.GrappleZone.StartBegin ) {
                // The hint needs both a popup and a known vehicle, and it takes the vehicle's
                // colour.
                if ( m_hintPopup != null && m_vehicle != null ) {
                    m_hintPopup.Target = m_vehicle.transform;
                    m_hintPopup.Colour = m_vehicle.Colour;
                    m_hintPopup.Popup( m_popupText );
                }
            }

            if ( grappleNeeded ) {
                HighlightGrappleNeeded( grappleNeeded );
            } else {
                if ( _trigger.m_zone == TutorialTrigger.GrappleZone.FinishBegin ) {
                    if ( m_vehicle != null ) {
                        // The target with the same index as the trigger is the direction the
                        // vehicle must face before the highlight clears.
                        StartCoroutine( WatchForGrappleRelease( m_targets[index] ) );
                    }
                }
            }
        }

        // Handled even after completion: ends the watcher, any release watch and the highlight.
        if ( _trigger.m_zone == TutorialTrigger.GrappleZone.FinishEnd ) {
            m_activeWatcher = null;
            StopAllCoroutines();
            HighlightGrappleNeeded( false );
        }
    }

    /// <summary>
    /// Sign of the cross product against up. In Unity's axes, fwd (0,0,1), targetDir (1,0,0) and up
    /// (0,1,0) give +1, meaning the target lies to the right. The result is 0 when the directions
    /// are parallel.
    /// </summary>
    private static float AngleDir( Vector3 fwd, Vector3 targetDir, Vector3 up ) {
        Vector3 perp = Vector3.Cross( fwd, targetDir );
        float dir = Vector3.Dot( perp, up );

        if ( dir > 0.0f ) {
            return 1.0f;
        } else if ( dir < 0.0f ) {
            return -1.0f;
        } else {
            return 0.0f;
        }
    }

    /// <summary>
    /// Polls each fixed step until the vehicle points within a tolerance of the target, or the
    /// target is to its right, then clears the highlight. It also ends when the vehicle is cleared.
    /// </summary>
    private IEnumerator WatchForGrappleRelease( Transform _target ) {
        Vector3 targetPos = _target.position;
        while ( m_vehicle != null ) {
            Vector3 pos = m_vehicle.Position;
            Vector3 idealDir = targetPos - pos;
            idealDir.Normalize();
            Vector3 curDir = m_vehicle.Forward;
            curDir.Normalize();
            float angle = Vector3.Angle( curDir, idealDir );
            float right = AngleDir( curDir, idealDir, m_vehicle.Up );

            // compensation
            float closeEnough = 35.0f;
            Vector3 trackPos = m_vehicle.TrackPoint;
            Vector3 trackToVehicleDir = pos - trackPos;
            float trackPosToVehiclePosDistSq = trackToVehicleDir.sqrMagnitude;
            // The compensation applies only when the vehicle is more than about 0.71 units
            // (squared 0.5) from its track point.
            if ( trackPosToVehiclePosDistSq > 0.5f ) {
                trackToVehicleDir.Normalize();
                float trackWidthDiv2 = m_vehicle.TrackWidth * 0.5f;
                Vector3 trackNormal = m_vehicle.TrackNormal;
                float dist = Mathf.Sqrt( trackPosToVehiclePosDistSq );
                float outside = Vector3.Dot( trackToVehicleDir, trackNormal );
                // The tolerance shifts by up to 10 degrees in proportion to the distance from the
                // track point over half the track width, signed by the offset's alignment with the
                // track normal. Width 20 and distance 5 give 5 degrees, so an offset along the
                // normal gives 30 and one against it gives 40.
                float compensation = Mathf.Lerp( 0.0f, 10.0f, dist / trackWidthDiv2 );
                compensation = Mathf.Clamp( compensation, 0.0f, 10.0f );
                closeEnough += compensation * -outside;
            }

            if ( angle < closeEnough || right > 0.0f ) {
                break;
            }
            yield return YieldCache.WaitForFixedUpdate;
        }

        HighlightGrappleNeeded( false );
    }

    private void HighlightGrappleNeeded( bool _highlight ) {
        foreach ( PackedSprite indicator in m_grappleIndicators ) {
            // Indicators are hidden whenever highlighting is off.
            indicator.Hide( _highlight == false );
        }
    }

    private void ButtonDown() {
        // Passes a press to the vehicle only when one is set.
        if ( m_vehicle != null ) {
            m_vehicle.ButtonDown();
        }
    }

    private void ButtonUp() {
        if ( m_vehicle != null ) {
            m_vehicle.ButtonUp();
        }
    }

    /// <summary>
    /// Remembers the last zone entered for one grapple point. Entering a start zone reports that a
    /// grapple is needed. The button checks accept a press in every zone but FinishEnd and a
    /// release in every zone but StartEnd.
    /// </summary>
    private class GrappleWatcher {
        private TutorialTrigger.GrappleZone m_currentZone;
        private bool m_buttonDown;

        public void OnButtonDown() {
        }
        public void OnButtonUp() {
        }
        public bool OnTrigger( TutorialTrigger _trigger, bool _buttonDown ) {
            m_currentZone = _trigger.m_zone;
            switch ( m_currentZone ) {
                case TutorialTrigger.GrappleZone.StartBegin:
                case TutorialTrigger.GrappleZone.StartEnd:
                    return true;

                case TutorialTrigger.GrappleZone.FinishBegin:
                case TutorialTrigger.GrappleZone.FinishEnd:
                    break;
            }
            return false;
        }

        public bool IsButtonDownOK() {
            switch ( m_currentZone ) {
                case TutorialTrigger.GrappleZone.StartBegin:
                case TutorialTrigger.GrappleZone.StartEnd:
                case TutorialTrigger.GrappleZone.FinishBegin:
                    return true;
                case TutorialTrigger.GrappleZone.FinishEnd:
                    break;
            }

            return false;
        }

        public bool IsButtonUpOK() {
            switch ( m_currentZone ) {
                case TutorialTrigger.GrappleZone.StartBegin:
                case TutorialTrigger.GrappleZone.FinishBegin:
                case TutorialTrigger.GrappleZone.FinishEnd:
                    return true;
            }

            return false;
        }
    }
}
