/*
 * Moves the active finish line onto the nearest track spline, can spawn a start grid, a camera and
 * the racers, and works out lap waypoints from the spline graph. Awake keeps only the
 * highest-priority Finish-tagged line active. Start snaps the line to a safe spline parameter,
 * builds the grid, and spawns racers only when no RaceControl object exists. It then derives a
 * precedence ordering of splines by walking hubs from the finish spline and numbers waypoints from
 * that ordering. Other code reads the results through Get and the accessors, and OnReverseTrack
 * switches lap time and AI adjustment to their reversed values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FinishLine : MonoBehaviour
{
    TrackSpline m_trackSpline;
    GameObject m_grid;
    /// <summary>
    /// Curve parameter of the finish line on m_trackSpline, from ClosestTTo and possibly snapped in
    /// Start; SpawnAIVehicle and Location reuse it.
    /// </summary>
    float m_splineT;
    /// <summary>
    /// Waypoint total, two per spline that every route passes through; RequiredLapSequence returns
    /// the same value.
    /// </summary>
    int m_numWaypoints;
    int m_numSplines;
    /// <summary>
    /// Chooses between the forward and reversed best lap time and AI adjustment.
    /// </summary>
    bool m_reversed;

    public int m_priority = 0;
    public GameObject DynamicCamera = default(GameObject);
    public GameObject m_gridPrefab = default(GameObject);
    public float m_gridScaleTweak = 1.0f;
    public float m_gridYOffset = 0.0f;
    public bool m_spawnVehicles = true;
    public bool m_disableRendering = false;

    public float m_bestLapTime;
    public float m_bestLapTimeRev;

    /// <summary>
    /// Visual prefabs indexed by player index in SpawnAIVehicle, covering indices 0 to 3.
    /// </summary>
    private string[] c_visualsPrefabPaths = new string[] { "Prefabs/VehicleVisualsA",
                                                           "Prefabs/VehicleVisualsB",
                                                           "Prefabs/VehicleVisualsC",
                                                           "Prefabs/VehicleVisualsD" };

    public float m_aiAdjust;
    public float m_aiAdjustRev;

    public void OnReverseTrack()
    {
        // Each call flips direction, so two calls restore the forward values.
        m_reversed = !m_reversed;
    }
    
    // Disable other finish lines, keeping the highest priority one active
    void Awake()
    {
        // Compares this line with every other Finish-tagged object, each of which is expected to
        // carry a FinishLine component.
        GameObject[] finishes = GameObject.FindGameObjectsWithTag("Finish");
        foreach(GameObject finishGO in finishes)
        {
            if(finishGO != gameObject)
            {
                var finish = finishGO.GetComponent<FinishLine>();
                // Lines of equal or lower priority are deactivated, along with any grid they have
                // already spawned.
                if(finish.m_priority <= m_priority)
                {
                    finishGO.active = false;
                    if(finish.m_grid != null)
                    {
                        finish.m_grid.SetActiveRecursively(false);
                    }
                }
                else if(m_priority < finish.m_priority)
                {
                    // A line of higher priority elsewhere deactivates this one instead.
                    gameObject.active = false;
                    if(m_grid != null)
                    {
                        m_grid.SetActiveRecursively(false);
                    }
                }
            }
        }
    }
    
    // Find the track that the finish line is over, and calculate
    // the sub division progress for it. Also establish the number
    // of waypoints an racer should need to complete a lap.
    void Start()
    {
        Transform finishLineTransform = transform;
        // Every distance and parameter below is measured along the spline nearest the finish
        // line's position.
        m_trackSpline = TrackSpline.FindClosestToPoint(finishLineTransform.position);
        
        PersistentState pstate = PersistentState.Get();
        
        // Calculate racer 0 progress along track
        
        m_splineT = m_trackSpline.ClosestTTo(finishLineTransform.position);

        // Snap to start or end if too close
        float length = m_trackSpline.Length;
        // Converts the curve parameter to a distance s along the spline, so the margins below are
        // in distance units.
        float s = m_trackSpline.ReParamTtoS(m_splineT);
        // With no hub at the tail the spline just ends there. Within 1.25 of the end the line
        // snaps back to the start, and between 1.25 and 2.5 it is pulled back to length minus 2.5.
        // For example, on a spline of length 100, s = 99 becomes t = 0 and s = 98 becomes s =
        // 97.5.
        if(m_trackSpline.HubAtTail == null)
        {
            if(s > length - 1.25f)
            {
                Debug.LogWarning ("FinishLine is too close to spline end, snapping to start");
                m_splineT = 0.0f;
            }
            else if(s > length - 2.5f)
            {
                Debug.LogWarning ("FinishLine is too close to spline end, snapping to end limit");
                m_splineT = m_trackSpline.ReParamStoT(length - 2.5f);
            }
        }
        else
        {
            // With a tail hub, both ends keep a margin of 2.5, so on length 100 s = 1 becomes s =
            // 2.5 and s = 99 becomes s = 97.5.
            if(s < 2.5f)
            {
                Debug.LogWarning ("FinishLine is too close to spline start, snapping to start limit");
                m_splineT = m_trackSpline.ReParamStoT(2.5f);
            }
            else if(s > length - 2.5f)
            {
                Debug.LogWarning ("FinishLine is too close to spline end, snapping to end limit");
                m_splineT = m_trackSpline.ReParamStoT(length - 2.5f);
            }
        }

        
        Vector3 currPos;
        Vector3 currTangent;
        Vector3 currWidth;
        float currWidthSize;
        // Gives position, tangent, lateral direction and half-width at the finish parameter; it is
        // a half-width because later code spans currWidthSize on each side of the centre line.
        m_trackSpline.InfoAtT(m_splineT, out currPos, out currTangent, out currWidth, out currWidthSize);
        
        Vector3 up = m_trackSpline.UpAtT(m_splineT);
        float heightAboveSpline = m_trackSpline.HeightAt(m_splineT, 0.0f);
        
        Vector3 centreLineLocation = currPos;
        centreLineLocation.y += heightAboveSpline;
        // The line sits one unit above the surface height at the centre line and is turned along
        // the tangent, using the spline's up vector.
        Vector3 raisedCentreLineLocation = centreLineLocation + Vector3.up;
        
        finishLineTransform.position = raisedCentreLineLocation;
        finishLineTransform.rotation = Quaternion.LookRotation(currTangent, up);

        // Display the line renderer. Useful for eyeballing.
        if(!m_disableRendering)
        {
            LineRenderer lineRenderer = gameObject.AddComponent<LineRenderer>();
            // The drawn segment spans the full track width, currWidthSize each way along
            // currWidth, lifted 0.01 along up.
            lineRenderer.SetPosition(0, raisedCentreLineLocation + up * 0.01f - currWidthSize * currWidth);
            lineRenderer.SetPosition(1, raisedCentreLineLocation + up * 0.01f + currWidthSize * currWidth);
            lineRenderer.SetColors(Color.green, Color.green);

            Material vertexColour = Resources.Load("Materials/VertexColour") as Material;
            lineRenderer.sharedMaterial = vertexColour;
        }

        // Create grid
        if(m_gridPrefab != null)
        {
            // Spawn grid and scale it to start box dimensions 
            m_grid = Instantiate(m_gridPrefab) as GameObject;

            // Each start box takes one sixth of the half-width before m_gridScaleTweak is applied,
            // and the same value scales the grid uniformly on all axes.
            float startBoxWidth = currWidthSize / 6.0f;
            
            startBoxWidth = startBoxWidth * m_gridScaleTweak;
            
            // The mesh's local y extent times the uniform scale gives the box length in world
            // units; for example, a mesh 2 tall at scale 1.5 gives length 3.
            float startBoxLength = m_grid.GetComponentInChildren<MeshFilter>().mesh.bounds.size.y;
            startBoxLength = startBoxLength * startBoxWidth;

            Vector3 startLinePos = centreLineLocation;
            // Shifts the grid forward by half a box length from the centre line, then raises it by
            // m_gridYOffset.
            startLinePos = startLinePos + finishLineTransform.forward * ((startBoxLength) / 2.0f);
            startLinePos.y += m_gridYOffset;

            m_grid.transform.position = startLinePos;
            m_grid.transform.rotation = finishLineTransform.rotation;
            m_grid.transform.localScale = new Vector3(startBoxWidth,startBoxWidth,startBoxWidth);
            // Parenting the grid to the finish line makes it follow this object's transform and
            // active state.
            m_grid.transform.parent = transform;
        }

        Vehicle[] vehicles = null;
        
        // When a RaceControl object exists, nothing is spawned here, vehicles stays null and
        // Launch is never started.
        if(m_spawnVehicles && GameObject.FindWithTag("RaceControl") == null)
        {
            // Spawn a vehicle for every player
            GameObject mainCamera = GameObject.FindWithTag("MainCamera");
            DynamicCamera dynamicCamera = null;
            if(Settings.DynamicCamera)
            {
                GameObject dynamic = Instantiate(DynamicCamera) as GameObject;
                dynamicCamera = dynamic.GetComponent<DynamicCamera>();
                dynamicCamera.camera.backgroundColor = mainCamera.camera.backgroundColor;
                Destroy(mainCamera);
                mainCamera = dynamic;
            }
            
            // Make sure the camera has a GUILayer
            GUILayer guiLayer = mainCamera.GetComponent<GUILayer>();
            if(guiLayer == null)
            {
                mainCamera.AddComponent<GUILayer>();
            }
            
            
            StartGrid startGrid = GetComponent<StartGrid>();

            // Default start positions spread racers evenly across the band from -rumbleAvoidProp
            // to +rumbleAvoidProp of the half-width. With 3 racers and rumbleAvoidProp 0.5, prop
            // goes 0.25, 0.5 and 0.75, which map to -0.25, 0 and 0.25.
            float avoidZone = m_trackSpline.rumbleAvoidProp * 2.0f;
            float avoidZoneMin = -m_trackSpline.rumbleAvoidProp;
            
            // pstate.totalToSpawn sets the racer count, and each index becomes one vehicle in this
            // array.
            vehicles = new Vehicle[pstate.totalToSpawn];

            for(int i = 0; i < pstate.totalToSpawn; ++i)
            {
                float prop = (i+1) / (float)(pstate.totalToSpawn+1);
                prop = prop * avoidZone + avoidZoneMin;

                Vector3 startPos = currPos + prop * currWidthSize * currWidth;
                startPos.y = startPos.y + heightAboveSpline;
                
                Quaternion startOrientation = Quaternion.LookRotation(currTangent);
                float startSpeed = 1.0f;
                
                // When a StartGrid component is present, it overrides the computed position,
                // orientation and start speed.
                if(startGrid != null)
                {
                    startGrid.GetLaunchTransform(i, pstate.totalToSpawn, out startPos, out startOrientation, out startSpeed);
                }

                // The first numPlayersToSpawn indices are human players; the rest get AI
                // controllers.
                bool isPlayerVehicle = i < pstate.numPlayersToSpawn;

                // The dynamic camera always follows human vehicles, and follows AI vehicles only
                // when DynamicCameraTrackAI is set.
                var dynCamera = (isPlayerVehicle || Settings.DynamicCameraTrackAI) ? dynamicCamera : null;

                Vehicle vehicle = VehicleFactory.Create(Settings.VehicleType, i, i, startPos, startOrientation);
                
                vehicles[i] = vehicle;
                
                if(isPlayerVehicle)
                {
                    // Touch regions are in normalised screen space. One player gets the whole
                    // screen and two players get the left and right halves. Three or more get
                    // quadrants, where players 0 and 1 take x 0 and players 2 and 3 take x 0.5,
                    // with even indices at y 0 and odd indices at y 0.5.
                    Rect touch = new Rect(0,0,1,1);
                    
                    if(pstate.numPlayersToSpawn > 1)
                    {
                        if(pstate.numPlayersToSpawn == 2)
                        {
                            touch = new Rect(i*0.5f,0,0.5f,1);
                        }
                        else
                        {
                            int tx = (i < 2) ? 0 : 1;
                            int ty = (i % 2);
                            float minX = tx * 0.5f;
                            float minY = ty * 0.5f;
                            float width = 0.5f;
                            float height = 0.5f;
                            touch = new Rect(minX, minY, width, height);
                        }
                    }
                    
                    VehicleFactory.AddHumanController(vehicle, new TouchRegion(touch));
                }
                else
                {
                    VehicleFactory.AddAIController(vehicle, pstate.aiDifficulty, true);
                }
                
                if(dynCamera != null)
                {
                    dynCamera.TrackObject(vehicle, isPlayerVehicle);
                }
            }

            StartFanfare fanfare = GetComponent<StartFanfare>();
            if(fanfare != null)
            {
                fanfare.LaunchFanfare();
            }

            SceneSettings.RenderSettings.MeshBatcher.Batch();
        }
        
        // Generate ordering information for the track spline

        TrackSpline[] splines = TrackSpline.All;
        // The ordering matrix is sized by the total spline count and indexed by TrackSpline.Index,
        // so every Index has to be below that count.
        m_numSplines = splines.Length;
        SplineOrdering splineOrdering = new SplineOrdering(m_numSplines);

        // Starts the walk at the finish spline with an empty predecessor set.
        GenerateSplineOrdering(splineOrdering, new SetList<int>(), m_trackSpline);
        
        // Assign waypoints for all the vehicles

        AssignSplineWaypoints(splineOrdering, splines);
        
        // Launch vehicles when scene is loaded
        if(vehicles != null)
        {
            StartCoroutine(Launch(vehicles));
        }
    }
    
    System.Collections.IEnumerator Launch(Vehicle[] _vehicles)
    {
        // Waits one frame, so the launch message arrives after the frame in which the vehicles
        // were created.
        yield return null;
        // Pump
        foreach(Vehicle vehicle in _vehicles)
        {
            // DontRequireReceiver lets vehicle objects with no RaceEvent_Launch handler ignore the
            // message.
            vehicle.gameObject.BroadcastMessage("RaceEvent_Launch", SendMessageOptions.DontRequireReceiver);
            if(vehicle.Visuals != null)
            {
                vehicle.Visuals.EmitLaunchParticles(0.4f);
            }
        }
    }
    
    /// <summary>
    /// Precedence relation between splines, stored as an n by n bit matrix in which bit
    /// left*n+right means spline left comes before spline right. A pair with neither bit set counts
    /// as unordered.
    /// </summary>
    class SplineOrdering
    {
        public SplineOrdering(int numSplines)
        {
            m_bitArray = new System.Collections.BitArray(numSplines * numSplines);
            m_numSplines = numSplines;
        }

        public bool Less(int left, int right)
        {
            // Row-major index; with 5 splines, Less(2, 3) reads bit 13.
            int index = left * m_numSplines + right;
            return m_bitArray[index];
        }

        public void SetLess(int left, int right)
        {
            int index = left * m_numSplines + right;
            m_bitArray[index] = true;
        }
        
        /// <summary>
        /// Sort comparison that returns -1 if left precedes right, 1 if right precedes left, and 0
        /// for unordered pairs.
        /// </summary>
        public int Compare(TrackSpline left, TrackSpline right)
        {
            if(Less(left.Index, right.Index))
            {
                return -1;
            }
            else if(Less(right.Index, left.Index))
            {
                return 1;
            }
            
            return 0;
        }
        
        System.Collections.BitArray m_bitArray;
        int m_numSplines;
    }

    /// <summary>
    /// Marks every spline already on the current path as preceding this one, adds this one to the
    /// path and carries on through its tail hub, if it has one. The same prevSplines object keeps
    /// growing along a single chain of splines.
    /// </summary>
    void GenerateSplineOrdering(SplineOrdering ordering, SetList<int> prevSplines, TrackSpline spline)
    {
        foreach(int prevIndex in prevSplines)
        {
            ordering.SetLess(prevIndex, spline.Index);
        }
        prevSplines.Add(spline.Index);

        if(spline.HubAtTail != null)
        {
            GenerateSplineOrdering(ordering, prevSplines, spline.HubAtTail);
        }
    }

    void GenerateSplineOrdering(SplineOrdering ordering, SetList<int> prevSplines, TrackHub hub)
    {
        // Each outgoing branch gets its own copy of the path, so splines on sibling branches are
        // never ordered against each other. Splines already on the path are skipped, which ends
        // the walk where a route loops back, such as to the finish spline.
        foreach(TrackSpline spline in hub.outgoingSplines)
        {
            if(!prevSplines.Contains(spline.Index))
            {
                var newPrevSplines = new SetList<int>(prevSplines);
                GenerateSplineOrdering(ordering, newPrevSplines, spline);
            }
        }
    }
    
    void AssignSplineWaypoints(SplineOrdering ordering, TrackSpline[] splines)
    {
        // Sorts splines into precedence order, so waypoint numbers below rise along the route.
        System.Array.Sort<TrackSpline>(splines, ordering.Compare);

        m_numWaypoints = 0;

        for(int leftIndex = 0; leftIndex != m_numSplines; ++leftIndex)
        {
            TrackSpline leftSpline = splines[leftIndex];
            bool hasSeperateWaypoint = true;

            // A spline gets its own waypoint only if it is ordered against every other spline.
            // Splines on alternative branches are unordered with their siblings and get -1.
            for(int rightIndex = 0; rightIndex != m_numSplines; ++rightIndex)
            {
                if(leftSpline.Index != rightIndex && 
                   !ordering.Less(leftSpline.Index, rightIndex) &&
                   !ordering.Less(rightIndex, leftSpline.Index))
                {
                    hasSeperateWaypoint = false;
                    break;
                }
            }

            if(hasSeperateWaypoint)
            {
                leftSpline.Waypoint = m_numWaypoints;
                // Waypoint numbers step by 2, so three such splines get 0, 2 and 4, and
                // m_numWaypoints ends at 6.
                m_numWaypoints += 2;
            }
            else
            {
                leftSpline.Waypoint = -1;
            }
        }
    }

    /// <summary>
    /// Builds a standalone AI vehicle on the finish line at the given lateral proportion of the
    /// half-width, one unit above the surface along the spline's up vector. The prefab is picked by
    /// vehicle type, with Default as the fallback.
    /// </summary>
    public GameObject SpawnAIVehicle(int _playerIndex,
                                     float _widthProp,
                                     AIDifficulty _difficulty,
                                     bool _withVisuals)
    {
        Vector3 currPos;
        Vector3 currTangent;
        Vector3 currWidth;
        float currWidthSize;
        m_trackSpline.InfoAtT(m_splineT, out currPos, out currTangent, out currWidth, out currWidthSize);
        
        // Place race vehicle onto finish line (and set rotation)
        float yOffsetAboveSpline = m_trackSpline.HeightAt(m_splineT, _widthProp) + 1.0f;
        Vector3 up = m_trackSpline.UpAtT(m_splineT);
        Vector3 startPos = currPos + _widthProp * currWidthSize * currWidth + yOffsetAboveSpline * up;
        Quaternion startOrientation = Quaternion.LookRotation(currTangent);

        GameObject prefab = Resources.Load("Prefabs/Vehicles/" + Settings.VehicleType) as GameObject;
        if(prefab == null)
        {
            prefab = Resources.Load("Prefabs/Vehicles/Default") as GameObject;
        }
        GameObject vehicle = Instantiate(prefab, startPos, startOrientation) as GameObject;

        // AI controls the vehicle
        VehicleAIController aiComponent = vehicle.AddComponent<VehicleAIController>();
        aiComponent.m_difficulty = _difficulty;
        // Keeps the difficulty fixed at _difficulty.
        aiComponent.DynamicDifficulty = false;
        
        // Attach visuals to the vehicle

        PhysicsVehicle physicsVehicle = vehicle.GetComponent<PhysicsVehicle>();
        physicsVehicle.PlayerIndex = _playerIndex;

        if(_withVisuals)
        {
            // The player index selects the visuals prefab, so it has to lie in 0 to 3 whenever
            // visuals are requested.
            GameObject visualsPrefab = Resources.Load(c_visualsPrefabPaths[physicsVehicle.PlayerIndex]) as GameObject;
            GameObject visualsInstance = Instantiate(visualsPrefab) as GameObject;

            visualsInstance.transform.parent = physicsVehicle.transform;
            visualsInstance.transform.localPosition = Vector3.zero;
            visualsInstance.transform.localRotation = Quaternion.identity;

            physicsVehicle.SetVisualsGO(visualsInstance);
        }

        return vehicle;
    }

    /// <summary>
    /// Returns the first active Finish-tagged object's FinishLine, or null when none is active.
    /// </summary>
    public static FinishLine Get()
    {
        var fl_array = GameObject.FindGameObjectsWithTag("Finish");
        foreach(GameObject fl in fl_array)
        {
            if(fl.active)
            {
                return fl.GetComponent<FinishLine>();
            }
        }
        return null;
    }

    public TrackSpline TrackSpline { get { return m_trackSpline; } }

    public float TrackSplineT { get { return m_splineT; } }
    
    public int NumWaypoints { get { return m_numWaypoints; } }
    
    public int RequiredLapSequence { get { return m_numWaypoints; } }

    public float BestLapTime { get { return m_reversed ? m_bestLapTimeRev : m_bestLapTime; } }

    public float AIAdjust { get { return m_reversed ? m_aiAdjustRev : m_aiAdjust; } }

    public TrackLocation Location { get { return new TrackLocation(m_trackSpline, m_splineT); } }
}
