/*
 * A chaser that follows the track and hunts racers. Each fixed step it moves forward along the
 * track through a traverser and snaps its rigidbody onto the track point and tangent. Its speed is
 * scaled by a per-spline schedule and a respite factor. A repeating timer runs InfrequentUpdate,
 * which measures forward distances to living racers and sets an acceleration through a catch-up,
 * survival, cool-down and cruise state machine. The timer starts at race launch, or in Start when
 * there is no race manager. GotoState does the entry work for each state, and StoppedPursuit
 * cancels the timer and brakes to zero. Update blends the child visuals between the previous and
 * current fixed-step poses.
 */
using UnityEngine;

[AddComponentMenu("Gameplay/Flee/Pursuer")]
public class FleePursuer
    :
    MonoBehaviour,
    DynamicCamera.Vehicle
{
    /// <summary>
    /// CatchUp, Survival and CoolDown change into each other on distance thresholds. Cruise only
    /// holds m_coolDownSpeed. StoppedPursuit ends all further decisions.
    /// </summary>
    enum State
    {
        CatchUp,
        Survival,
        CoolDown,
        Cruise,
        StoppedPursuit
    }

    /// <summary>
    /// These two values give camera tracking hysteresis: tracking starts when a human is under 30
    /// and stops only when the nearest human is 40 or more, so a human at 35 keeps whatever state
    /// is current.
    /// </summary>
    const float c_trackingThresholdEnter = 30.0f;
    const float c_trackingThresholdExit = 40.0f;
    const float c_killDistance = 20.0f;
    /// <summary>
    /// Seconds between InfrequentUpdate calls, about 0.067. It is also the interval used to turn a
    /// change in gap into a relative speed.
    /// </summary>
    const float c_tickRate = 15.0f / 225.0f;

    Transform m_transform;
    Rigidbody m_rigidBody;
    TrackTraverser m_traverser;
    FleePursuerVisuals m_visuals;
    RaceManager m_raceManager;

    Vector3 m_prevPosition;
    Quaternion m_prevRotation;
    /// <summary>
    /// The fraction of the way from the previous fixed-step pose to the current one. Update adds
    /// frame time over the fixed step, and FixedUpdate subtracts one whole step.
    /// </summary>
    float m_interpolation;

    float m_speed;
    float m_acceleration;

    State m_state;
    float m_timeInState;
    /// <summary>
    /// NaN means there is no previous sample, so the next relative speed is taken as zero.
    /// </summary>
    float m_lastDistance;
    /// <summary>
    /// Survival tiers carried over from earlier Survival stints. It is reset on entering CoolDown
    /// or Cruise.
    /// </summary>
    float m_accumulatedSurvivalTier;

    /// <summary>
    /// The number of overlapping respites. With the default 0.8, two active respites give a speed
    /// scale of 0.8^2 = 0.64.
    /// </summary>
    int m_respiteLevel;
    float m_respiteSpeedScale = 1.0f;

    bool m_cameraTracking;

    TrackSpline m_speedSpline;
    /// <summary>
    /// -1 means the schedule has no entry for the current spline, so the schedule scale stays at 1.
    /// </summary>
    int m_speedSplineIndex = -1;
    Vector3 m_trackPoint;
    Vector3 m_trackTangent;
    Vector3 m_trackNormal;
    float m_trackWidth;

    public SpeedSchedule m_speedSchedule;
    /// <summary>
    /// A normalised schedule speed s becomes s*scale+offset. With the defaults, 0 maps to 0.5 and 1
    /// maps to 1.
    /// </summary>
    public float m_speedScheduleScale = 0.5f;
    public float m_speedScheduleOffset = 0.5f;
    public float m_respiteScale = 0.8f;
    public float m_respiteTime = 1.0f;
    public float m_coolDownDistanceThreshold = 60.0f;
    public float m_survivalInDistanceThreshold = 30.0f;
    public float m_survivalOutDistanceThreshold = 40.0f;
    public float m_chomperPushDistanceThreshold = 20.0f;
    public float m_boredomDistanceThreshold = 110.0f;
    public float m_coolDownSpeed = 30.0f;
    public float m_catchupSpeed = 45.0f;
    public float m_survivalCatchupTierSpeed = 1.0f;
    public float m_survivalCatchupTierTime = 10.0f;
    public float m_reactionTime = 1.0f;
    public float m_maxAcceleration = 10.0f;
    public float m_shutdownTime = 2.0f;

    /// <summary>
    /// The traverser is seeded at the spawn position. The previous pose starts equal to the current
    /// one so the first blend does not jump.
    /// </summary>
    void Awake()
    {
        m_transform = transform;
        m_rigidBody = rigidbody;
        m_visuals = GetComponentInChildren<FleePursuerVisuals>();
        m_traverser = new TrackTraverser(m_transform.position);
        m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");

        m_prevPosition = m_transform.position;
        m_prevRotation = m_transform.rotation;
    }

    /// <summary>
    /// With a race manager, pursuit waits for the launch event and camera tracking waits for its
    /// ready event. Without one, both start at once. In either case the body is then snapped onto
    /// the track.
    /// </summary>
    void Start()
    {
        if (m_raceManager != null)
        {
            m_raceManager.OnTrackingCameraReadyEvent += OnTrackingCameraReady;
            m_raceManager.OnRaceLaunchEvent += OnRaceStart;
            m_raceManager.OnRaceReplayEvent += OnRaceStop;
            m_raceManager.OnRaceAbortedEvent += OnRaceStop;
        }
        else
        {
            GotoState(State.CatchUp);
            InvokeRepeating("InfrequentUpdate", c_tickRate, c_tickRate);

            EnableCameraTrack();
        }

        m_traverser.GetInfo(out m_trackPoint, out m_trackTangent, out m_trackNormal, out m_trackWidth);
        Vector3 up = m_traverser.GetUp();
        m_rigidBody.MovePosition(m_trackPoint + m_traverser.GetHeight(0.0f) * up);
        m_rigidBody.MoveRotation(Quaternion.LookRotation(m_trackTangent, up));

        // Starting at 1 makes the visuals show the current pose until the first fixed step runs.
        m_interpolation = 1.0f;
        if (m_visuals != null)
        {
            m_visuals.Init(this);
        }
    }

    /// <summary>
    /// Unsubscribes so the race manager no longer calls into a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        if (m_raceManager != null)
        {
            m_raceManager.OnTrackingCameraReadyEvent -= OnTrackingCameraReady;
            m_raceManager.OnRaceLaunchEvent -= OnRaceStart;
            m_raceManager.OnRaceReplayEvent -= OnRaceStop;
            m_raceManager.OnRaceAbortedEvent -= OnRaceStop;
        }
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;
        // For example, a 0.01 s frame with a 0.02 s fixed step adds 0.5. The clamp keeps the blend
        // between the two stored poses.
        m_interpolation = Mathf.Clamp01(m_interpolation + deltaTime / Time.fixedDeltaTime);
        
        if (m_visuals != null)
        {
            m_visuals.Transform.position = Vector3Utils.LerpNoClamp(m_prevPosition, m_transform.position, m_interpolation);
            m_visuals.Transform.rotation = Quaternion.Slerp(m_prevRotation, m_transform.rotation, m_interpolation);
            m_visuals.PursuerUpdate();
        }
    }

    void FixedUpdate()
    {
        // The schedule lookup is a name search, so it runs only when the traverser moves onto a
        // different spline.
        if (m_traverser.CurrentTrackSpline != m_speedSpline)
        {
            m_speedSpline = m_traverser.CurrentTrackSpline;
            UpdateSpeedSplineIndex();
        }

        float schedSpeedScale = 1.0f;
        if (m_speedSplineIndex >= 0)
        {
            // Example: 25 units along the spline with a segment length of 10 gives segmentDistance
            // 2.5, index0 2 and fraction 0.5, so speeds[2] and speeds[3] are blended evenly.
            float currentDistance = m_speedSpline.ReParamTtoS(m_traverser.CurrentT);
            SpeedSchedule.SplineData data = m_speedSchedule.m_splineData[m_speedSplineIndex];
            float segmentDistance = currentDistance / data.m_segmentLength;
            int index0 = Mathf.FloorToInt(segmentDistance);
            // The cap keeps index0+1 inside the array. Past the last sample the fraction exceeds 1
            // and Lerp clamps it to the final speed.
            index0 = System.Math.Min(index0, data.m_normalisedSpeeds.Length - 2);
            float fraction = segmentDistance - index0;
            float speed0 = data.m_normalisedSpeeds[index0];
            float speed1 = data.m_normalisedSpeeds[index0 + 1];
            schedSpeedScale = Mathf.Lerp(speed0, speed1, fraction);
            schedSpeedScale = schedSpeedScale * m_speedScheduleScale + m_speedScheduleOffset;
        }

        // This fixed step uses up one whole interval, so Update restarts its blend from the pose
        // saved below.
        --m_interpolation;

        // Inside FixedUpdate, Unity returns the fixed timestep here.
        float deltaTime = Time.deltaTime;
        m_timeInState += deltaTime;
        // Speed integrates whatever acceleration the last InfrequentUpdate tick chose.
        m_speed += m_acceleration * deltaTime;

        // The pose is saved before moving so Update can blend from it. At zero speed the body is
        // not moved and both poses stay equal.
        m_prevPosition = m_transform.position;
        m_prevRotation = m_transform.rotation;
        if (m_speed != 0.0f)
        {
            float speed = m_speed * schedSpeedScale * m_respiteSpeedScale;
            // The traverser projects this forward guess onto the track. The body is then placed at
            // the track point plus height along up, facing the tangent.
            Vector3 position = m_transform.position + m_transform.forward * deltaTime * speed;
            m_traverser.Move(position);

            m_traverser.GetInfo(out m_trackPoint, out m_trackTangent, out m_trackNormal, out m_trackWidth);
            Vector3 up = m_traverser.GetUp();
            m_rigidBody.MovePosition(m_trackPoint + m_traverser.GetHeight(0.0f) * up);
            m_rigidBody.MoveRotation(Quaternion.LookRotation(m_trackTangent, up));
        }
    }

    void OnTrackingCameraReady(object _sender, System.EventArgs _args)
    {
        EnableCameraTrack();
    }

    void OnRaceStart(object _sender, System.EventArgs _args)
    {
        GotoState(State.CatchUp);
        InvokeRepeating("InfrequentUpdate", c_tickRate, c_tickRate);
    }

    void OnRaceStop(object _sender, System.EventArgs _args)
    {
        CancelInvoke("InfrequentUpdate");
    }

    /// <summary>
    /// A touch kills only if the vehicle is at most c_killDistance ahead along the track and Kill
    /// reports success. The pursuer then backs off into CoolDown unless it is cruising.
    /// </summary>
    void OnTriggerEnter(Collider _collider)
    {
        if (m_state == State.StoppedPursuit)
        {
            return;
        }

        PhysicsVehicle vehicle = _collider.transform.root.GetComponent<PhysicsVehicle>();
        if (vehicle != null)
        {
            float distance = TrackUtils.ForwardDistance(m_traverser.Location, vehicle.Location);
            if (!float.IsNaN(distance) && distance <= c_killDistance && vehicle.Kill())
            {
                if (m_state != State.Cruise &&
                    m_state != State.StoppedPursuit)
                {
                    GotoState(State.CoolDown);
                }

                if (m_visuals != null)
                {
                    m_visuals.OnKilledVehicle(vehicle);
                }
            }
        }
    }

    /// <summary>
    /// Each call slows the pursuer by one more factor of m_respiteScale for m_respiteTime seconds.
    /// Overlapping calls stack, and each one is undone by its own EndRespite.
    /// </summary>
    void OnRespite()
    {
        ++m_respiteLevel;
        UpdateRespiteSpeedScale();
        Invoke("EndRespite", m_respiteTime);
    }

    void EndRespite()
    {
        --m_respiteLevel;
        UpdateRespiteSpeedScale();
    }

    void UpdateRespiteSpeedScale()
    {
        m_respiteSpeedScale = Mathf.Pow(m_respiteScale, m_respiteLevel);
    }

    void EnableCameraTrack()
    {
        DynamicCamera dynamicCamera = DynamicCamera.Get;
        if (dynamicCamera != null)
        {
            dynamicCamera.TrackObject(this, false);
        }
        // The flag is set even without a camera, so the hysteresis check in InfrequentUpdate stays
        // consistent.
        m_cameraTracking = true;
    }

    void DisableCameraTrack()
    {
        DynamicCamera dynamicCamera = DynamicCamera.Get;
        if (dynamicCamera != null)
        {
            dynamicCamera.UntrackObject(this);
        }
        m_cameraTracking = false;
    }

    /// <summary>
    /// Each tick gathers the gaps to living racers and either forces catch-up speed or runs the
    /// current state's handler. It then turns camera tracking on or off.
    /// </summary>
    void InfrequentUpdate()
    {
        if (m_state == State.StoppedPursuit)
        {
            return;
        }

        float minDistanceHuman = float.MaxValue;
        // Racers whose forward distance is NaN are skipped. The lurch vehicle is the living racer
        // farthest ahead.
        float minDistance = float.MaxValue;
        float lurchDistance = 0.0f;
        Vehicle lurchVehicle = null;
        bool humanAlive = false;
        for (int i = 0; m_raceManager != null && i < m_raceManager.NumRacers; ++i)
        {
            PhysicsVehicle vehicle = m_raceManager.GetVehicle(i) as PhysicsVehicle;
            if (vehicle != null && !vehicle.IsDead)
            {
                // The first NumHumans racer indices are the human players.
                bool human = i < m_raceManager.NumHumans;
                // The boredom catch-up below applies only when at least one human is alive.
                humanAlive |= human;

                float distance = TrackUtils.ForwardDistance(m_traverser.Location, vehicle.Location);
                if (!float.IsNaN(distance))
                {
                    if (human && distance < minDistanceHuman)
                    {
                        minDistanceHuman = distance;
                    }
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                    }
                    if (distance > lurchDistance)
                    {
                        lurchDistance = distance;
                        lurchVehicle = vehicle;
                    }
                }
            }
        }

        float lurchHeadDistance = float.MaxValue;
        if (lurchVehicle != null)
        {
            // This is measured the other way round, from the farthest racer forward to the
            // pursuer. A small value triggers the chomper push below.
            lurchHeadDistance = TrackUtils.ForwardDistance(lurchVehicle.Location, m_traverser.Location);
        }

        float relativeSpeed = 0.0f;
        // The value is positive when the gap shrinks. For example, a gap going from 30 to 29 in
        // one tick gives 15 units per second.
        if (!float.IsNaN(m_lastDistance) && !float.IsNaN(minDistance))
        {
            // Note: negation for speed = -velocity.
            relativeSpeed = (m_lastDistance - minDistance) / c_tickRate;
        }
        m_lastDistance = minDistance;

        // This override applies in any state. CoolDown is left for CatchUp, while Survival and
        // Cruise keep their state but still aim for catch-up speed this tick.
        if (lurchHeadDistance < m_chomperPushDistanceThreshold ||
            (humanAlive && minDistanceHuman > m_boredomDistanceThreshold))
        {
            if (m_state == State.CoolDown)
            {
                GotoState(State.CatchUp);
            }
            TendToSpeed(m_catchupSpeed);
        }
        else
        {
            switch (m_state)
            {
            case State.CatchUp:
                DoCatchup(minDistance);
                break;
            case State.Survival:
                DoSurvival(minDistance, relativeSpeed);
                break;
            case State.CoolDown:
                DoCoolDown(minDistance);
                break;
            case State.Cruise:
                TendToSpeed(m_coolDownSpeed);
                break;
            }
        }

        float trackingThreshold = m_cameraTracking ? c_trackingThresholdExit : c_trackingThresholdEnter;
        // With no human alive, minDistanceHuman stays at MaxValue, so tracking is switched off.
        bool shouldTrack = minDistanceHuman < trackingThreshold;
        if (shouldTrack != m_cameraTracking)
        {
            if (shouldTrack)
            {
                EnableCameraTrack();
            }
            else
            {
                DisableCameraTrack();
            }
        }
    }

    void DoCatchup(float _distance)
    {
        // The 30 enter and 40 leave thresholds here and in DoSurvival keep the state from
        // flickering at one distance.
        if (_distance < m_survivalInDistanceThreshold)
        {
            GotoState(State.Survival);
            return;
        }
        TendToSpeed(m_catchupSpeed);
    }

    void DoSurvival(float _distance, float _relativeSpeed)
    {
        if (_distance > m_survivalOutDistanceThreshold)
        {
            GotoState(State.CatchUp);
            return;
        }

        // Example with defaults: 5 s in Survival plus 1 carried tier gives 1.5 tiers, so
        // speedAbove is 1.5 and the target speed is 31.5.
        float totalTierTime = (m_timeInState / m_survivalCatchupTierTime) + m_accumulatedSurvivalTier;
        float speedAbove = totalTierTime * m_survivalCatchupTierSpeed;
        float speed = m_coolDownSpeed + speedAbove;
        if (m_speed < speed)
        {
            TendToSpeed(speed);
        }
        else
        {
            // Once at base speed, acceleration aims for a closing speed of speedAbove on the
            // nearest racer.
            float speedError = speedAbove - _relativeSpeed;
            float acceleration = speedError / m_reactionTime;
            TendToAcceleration(acceleration);
        }
    }

    void DoCoolDown(float _distance)
    {
        // The pursuer stays slow until the nearest racer has pulled more than 60 ahead, then it
        // resumes the chase.
        if (_distance > m_coolDownDistanceThreshold)
        {
            GotoState(State.CatchUp);
            return;
        }
        TendToSpeed(m_coolDownSpeed);
    }

    /// <summary>
    /// This is a proportional controller. A target of 45 from 30 with a 1 s reaction asks for 15,
    /// which TendToAcceleration clamps to 10.
    /// </summary>
    void TendToSpeed(float _speed)
    {
        float speedError = _speed - m_speed;
        float acceleration = speedError / m_reactionTime;
        TendToAcceleration(acceleration);
    }

    void TendToAcceleration(float _acceleration)
    {
        m_acceleration = Mathf.Clamp(_acceleration, -m_maxAcceleration, m_maxAcceleration);
    }

    /// <summary>
    /// The first schedule entry whose name matches wins. With no match, or with a null schedule or
    /// spline, the index stays -1.
    /// </summary>
    void UpdateSpeedSplineIndex()
    {
        m_speedSplineIndex = -1;
        if (m_speedSchedule == null || m_speedSpline == null)
        {
            return;
        }
        for (int i = 0; i < m_speedSchedule.m_splineData.Length; ++i)
        {
            if (m_speedSchedule.m_splineData[i].m_name == m_speedSpline.name)
            {
                m_speedSplineIndex = i;
                break;
            }
        }
    }

    // Called from FleeManager via a message, so it doesn't break hard if we're missing.
    public void FleeManager_StopPursuit()
    {
        GotoState(State.StoppedPursuit);
    }

    /// <summary>
    /// Cruise holds m_coolDownSpeed, and kills no longer switch it to CoolDown.
    /// </summary>
    public void FleeManager_Cruise()
    {
        GotoState(State.Cruise);
    }

    /// <summary>
    /// Asking for the current state does nothing, so the timer and acceleration are not reset.
    /// </summary>
    void GotoState(State _state)
    {
        if (m_state != _state)
        {
            switch (m_state)
            {
            case State.Survival:
                // Leaving Survival adds the current stint to the tiers carried from earlier ones.
                m_accumulatedSurvivalTier += m_timeInState / m_survivalCatchupTierTime;
                break;
            }

            switch (_state)
            {
            case State.CatchUp:
                // The entry accelerations act until the next tick recomputes them.
                m_acceleration = m_maxAcceleration;
                break;
            case State.Survival:
                m_acceleration = 0.0f;
                break;
            case State.CoolDown:
                m_accumulatedSurvivalTier = 0.0f;
                m_lastDistance = float.NaN;
                m_acceleration = -m_maxAcceleration;
                break;
            case State.Cruise:
                m_accumulatedSurvivalTier = 0.0f;
                m_lastDistance = float.NaN;
                m_acceleration = 0.0f;
                break;
            case State.StoppedPursuit:
                CancelInvoke("InfrequentUpdate");
                // Example: at speed 40 with a 2 s shutdown the pursuer brakes at -20 per second.
                // EndShutdown then pins speed and acceleration to zero so speed does not keep
                // falling below zero.
                m_acceleration = -m_speed / m_shutdownTime;
                Invoke("EndShutdown", m_shutdownTime);
                break;
            }

            m_state = _state;
            m_timeInState = 0.0f;
        }
    }

    void EndShutdown()
    {
        m_speed = 0.0f;
        m_acceleration = 0.0f;
    }

    public Vector3 Position
    {
        get { return m_transform.position; }
    }

    public float TrackForwardSpeed
    {
        get { return m_speed; }
    }

    public TrackSpline CurrentTrackSpline
    {
        get { return m_traverser.CurrentTrackSpline; }
    }

    public TrackHub CurrentTrackHub
    {
        get { return m_traverser.CurrentTrackHub; }
    }

    public float CurrentT
    {
        get { return m_traverser.CurrentT; }
    }

    public int CurrentHubSector
    {
        get { return m_traverser.CurrentHubSector; }
    }

    public Vector3 TrackPoint
    {
        get { return m_trackPoint; }
    }

    public Vector3 TrackTangent
    {
        get { return m_trackTangent; }
    }

    public Vector3 TrackNormal
    {
        get { return m_trackNormal; }
    }

    public float TrackWidth
    {
        get { return m_trackWidth; }
    }

    public float EnginePitch
    {
        // InverseLerp clamps, so this is 0 at cool-down speed and 1 at catch-up speed. With the
        // defaults, a speed of 37.5 gives 0.5.
        get { return Mathf.InverseLerp(m_coolDownSpeed, m_catchupSpeed, m_speed); }
    }
}
