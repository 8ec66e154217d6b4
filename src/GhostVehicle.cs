/*
 * Replays a vehicle from snapshots supplied each fixed step, not by simulating it. NewFrame moves
 * the current state into the previous slot and stores the new one. Update then blends the
 * transform between the two by m_frameProp, which grows by Time.deltaTime/fixedDeltaTime each
 * frame and drops by one each FixedUpdate. FixedUpdate finds the vehicle's place on its track
 * spline or hub, and fades non-local ghosts as local players come near. StopPlayback ends a run: a
 * local vehicle's GhostPlayer stops after a delay, and any other ghost fades out and is
 * deactivated.
 */
using UnityEngine;
using System.Collections;

public class GhostVehicle : Vehicle
{
	public bool IsLocalPlayer { get; set; }

	public Material				m_material;

	private float				m_proximityWeight = 1.0f;
	/// <summary>
	/// Cleared by StopPlayback so that FadeAndHide alone drives the alpha from then on.
	/// </summary>
	private bool				m_setProximityAlpha = true;

	private Transform			m_transform;
	private Vector3				m_velocity;

	private Quaternion			m_prevRotation = Quaternion.identity;
	private Vector3				m_prevPosition;

	/// <summary>
	/// Local-space wheel offsets indexed by (int)VehicleTypes.Wheel; only two entries, filled in
	/// Start.
	/// </summary>
	private Vector3[]			m_wheelPositions = new Vector3[2];

	/// <summary>
	/// Change in spline t over the last fixed step; NaN means unknown and forces a full
	/// closest-point search.
	/// </summary>
	private float				m_prevDeltaT;

	/// <summary>
	/// Blend factor from the previous snapshot to the current one.
	/// </summary>
	private float				m_frameProp;
	private int					m_distributor;

	/// <summary>
	/// Local-player ghosts found once in Start; vehicles created later are not included.
	/// </summary>
	private GhostVehicle[]		m_otherLocalVehicles;

	private static float		s_shadowAlpha = 0.5f;
	private static float		s_trailAlpha = 0.5f;
	
	
	void Awake()
	{
		m_transform = transform;
	}

	void Start()
	{
		m_visuals = GetComponentInChildren<VehicleVisuals>();

		if (m_visuals != null)
		{
			m_visuals.Init(this, IsLocalPlayer);
			m_visuals.transform.localPosition = new Vector3(0.0f, -0.8f, 0.0f);

			if (!IsLocalPlayer && m_material != null)
			{
				MeshRenderer renderer = m_visuals.GetComponentInChildren<MeshRenderer>();
				renderer.material = m_material;
			}

			if ( !IsLocalPlayer )
			{
				m_visuals.SetShadowAlpha(s_shadowAlpha);
				m_visuals.SetTrailAlpha(s_trailAlpha, true);
			}
		}

		m_wheelPositions[0] = new Vector3(0.8f, -0.9f, 1.2f);
		m_wheelPositions[1] = new Vector3(-0.8f, -0.9f, 1.2f);

		m_position = m_transform.position;
		m_rotation = m_transform.rotation;
		m_forward = m_rotation.Mul00Z(1.0f);
		m_up = m_rotation.Mul0Y0(1.0f);
		m_right = m_rotation.MulX00(1.0f);

		m_currentTrackSpline = TrackSpline.FindClosestToPoint(m_transform.position);
		m_currentTrackHub = null;
		m_currentHubSector = int.MaxValue;

		if (m_currentTrackSpline != null)
		{
			// Probe point 1.8 units ahead, the same offset UpdateTrackLocation uses, so the first
			// t matches later searches.
			Vector3 front = m_position + m_forward * 1.8f;
			m_currentT = m_currentTrackSpline.ClosestTTo(front);
		}

		// Copies the current pose into the previous one, so the first Update does not blend from a
		// default position and rotation.
		RepeatFrame();

		GhostVehicle[] vehicles = FindObjectsOfType(typeof(GhostVehicle)) as GhostVehicle[];

		int count = 0;

		// Two passes, first counting and then filling, so the array is sized exactly.
		for (int i = 0; i != vehicles.Length; ++i)
		{
			GhostVehicle vehicle = vehicles[i];
			if (vehicle != this && vehicle.IsLocalPlayer)
			{
				++count;
			}
		}

		m_otherLocalVehicles = new GhostVehicle[count];

		count = 0;

		for (int i = 0; i != vehicles.Length; ++i)
		{
			GhostVehicle vehicle = vehicles[i];
			if (vehicle != this && vehicle.IsLocalPlayer)
			{
				m_otherLocalVehicles[count++] = vehicle;
			}
		}
	}

