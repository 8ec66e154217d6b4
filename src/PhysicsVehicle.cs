using UnityEngine;

/// <summary>
/// The driven car. It runs at its own speed the way it faces, along the track surface and kept
/// between the track's edges; a wall turns it along itself and, unless the rope turns it, the
/// friction slows it. Held on a grapple point it swings round the point on a rope of the length
/// it had when it caught (wound in at the point's wind rate), turning with it; let go, it flies
/// on straight. Each fixed step sets the rigidbody's velocity that takes it to its next place,
/// which the physics step then moves it to. Laps are counted through the finish line's waypoints.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PhysicsVehicle : Vehicle
{
	// The root rides this high above the surface
	public const float c_rideHeight = 0.9f;
	// Half the car's width, kept inside the track's edges
	const float c_edgeMargin = 1.0f;
	const float c_wallFriction = 0.8f;
	// How much nearer than its length the rope still counts as taut (the track surface moves
	// the car a little off the circle)
	const float c_ropeSlack = 0.05f;
	const float c_handbrakeDeceleration = 30.0f;
	// How fast a boost above top speed wears off
	const float c_overSpeedDecay = 6.0f;
	// Speed a power box gives for each unit of its impulse
	const float c_powerBoxSpeed = 5.0f;
	// Other cars count toward the proximity weight from this distance in
	const float c_proximityRange = 4.0f;

	// Indexed by VehicleTypes.Wheel: FR, FL, BR, BL
	static readonly Vector3[] s_wheelPositions =
	{
		new Vector3(0.8f, -0.9f, 1.2f),
		new Vector3(-0.8f, -0.9f, 1.2f),
		new Vector3(0.8f, -0.9f, -1.2f),
		new Vector3(-0.8f, -0.9f, -1.2f)
	};

	public float m_topSpeed = 24.0f;
	public float m_acceleration = 8.0f;

	Rigidbody m_rigidbody;
	TrackTraverser m_traverser;
	FinishLine m_finishLine;

	float m_speed;
	Vector3 m_velocity;
	bool m_handbrakeOn;
	// The lap clock runs from the launch until the car dies
	bool m_timing;
	bool m_pressing;
	float m_ropeLength;
	bool m_atWall;
	GrapplePoint m_grapplePointOverride;
	float m_oilSlickTime;
	float m_proximityWeight;
	float m_frameProp;
	int m_distributor;

	void Awake()
	{
		m_rigidbody = rigidbody;
		m_rigidbody.useGravity = false;
		m_rigidbody.freezeRotation = true;
		SpeedScale = 1.0f;

		m_position = m_rigidbody.position;
		SetRotation(m_rigidbody.rotation);
	}

	void Start()
	{
		m_traverser = new TrackTraverser(m_position);
		UpdateTrack(m_position);

		if (m_visuals == null)
		{
			m_visuals = GetComponentInChildren<VehicleVisuals>();
		}
		// Here rather than in SetVisualsGO, once the player, colour and controllers are set
		if (m_visuals != null)
		{
			m_visuals.Init(this);
		}
	}

	void Update()
	{
		// The fraction of the way from the last fixed step to the next; FixedUpdate takes off one
		m_frameProp = Mathf.Clamp01(m_frameProp + Time.deltaTime / Time.fixedDeltaTime);
		if (m_visuals != null)
		{
			m_visuals.VehicleUpdate(m_frameProp);
		}
	}

	void FixedUpdate()
	{
		float deltaTime = Time.deltaTime;
		m_frameProp -= 1.0f;
		m_position = m_rigidbody.position;

		if (m_rigidbody.isKinematic)
		{
			// Held on the grid: it only follows where it is put
			SetRotation(m_rigidbody.rotation);
			UpdateTrack(m_position);
		}
		else
		{
			Drive(deltaTime);
		}

		UpdateWaypoint();
		UpdateTrackEdgeData();

		if (m_timing)
		{
			m_lapTime += deltaTime;
		}
		if (IsLocalHuman)
		{
			UpdateProximity();
		}
		if (m_visuals != null)
		{
			m_visuals.VehicleFixedUpdate(++m_distributor);
		}
	}

	void OnCollisionEnter(Collision _collision)
	{
		if (m_visuals != null)
		{
			m_visuals.CollisionEnter(_collision, m_rigidbody.velocity, _collision.transform.GetComponent<Vehicle>());
		}
	}

	void Drive(float _deltaTime)
	{
		if (m_handbrakeOn || IsDead)
		{
			m_speed = Mathf.MoveTowards(m_speed, 0.0f, c_handbrakeDeceleration * _deltaTime);
		}
		else
		{
			float topSpeed = m_topSpeed * SpeedScale;
			m_speed = (m_speed > topSpeed) ? Mathf.Max(topSpeed, m_speed - c_overSpeedDecay * _deltaTime) : Mathf.Min(topSpeed, m_speed + m_acceleration * _deltaTime);
		}
		m_oilSlickTime = Mathf.Max(0.0f, m_oilSlickTime - _deltaTime);

		UpdateGrapple(_deltaTime);

		Vector3 heading = m_forward;
		Vector3 next = m_position + heading * (m_speed * _deltaTime);
		m_currentGrappleForce = 0.0f;

		if (m_grapplePoint != null)
		{
			Vector3 centre = m_grapplePoint.Position;
			centre += m_up * Vector3.Dot(m_position - centre, m_up);
			Vector3 offset = m_position - centre;
			float distance = offset.magnitude;
			// A slack rope (the car nearer than its length) lets the car run on
			if (distance >= m_ropeLength - c_ropeSlack && distance > 0.001f && m_ropeLength > 0.001f)
			{
				Vector3 radial = offset / distance;
				Vector3 across = heading - radial * Vector3.Dot(heading, radial);
				if (across.sqrMagnitude < 1e-6f)
				{
					across = Vector3.Cross(m_up, radial);
				}
				across.Normalize();

				// Round the point by the arc the speed covers, facing along the circle
				float angle = m_speed * _deltaTime / m_ropeLength;
				float cos = Mathf.Cos(angle);
				float sin = Mathf.Sin(angle);
				next = centre + (radial * cos + across * sin) * m_ropeLength;
				heading = across * cos - radial * sin;
				m_currentGrappleForce = m_speed * m_speed / m_ropeLength;
			}
		}

		if (UpdateTrack(next))
		{
			Vector3 offset = next - m_trackPoint;
			float lateral = Vector3.Dot(offset, m_trackNormal);
			float limit = Mathf.Max(0.0f, m_trackWidth - c_edgeMargin);
			bool wasAtWall = m_atWall;
			m_atWall = Mathf.Abs(lateral) > limit;
			if (m_atWall)
			{
				// At the wall the car is turned along it. Unless the rope turns it, the friction of
				// the turn slows it: a slide round a right angle keeps about a quarter of the
				// speed, a head-on hit a fifth
				float side = Mathf.Sign(lateral);
				lateral = side * limit;
				float into = Vector3.Dot(heading, m_trackNormal) * side;
				if (into > 0.0f)
				{
					// A car that was clear of the wall hits it
					if (!wasAtWall && m_visuals != null)
					{
						Collision hit = new Collision();
						hit.relativeVelocity = heading * m_speed;
						m_visuals.SurroundCollisionEnter(hit);
					}
					heading -= m_trackNormal * (side * into);
					heading = (heading.sqrMagnitude > 1e-6f) ? heading.normalized : m_trackTangent;
					if (m_currentGrappleForce == 0.0f)
					{
						m_speed *= 1.0f - c_wallFriction * into;
					}
				}
				// Held out by the wall, the rope pays out to the car, so it swings on from there
				if (m_currentGrappleForce != 0.0f)
				{
					Vector3 fromPoint = m_trackPoint + m_trackNormal * lateral - m_grapplePoint.Position;
					m_ropeLength = Mathf.Max(m_ropeLength, (fromPoint - m_up * Vector3.Dot(fromPoint, m_up)).magnitude);
				}
			}

			Vector3 up = m_traverser.GetUp();
			float along = Vector3.Dot(offset, m_trackTangent);
			next = m_trackPoint + m_trackTangent * along + m_trackNormal * lateral + up * (m_traverser.GetHeight(lateral / m_trackWidth) + c_rideHeight);
			heading -= up * Vector3.Dot(heading, up);
			heading.Normalize();
			m_up = up;
		}

		m_velocity = heading * m_speed;
		m_rigidbody.velocity = (next - m_position) / _deltaTime;
		SetRotation(Quaternion.LookRotation(heading, m_up));
		m_rigidbody.MoveRotation(m_rotation);
		m_position = next;
		m_trackForwardSpeed = Vector3.Dot(m_trackTangent, m_velocity);
	}

	// Catches a grapple point while pressed, lets it go when released or out of its range
	void UpdateGrapple(float _deltaTime)
	{
		if (m_grapplePoint != null)
		{
			bool isOverride = (m_grapplePoint == m_grapplePointOverride);
			if (!m_pressing || m_oilSlickTime > 0.0f || IsDead || (!isOverride && !CanHold(m_grapplePoint)))
			{
				ReleaseGrapple();
			}
			else
			{
				m_ropeLength = isOverride ? GrappleDistOverride : Mathf.Max(m_grapplePoint.minGrappleLength, m_ropeLength - m_grapplePoint.windRate * _deltaTime);
			}
		}
		else if (m_pressing && m_oilSlickTime <= 0.0f && !IsDead)
		{
			GrapplePoint grapplePoint = (m_grapplePointOverride != null) ? m_grapplePointOverride : FindGrapplePoint();
			if (grapplePoint != null)
			{
				CatchGrapple(grapplePoint);
			}
		}
	}

	void CatchGrapple(GrapplePoint _grapplePoint)
	{
		Vector3 offset = m_position - _grapplePoint.Position;
		offset -= m_up * Vector3.Dot(offset, m_up);

		m_grapplePoint = _grapplePoint;
		++m_grapplePoint.NumGrapplingObjects;
		m_ropeLength = (_grapplePoint == m_grapplePointOverride) ? GrappleDistOverride : Mathf.Max(_grapplePoint.minGrappleLength, offset.magnitude);

		if (m_visuals != null)
		{
			m_visuals.StartGrapple(_grapplePoint, GrappleFrontPos, m_velocity);
		}
		SendGrappleEvent(_grapplePoint);
	}

	void ReleaseGrapple()
	{
		GrapplePoint grapplePoint = m_grapplePoint;
		m_grapplePoint = null;
		m_currentGrappleForce = 0.0f;
		--grapplePoint.NumGrapplingObjects;
		SendGrappleReleaseEvent(grapplePoint);
	}

	// A point can be caught over its range on its spline (node-index t), from startProp up to
	// endProp, or on without end
	bool CanCatch(GrapplePoint _grapplePoint)
	{
		TrackSpline spline = _grapplePoint.TargetTrackSpline;
		return spline != null && spline == m_currentTrackSpline && m_currentT >= _grapplePoint.startProp && (_grapplePoint.m_noEnd || m_currentT <= _grapplePoint.endProp);
	}

	bool CanHold(GrapplePoint _grapplePoint)
	{
		return _grapplePoint.m_noEnd || (m_currentTrackSpline == _grapplePoint.TargetTrackSpline && m_currentT <= _grapplePoint.endProp);
	}

	// The nearest grapple point that the car can catch where it is, or null
	public GrapplePoint FindGrapplePoint()
	{
		GrapplePoint nearest = null;
		float nearestDistSqr = float.MaxValue;
		GrapplePoint[] all = GrapplePoint.All;
		for (int i = 0; all != null && i != all.Length; ++i)
		{
			float distSqr = (all[i].Position - m_position).sqrMagnitude;
			if (distSqr < nearestDistSqr && CanCatch(all[i]))
			{
				nearest = all[i];
				nearestDistSqr = distSqr;
			}
		}
		return nearest;
	}

	// Finds the place on the track nearest _point; false off every track
	bool UpdateTrack(Vector3 _point)
	{
		m_traverser.Move(_point);
		m_currentTrackSpline = m_traverser.CurrentTrackSpline;
		m_currentTrackHub = m_traverser.CurrentTrackHub;
		m_currentT = m_traverser.CurrentT;
		m_currentHubSector = m_traverser.CurrentHubSector;

		if (m_currentTrackSpline == null && m_currentTrackHub == null)
		{
			m_trackPoint = _point;
			m_trackTangent = m_forward;
			m_trackNormal = m_right;
			m_trackWidth = 1000.0f;
			return false;
		}

		m_traverser.GetInfo(out m_trackPoint, out m_trackTangent, out m_trackNormal, out m_trackWidth);
		Vector3Utils.Normalise(ref m_trackTangent);
		m_trackCentreHeight = m_traverser.GetHeight(0.0f);
		return true;
	}

	/// <summary>
	/// Each route spline holds two waypoints, its own (FinishLine.AssignSplineWaypoints) over its
	/// first half and the next over the second; the finish spline's count from the line. Waypoints
	/// are taken in turn only, and passing the line after the last one completes a lap.
	/// </summary>
	void UpdateWaypoint()
	{
		if (m_finishLine == null)
		{
			m_finishLine = FinishLine.Get();
		}
		TrackSpline spline = m_currentTrackSpline;
		if (m_finishLine == null || spline == null || spline.Waypoint < 0)
		{
			return;
		}

		float t = m_currentT;
		float length = spline.MaxT;
		if (spline == m_finishLine.TrackSpline)
		{
			// A looping spline wraps round to the line; otherwise the run up to the line keeps
			// the last waypoint
			t -= m_finishLine.TrackSplineT;
			if (spline.HubAtTail == null)
			{
				t = Mathf.Repeat(t, length);
			}
			else if (t < 0.0f)
			{
				return;
			}
			else
			{
				length -= m_finishLine.TrackSplineT;
			}
		}
		int waypoint = spline.Waypoint + ((t < 0.5f * length) ? 0 : 1);

		if (waypoint == m_waypoint + 1)
		{
			m_waypoint = waypoint;
		}
		else if (spline == m_finishLine.TrackSpline && waypoint == spline.Waypoint && m_waypoint == m_finishLine.NumWaypoints - 1)
		{
			m_waypoint = waypoint;
			float lapTime = m_lapTime;
			m_lapTime = 0.0f;
			SendLapEvent(this, lapTime);
		}
	}

	void UpdateProximity()
	{
		float weight = 0.0f;
		foreach (PhysicsVehicle other in FindObjectsOfType(typeof(PhysicsVehicle)))
		{
			if (other != this && !other.IsDead)
			{
				weight += Mathf.Clamp01(1.0f - (other.m_position - m_position).magnitude / c_proximityRange);
			}
		}
		m_proximityWeight = Mathf.Clamp01(weight);
	}

	void SetRotation(Quaternion _rotation)
	{
		m_rotation = _rotation;
		m_forward = _rotation * Vector3.forward;
		m_up = _rotation * Vector3.up;
		m_right = _rotation * Vector3.right;
	}

	// Adopts visuals already parented to the car at local zero
	public void SetVisualsGO(GameObject _visualsGO)
	{
		m_visuals = _visualsGO.GetComponent<VehicleVisuals>();
	}

	// Broadcast at the launch: lets go of the handbrake and starts the lap clock
	public void RaceEvent_Launch()
	{
		m_handbrakeOn = false;
		m_timing = true;
	}

	// Presses and releases the one button: hold to grapple, let go to fly on
	public void ButtonDown()
	{
		m_pressing = true;
	}

	public void ButtonUp()
	{
		m_pressing = false;
	}

	// True only when this call kills the car
	public bool Kill()
	{
		if (IsDead)
		{
			return false;
		}
		IsDead = true;
		m_pressing = false;
		m_timing = false;
		if (m_grapplePoint != null)
		{
			ReleaseGrapple();
		}
		SendDeathEvent();
		return true;
	}

	// On oil the car cannot hold a grapple for the slick's time, so it slides on straight
	public void OilSlick(OilSlick _oilSlick)
	{
		m_oilSlickTime = _oilSlick.m_time;
		SendOilSlickEvent(_oilSlick);
	}

	// A boost of speed above the top speed that wears off; refused by a held or dead car
	public bool TriggerPowerBox(float _impulse, bool _dischargeAll)
	{
		if (IsDead || m_handbrakeOn)
		{
			return false;
		}
		m_speed += _impulse * c_powerBoxSpeed;
		SendBoostEvent();
		return true;
	}

	// The obstacle drags on the car for the step it is hit in
	public void OnObstacleHit(TrackObstacle _obstacle, float _dragScalar)
	{
		m_speed /= 1.0f + _dragScalar * Time.fixedDeltaTime;
	}

	public bool HandbrakeOn { set { m_handbrakeOn = value; } }

	public bool IsPressing { get { return m_pressing; } }

	// A point to grapple instead of the track's own (player select)...
	public GrapplePoint GrapplePointOverride { set { m_grapplePointOverride = value; } }

	// ...held on a rope of this length
	public float GrappleDistOverride { get; set; }

	// Scales the top speed (the AI's difficulty)
	public float SpeedScale { get; set; }

	public override Vector3 GetWheelHitPosition(VehicleTypes.Wheel _wheel)
	{
		return transform.TransformPoint(s_wheelPositions[(int)_wheel]);
	}

	public override bool IsWheelGrounded(VehicleTypes.Wheel _wheel)
	{
		return !IsDead;
	}

	public override bool IsLocalHuman { get { return GetComponent<VehicleController>() != null; } }

	public override bool ScaleAudioVolume { get { return !IsLocalHuman; } }

	public override float OilSlickTime { get { return m_oilSlickTime; } }

	public override float ProximityWeight { get { return m_proximityWeight; } }

	public override Vector3 GrappleFrontPos { get { return m_position + m_forward * 1.0f - m_up * 0.2f; } }

	public override Vector3 Velocity { get { return m_velocity; } }
}
