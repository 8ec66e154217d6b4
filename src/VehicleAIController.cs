using UnityEngine;

/// <summary>
/// Drives a car by itself: it presses as a grapple point it can catch comes abeam where the track
/// ahead turns toward that point, and lets go once the car faces the way the track runs on. The
/// difficulty sets its top speed, how closely it lines up before letting go and, unless it makes
/// no mistakes, how late it reacts. With dynamic difficulty it eases off when far ahead of the
/// nearest human and pushes on when far behind.
/// </summary>
public class VehicleAIController : MonoBehaviour
{
	// Indexed by AIDifficulty
	static readonly float[] s_speedScales = { 0.8f, 0.87f, 0.94f, 1.0f };
	static readonly float[] s_releaseAngles = { 20.0f, 12.0f, 6.0f, 3.0f };
	static readonly int[] s_reactionSteps = { 6, 4, 2, 0 };

	// How far ahead the track's direction is looked at
	const float c_lookAhead = 10.0f;
	// Fixed steps between looks at the gap to the humans
	const int c_rubberBandSteps = 25;
	const float c_rubberBandGap = 25.0f;
	const float c_rubberBandStep = 0.08f;

	public AIDifficulty m_difficulty = AIDifficulty.Medium;
	public bool m_noMistakes;

	PhysicsVehicle m_vehicle;
	GrapplePoint m_released;
	RubberBanding m_rubberBanding = RubberBanding.None;
	int m_step;
	int m_reaction;

	public bool DynamicDifficulty { get; set; }

	void Awake()
	{
		m_vehicle = GetComponent<PhysicsVehicle>();
		DynamicDifficulty = true;
	}

	void FixedUpdate()
	{
		if (m_step++ % c_rubberBandSteps == 0)
		{
			m_rubberBanding = DynamicDifficulty ? RubberBand() : RubberBanding.None;
		}
		m_vehicle.SpeedScale = s_speedScales[(int)m_difficulty] * (1.0f + c_rubberBandStep * ((int)m_rubberBanding - (int)RubberBanding.None));

		if (!m_vehicle.IsPressing)
		{
			// Presses once the point is abeam, or that many steps later with mistakes; never again
			// for the point just let go
			GrapplePoint grapplePoint = m_vehicle.FindGrapplePoint();
			bool abeam = grapplePoint != null && grapplePoint != m_released && Vector3.Dot(grapplePoint.Position - m_vehicle.Position, m_vehicle.Forward) <= 0.0f && TurnsToward(grapplePoint);
			m_reaction = abeam ? m_reaction + 1 : 0;
			if (abeam && (m_noMistakes || m_reaction > s_reactionSteps[(int)m_difficulty]))
			{
				m_reaction = 0;
				m_vehicle.ButtonDown();
			}
		}
		else if ((m_vehicle.GrapplePoint != null) ? !TurnsToward(m_vehicle.GrapplePoint) : m_vehicle.FindGrapplePoint() == null)
		{
			m_released = m_vehicle.GrapplePoint;
			m_vehicle.ButtonUp();
		}
	}

	// Whether the track ahead still turns, away from where the car faces, to the point's side
	bool TurnsToward(GrapplePoint _grapplePoint)
	{
		Vector3 position = m_vehicle.Position;
		Vector3 forward = m_vehicle.Forward;
		Vector3 up = m_vehicle.Up;

		Vector3 probe = position + forward * c_lookAhead;
		TrackSpline spline = TrackSpline.FindClosestToPoint(probe);
		if (spline == null)
		{
			return false;
		}
		Vector3 point, tangent, normal;
		float width;
		spline.InfoAtT(spline.ClosestTTo(probe), out point, out tangent, out normal, out width);

		float turn = Vector3.Dot(Vector3.Cross(forward, tangent), up);
		float side = Vector3.Dot(Vector3.Cross(forward, _grapplePoint.Position - position), up);
		return turn * side > 0.0f && Vector3.Angle(forward, tangent) > s_releaseAngles[(int)m_difficulty];
	}

	// Slower the further ahead of the nearest human, faster the further behind
	RubberBanding RubberBand()
	{
		float gap = float.NaN;
		foreach (VehicleController human in FindObjectsOfType(typeof(VehicleController)))
		{
			Vehicle vehicle = human.GetComponent<Vehicle>();
			float distance = TrackUtils.MinDistance(vehicle.Location, m_vehicle.Location);
			if (!float.IsNaN(distance) && (float.IsNaN(gap) || Mathf.Abs(distance) < Mathf.Abs(gap)))
			{
				gap = distance;
			}
		}
		if (float.IsNaN(gap))
		{
			return RubberBanding.None;
		}
		int steps = Mathf.Clamp((int)(gap / c_rubberBandGap), -2, 2);
		return (RubberBanding)((int)RubberBanding.None - steps);
	}
}