	public void RepeatFrame()
	{
		m_prevPosition = m_position;
		m_prevRotation = m_rotation;
	}

	public void NewFrame(Vector3 _position, Quaternion _rotation, Vector3 _velocity, GrapplePoint _grapplePoint, float _grappleForce, TrackSpline _currentTrackSpline, TrackHub _currentTrackHub, int _waypoint, bool _reset)
	{
		// On reset the previous pose equals the new one, so the vehicle snaps into place instead
		// of sliding from its old position.
		if (_reset)
		{
			m_prevPosition = _position;
			m_prevRotation = _rotation;
		}
		else
		{
			m_prevPosition = m_position;
			m_prevRotation = m_rotation;
		}

		if (m_currentTrackSpline != _currentTrackSpline)
		{
			// A new spline makes the old t step meaningless, so UpdateTrackLocation falls back to
			// a full search.
			m_prevDeltaT = float.NaN;
		}

		GrapplePoint prevGrapple = m_grapplePoint;

		m_position = _position;
		m_rotation = _rotation;
		m_velocity = _velocity;

		m_grapplePoint = _grapplePoint;
		m_currentGrappleForce = _grappleForce;

		m_currentTrackSpline = _currentTrackSpline;
		m_currentTrackHub = _currentTrackHub;

		m_waypoint = _waypoint;

		m_forward = _rotation.Mul00Z(1.0f);
		m_up = _rotation.Mul0Y0(1.0f);
		m_right = _rotation.MulX00(1.0f);

		// Events fire only on transitions. Null to non-null starts the grapple; non-null to null
		// releases it. A direct switch between two grapple points sends neither.
		if (_grapplePoint != null)
		{
			if (prevGrapple == null)
			{
				m_visuals.StartGrapple(m_grapplePoint, GrappleFrontPos, _velocity);
				SendGrappleEvent(_grapplePoint);
			}
		}
		else if (prevGrapple != null)
		{
			SendGrappleReleaseEvent(prevGrapple);
		}
	}

	public void SendLapEvent(float _lapTime)
	{
		// Subtracting keeps the overrun for the next lap: 61.3 accumulated minus a 60.0 lap leaves
		// 1.3.
		m_lapTime -= _lapTime;
		SendLapEvent(this, _lapTime);
	}
	
	public void SendBoostEvent()
	{
		base.SendBoostEvent();
	}

	public void StopPlayback(float _time)
	{
		m_setProximityAlpha = false;

		if (IsLocalPlayer)
		{
			StartCoroutine(ComeToHalt(_time));
		}
		else
		{
			StartCoroutine(FadeAndHide(_time));
		}
	}

	void Update()
	{
		// With fixedDeltaTime 0.02 and deltaTime 0.01, each render frame adds 0.5. The clamp holds
		// the latest snapshot if no FixedUpdate arrives.
		m_frameProp = Mathf.Clamp01(m_frameProp + Time.deltaTime / Time.fixedDeltaTime);
		m_transform.rotation = Quaternion.Lerp(m_prevRotation, m_rotation, m_frameProp);
		m_transform.position = Vector3.Lerp(m_prevPosition, m_position, m_frameProp);

		if (m_visuals != null)
		{
			m_visuals.VehicleUpdate(m_frameProp);
		}
	}

