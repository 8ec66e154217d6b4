using UnityEngine;
using System;

/// <summary>
/// The base of every car, driven (PhysicsVehicle) or replayed (GhostVehicle): its pose, where it is
/// on the track, its grapple, lap and colour, and the events that the visuals, the race and the
/// recorders follow. The subclass keeps the protected state up to date each fixed step.
/// </summary>
public abstract class Vehicle : MonoBehaviour, DynamicCamera.Vehicle
{
	static readonly Color[] s_colours =
	{
		new Color(0.8f, 0.15f, 0.1f),
		new Color(0.1f, 0.3f, 0.85f),
		new Color(0.15f, 0.65f, 0.2f),
		new Color(0.9f, 0.7f, 0.1f)
	};

	static readonly Color[] s_brightColours =
	{
		new Color(1.0f, 0.4f, 0.3f),
		new Color(0.4f, 0.6f, 1.0f),
		new Color(0.4f, 1.0f, 0.45f),
		new Color(1.0f, 0.95f, 0.4f)
	};

	public event Action<GrapplePoint> OnGrappleEvent;
	public event Action<GrapplePoint> OnGrappleReleaseEvent;
	public event Action<OilSlick> OnOilSlickEvent;
	public event Action OnBoostEvent;
	public event Action<GameObject> OnDeathEvent;
	public event Action<Vehicle, float> OnLapEvent;

	protected VehicleVisuals m_visuals;

	protected Vector3 m_position;
	protected Quaternion m_rotation = Quaternion.identity;
	protected Vector3 m_forward = Vector3.forward;
	protected Vector3 m_up = Vector3.up;
	protected Vector3 m_right = Vector3.right;

	protected TrackSpline m_currentTrackSpline;
	protected TrackHub m_currentTrackHub;
	protected int m_currentHubSector;
	protected float m_currentT;

	protected GrapplePoint m_grapplePoint;
	protected float m_currentGrappleForce;
	// The last lap waypoint passed: -1 before the first crossing of the line, then 0 up to
	// FinishLine.NumWaypoints - 1 round each lap
	protected int m_waypoint = -1;
	// The running lap clock
	protected float m_lapTime;

	protected Vector3 m_trackPoint;
	protected Vector3 m_trackTangent = Vector3.forward;
	protected Vector3 m_trackNormal = Vector3.right;
	// Half-width: the edges lie at +-m_trackWidth along m_trackNormal
	protected float m_trackWidth = 1000.0f;
	protected float m_trackCentreHeight;
	protected float m_trackForwardSpeed;

	bool m_enableEasyRewards;

	public static Color GetBrightColourForPlayer(int _colourIndex)
	{
		return s_brightColours[Mathf.Clamp(_colourIndex, 0, s_brightColours.Length - 1)];
	}

	public int PlayerIndex { get; set; }

	// -1 until the factory gives one; the colour then follows the player index
	public int ColourIndex { get; set; } = -1;

	public Color Colour { get { return s_colours[Mathf.Clamp(ColourIndex >= 0 ? ColourIndex : PlayerIndex, 0, s_colours.Length - 1)]; } }

	public Color BrightColour { get { return GetBrightColourForPlayer(ColourIndex >= 0 ? ColourIndex : PlayerIndex); } }

	public VehicleVisuals Visuals { get { return m_visuals; } }

	public bool IsDead { get; protected set; }

	// Set on cars that only make up an objective, so the race leaves them out
	public bool NonCompetitive { get; set; }

	public bool EnableEasyRewards { set { m_enableEasyRewards = value; } }

	public bool EnableMiniRewards { get { return m_enableEasyRewards; } }

	public Vector3 Position { get { return m_position; } }
	public Vector3 Forward { get { return m_forward; } }
	public Vector3 Up { get { return m_up; } }
	public Vector3 Right { get { return m_right; } }

	public TrackSpline CurrentTrackSpline { get { return m_currentTrackSpline; } }
	public TrackHub CurrentTrackHub { get { return m_currentTrackHub; } }
	public int CurrentHubSector { get { return m_currentHubSector; } }
	public float CurrentT { get { return m_currentT; } }

	public TrackLocation Location
	{
		get { return (m_currentTrackSpline != null) ? new TrackLocation(m_currentTrackSpline, m_currentT) : new TrackLocation(m_currentTrackHub, m_currentT, m_currentHubSector); }
	}

	public Vector3 TrackPoint { get { return m_trackPoint; } }
	public Vector3 TrackTangent { get { return m_trackTangent; } }
	public Vector3 TrackNormal { get { return m_trackNormal; } }
	public float TrackWidth { get { return m_trackWidth; } }
	public float TrackCentreHeight { get { return m_trackCentreHeight; } }
	public float TrackForwardSpeed { get { return m_trackForwardSpeed; } }

	public TrackEdgeType InnerEdgeType { get; private set; }
	public TrackEdgeType OuterEdgeType { get; private set; }

	public GrapplePoint GrapplePoint { get { return m_grapplePoint; } }
	public float GrappleForce { get { return m_currentGrappleForce; } }

	public int LastWaypoint { get { return m_waypoint; } }
	public float CurrentLapTime { get { return m_lapTime; } }

	public abstract Vector3 GetWheelHitPosition(VehicleTypes.Wheel _wheel);
	public abstract bool IsWheelGrounded(VehicleTypes.Wheel _wheel);
	public abstract bool IsLocalHuman { get; }
	public abstract bool ScaleAudioVolume { get; }
	public abstract float OilSlickTime { get; }
	public abstract float ProximityWeight { get; }
	// Where the rope leaves the car
	public abstract Vector3 GrappleFrontPos { get; }
	public abstract Vector3 Velocity { get; }

	protected void SendGrappleEvent(GrapplePoint _grapplePoint)
	{
		if (OnGrappleEvent != null)
		{
			OnGrappleEvent(_grapplePoint);
		}
	}

	protected void SendGrappleReleaseEvent(GrapplePoint _grapplePoint)
	{
		if (OnGrappleReleaseEvent != null)
		{
			OnGrappleReleaseEvent(_grapplePoint);
		}
	}

	protected void SendOilSlickEvent(OilSlick _oilSlick)
	{
		if (OnOilSlickEvent != null)
		{
			OnOilSlickEvent(_oilSlick);
		}
	}

	protected void SendBoostEvent()
	{
		if (OnBoostEvent != null)
		{
			OnBoostEvent();
		}
	}

	protected void SendDeathEvent()
	{
		if (OnDeathEvent != null)
		{
			OnDeathEvent(gameObject);
		}
	}

	protected void SendLapEvent(Vehicle _vehicle, float _lapTime)
	{
		if (OnLapEvent != null)
		{
			OnLapEvent(_vehicle, _lapTime);
		}
	}

	// The wall types beside the car, from the current spline's edge data
	protected void UpdateTrackEdgeData()
	{
		TrackEdgeData edgeData = (m_currentTrackSpline != null) ? m_currentTrackSpline.GetComponent<TrackEdgeData>() : null;
		InnerEdgeType = (edgeData != null) ? edgeData.GetInnerWallType(m_currentT) : TrackEdgeType.None;
		OuterEdgeType = (edgeData != null) ? edgeData.GetOuterWallType(m_currentT) : TrackEdgeType.None;
	}
}