	void FixedUpdate()
	{
		// Subtracting one keeps the leftover fraction. The value can go negative, but the Clamp01
		// in Update brings it back to zero or more.
		m_frameProp--;
		++m_distributor;

		UpdateTrackLocation();

		if (! IsLocalPlayer)
		{
			float proximityWeight = 0.0f;

			for (int i = 0; i < m_otherLocalVehicles.Length; ++i)
			{
				if (!m_otherLocalVehicles[i].IsDead)
				{
					float weight = 1.0f;
					Vector3 delta = m_otherLocalVehicles[i].transform.position - m_position;
					float dist = delta.magnitude;

					// Weight is 1 at zero distance, 0.5 at 2 units and 0 at 4 units or more. The
					// weights of all vehicles are summed and then clamped to 1.
					weight *= Mathf.Clamp01(1.0f - dist * 0.25f);

					proximityWeight += weight;
				}
			}

			proximityWeight = Mathf.Clamp01(proximityWeight);

			// Mathf.Min only ever lowers the stored weight.
			m_proximityWeight = Mathf.Min(m_proximityWeight, proximityWeight);
			
			if ( m_setProximityAlpha )
			{
				// set alpha shader param
				MeshRenderer meshRenderer = m_visuals.GetComponentInChildren<MeshRenderer>();
				
				if ( meshRenderer != null )
				{
					Material material = meshRenderer.material;
					
					if ( material != null )
					{
						// Reads the current colour so that only its alpha changes.
						Color colour = material.GetColor("_ConstantColour");
						
						float targetAlpha = 1.0f - m_proximityWeight;
						
						colour.a = targetAlpha;
						
						material.SetColor("_ConstantColour", colour);
						
						m_visuals.SetShadowAlpha(s_shadowAlpha * targetAlpha);
						m_visuals.SetTrailAlpha(s_trailAlpha * targetAlpha, true);
					}
				}
			}
		}

		UpdateTrackEdgeData();

		if (m_visuals != null)
		{
			m_visuals.VehicleFixedUpdate(m_distributor);
		}

		m_lapTime += Time.fixedDeltaTime;
	}

	private void UpdateTrackLocation()
	{
		Vector3 front = m_position + m_forward * 1.8f;

		if (m_currentTrackSpline != null)
		{
			if (float.IsNaN(m_prevDeltaT))
			{
				m_currentT = m_currentTrackSpline.ClosestTTo(front);
				m_prevDeltaT = 0.0f;
			}
			else
			{
				float predictedT = m_currentT + m_prevDeltaT;
				// The search is centred on the last step repeated. With a last step of 0.02, it is
				// centred 0.02 ahead with a window of 0.05, and it never strays more than 0.5 from
				// the current t.
				float searchWindow = Mathf.Clamp(Mathf.Abs(m_prevDeltaT), 0.05f, 0.5f);

				float t = m_currentTrackSpline.ClosestTTo(front, predictedT, searchWindow, m_currentT - 0.5f, m_currentT + 0.5f);
				// Computed from the raw t before wrapping, so the step stays small across the
				// seam.
				m_prevDeltaT = t - m_currentT;

				float max_t = m_currentTrackSpline.MaxT;

				// A spline with no hub at its tail wraps around: t 10.3 with MaxT 10 becomes 0.3.
				// With a hub there, t clamps to MaxT.
				if (t > max_t)
				{
					if (m_currentTrackSpline.HubAtTail == null)
					{
						m_currentT = t - max_t;
					}
					else
					{
						m_currentT = max_t;
					}
				}
				else if (t < 0.0f)
				{
					// Same rule at the head: wrap by adding MaxT unless a hub is attached,
					// otherwise clamp to zero.
					if (m_currentTrackSpline.HubAtHead == null)
					{
						m_currentT = t + max_t;
					}
					else
					{
						m_currentT = 0.0f;
					}
				}
				else
				{
					m_currentT = t;
				}
			}

			m_currentTrackSpline.InfoAtT(m_currentT, out m_trackPoint, out m_trackTangent, out m_trackNormal, out m_trackWidth);
			Vector3Utils.Normalise(ref m_trackTangent);
			m_trackCentreHeight = m_currentTrackSpline.HeightAt(m_currentT, 0.0f);
		}
		else if (m_currentTrackHub != null)
		{
			m_currentTrackHub.ClosestInfoTo(front, out m_currentT, out m_currentHubSector);
			m_currentTrackHub.InfoAt(m_currentT, m_currentHubSector, out m_trackPoint, out m_trackTangent, out m_trackNormal, out m_trackWidth);
			Vector3Utils.Normalise(ref m_trackTangent);
			m_trackCentreHeight = m_currentTrackHub.HeightAt(0.0f);
		}
		else
		{
			// On neither a spline nor a hub: fixed fallback frame with a width of 1000.
			m_trackPoint = Vector3.zero;
			m_trackTangent = Vector3.forward;
			m_trackNormal = Vector3.right;
			m_trackWidth = 1000.0f;
		}

		// Signed speed along the track, in velocity units because the tangent was normalised
		// above.
		m_trackForwardSpeed = Vector3.Dot(m_trackTangent, m_velocity);
	}

	IEnumerator ComeToHalt(float _time)
	{
		yield return YieldCache.WaitForSeconds(_time);

		GhostPlayer player = GetComponent<GhostPlayer>();
		if (player != null)
		{
			player.Stop();
		}
	}

	IEnumerator FadeAndHide(float _time)
	{
		float time = _time;

		MeshRenderer renderer = m_visuals.GetComponentInChildren<MeshRenderer>();
		if (renderer != null)
		{
			Material material = renderer.material;
			if (material != null)
			{
				Color colour = material.GetColor("_ConstantColour");
				float alpha = colour.a;
				// Linear fade: alpha 0.8 over 2 s drops by 0.4 per second and is floored at zero.
				// With _time of zero the loop never runs and the object is hidden at once.
				float dropPerSecond = alpha / time;

				while (time > 0.0f)
				{
					time -= Time.deltaTime;
					alpha -= dropPerSecond * Time.deltaTime;
					alpha = Mathf.Max(alpha, 0.0f);

					colour.a = alpha;
					material.SetColor("_ConstantColour", colour);

					m_visuals.SetShadowAlpha(s_shadowAlpha * alpha);
					m_visuals.SetTrailAlpha(s_trailAlpha * alpha, false);

					yield return null;
				}
			}
		}

		// Runs even when no renderer or material was found.
		gameObject.SetActiveRecursively(false);
	}

	public override Vector3 GetWheelHitPosition(VehicleTypes.Wheel _wheel)
	{
		// World-space position of the fixed offset; IsWheelGrounded reports every wheel as
		// grounded.
		return m_transform.TransformPoint(m_wheelPositions[(int)_wheel]);
	}

	public override bool IsWheelGrounded(VehicleTypes.Wheel _wheel)
	{
		return true;
	}

	public override bool IsLocalHuman { get { return false; } }

	public override bool ScaleAudioVolume { get { return !IsLocalPlayer; } }

	public override float OilSlickTime { get { return 0.0f; } }

	/// <summary>
	/// Returns zero regardless of the m_proximityWeight field.
	/// </summary>
	public override float ProximityWeight { get { return 0.0f; } }

	/// <summary>
	/// One unit ahead and 0.2 below the vehicle's centre, in its own axes.
	/// </summary>
	public override Vector3 GrappleFrontPos { get { Vector3 grapplePos = m_position; grapplePos += m_forward * 1.0f; grapplePos += m_up * -0.2f; return grapplePos; } }

	public override Vector3 Velocity { get { return m_velocity; } }
	}
