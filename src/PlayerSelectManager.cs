/*
 * Runs the player-select scene. m_maxPlayers physics vehicles circle a central grapple point, and
 * up to four players toggle corner touch regions. An enabled player claims a free circling
 * vehicle, which lets go of the centre and swings onto that player's corner point; when the player
 * disables again, the vehicle returns to the centre. Update handles the touch toggles. FixedUpdate
 * first steers every vehicle, which also recomputes which points it may reach, and then assigns
 * vehicles to players. A vehicle is moving between points while its current and target points
 * differ.
 */
using UnityEngine;

[AddComponentMenu("GUI/Player Select Manager")]
public class PlayerSelectManager : MonoBehaviour {

	public int 		m_maxPlayers = 4;
	public float	m_circleRadius = 9.0f;
	public float	m_extraRadius = 3.0f;
	public float	m_grappleWindRate = 1.0f;
	public float 	m_targetInnerFactor = 0.5f;
	public float	m_targetOuterFactor = 2.0f;
	
	public enum Point
	{
		BottomLeft,
		BottomRight,
		TopLeft,
		TopRight,
		Centre
	}
	
	/// <summary>
	/// Indexed in Point order. Start looks each one up with GameObject.Find, so all five objects
	/// must exist in the scene.
	/// </summary>
	private static string[] c_grapplePointNames = {
		"GrapplePoint_BL",
		"GrapplePoint_BR",
		"GrapplePoint_TL",
		"GrapplePoint_TR",
		"GrapplePoint_Centre"
	};
	
	/// <summary>
	/// Reference angle for each corner, indexed by player number. It is compared with a vehicle's
	/// m_angle to decide which circling vehicle a player gets.
	/// </summary>
	private static float[] c_baseAngles = { 45.0f, 135.0f, 315.0f, 225.0f };

	private float m_posAngle0;
	private float m_posAngle1;
	private float m_posAngle2;
	private float m_posAngle3;
	
	private class VehicleInfo
	{
		public PhysicsVehicle	m_component;
		public Point			m_currentPoint;
		public Point			m_targetPoint;
		public float			m_circleRadius;
		public float			m_angle;
		/// <summary>
		/// One flag per Point, indexed by (int)Point, and rebuilt on every physics step.
		/// </summary>
		public bool[]			m_validTargets = new bool[5];
	}
	
	private class PlayerInfo
	{
		public bool 		m_enabled;
		public TouchRegion	m_touchRegion;
		/// <summary>
		/// -1 means no vehicle is assigned.
		/// </summary>
		public int			m_vehicleIndex = -1;
	}
	
	private GrapplePoint[]	m_grapplePoints = new GrapplePoint[5];
	private VehicleInfo[]	m_vehicles;
	private PlayerInfo[]	m_players = new PlayerInfo[4];
	
	// Use this for initialization
	void Start () {
		for (int i = 0; i != 5; ++i)
		{
			m_grapplePoints[i] = GameObject.Find(c_grapplePointNames[i]).GetComponent<GrapplePoint>();
		}
		
		GrapplePoint grapplePoint = m_grapplePoints[(int) Point.Centre];
		
		m_vehicles = new VehicleInfo[m_maxPlayers];
		// Spreads the vehicles evenly. With 4 players they sit 90 degrees apart, m_circleRadius
		// from the centre point.
		float angle = 360.0f / (float) m_maxPlayers;
		
		for (int i = 0; i != m_maxPlayers; ++i)
		{
			Quaternion rotation = Quaternion.Euler(0.0f, angle * i, 0.0f);
			
			Vector3 position = rotation * Vector3.right * m_circleRadius + grapplePoint.Position;
				
			PhysicsVehicle vehicle = VehicleFactory.Create("PlayerSelect", i, i, position, rotation) as PhysicsVehicle;

			m_vehicles[i] = new VehicleInfo();
			m_vehicles[i].m_component = vehicle;
			m_vehicles[i].m_currentPoint = Point.Centre;
			m_vehicles[i].m_targetPoint = Point.Centre;
			
			vehicle.GrapplePointOverride = grapplePoint;
			vehicle.GrappleDistOverride = m_circleRadius;
			// Every vehicle starts grappled to the centre at the circle radius.
			vehicle.ButtonDown();
		}
		
		// There are always four players, whatever m_maxPlayers is. Player i owns corner Point i,
		// its grapple point and its base angle.
		for (int i = 0; i != 4; ++i)
		{
			// Each corner region is 0.4 wide and 0.4 tall in the 0..1 rectangle passed to
			// TouchRegion; for example, TopRight covers 0.6..1 on both axes.
			float t = 0.4f;
			float px = 0.0f;
			float py = 0.0f;
			
			switch ((Point) i)
			{
				case Point.BottomLeft: px = 0.0f; py = 0.0f; break;
				case Point.BottomRight: px = 1.0f - t; py = 0.0f; break;
				case Point.TopLeft: px = 0.0f; py = 1.0f  - t; break;
				case Point.TopRight: px = 1.0f - t; py = 1.0f  - t; break;
			}
			
			m_players[i] = new PlayerInfo();
			m_players[i].m_touchRegion = new TouchRegion(new Rect (px, py, t, t));
		}
	}

	// Update is called once per frame
	void Update () {
		for (int i = 0; i != m_players.Length; ++i)
		{
			PlayerInfo info = m_players[i];
			info.m_touchRegion.Update();
			
			if (info.m_touchRegion.GetTouchDown())
			{
				// Touching toggles the player. The corner marker is scaled to 4 when enabled, 2
				// when disabled, and 3 once a vehicle is assigned.
				info.m_enabled = !info.m_enabled;
				
				if (info.m_enabled)
				{
					m_grapplePoints[i].transform.localScale = Vector3.one * 4.0f;
				}
				else {
					m_grapplePoints[i].transform.localScale = Vector3.one * 2.0f;
				}
			}
		}
	}
	
	void FixedUpdate ()
	{
		// Vehicles are stepped before players, so assignment uses this step's m_angle and
		// m_validTargets.
		for(int i = 0; i != m_vehicles.Length; ++i)
		{
			 FixedUpdate(m_vehicles[i]);
		}
		for(int i = 0; i != m_players.Length; ++i)
		{
			FixedUpdate(i, m_players[i]);
		}
	}
	
	void FixedUpdate (int p, PlayerInfo player)
	{
		// Only vehicles circling the centre, with no pending move, that can currently reach this
		// corner are candidates. The one with the largest Mod360(angle - base) wins. For example,
		// with base 45, a vehicle at 50 scores 5 and one at 40 scores 355, so the vehicle at 40 is
		// chosen.
		if (player.m_vehicleIndex == -1 && player.m_enabled)
		{
			int best = -1;
			float bestAngle = -1.0f;
			
			for (int i = 0; i != m_vehicles.Length; ++i)
			{
				if (m_vehicles[i].m_targetPoint == Point.Centre && m_vehicles[i].m_currentPoint == Point.Centre && m_vehicles[i].m_validTargets[p])
				{			
					float angle = Mod360(m_vehicles[i].m_angle - c_baseAngles[p]);
					
					if (angle > bestAngle)
					{
						bestAngle = angle;
						best = i;
					}
				}
			}
			
			if (best != -1)
			{
				player.m_vehicleIndex = best;
				m_vehicles[best].m_targetPoint = (Point) p;
				
				m_grapplePoints[p].transform.localScale = Vector3.one * 3.0f;
			}
		}
		else if (player.m_vehicleIndex != -1 && !player.m_enabled)
		{
			VehicleInfo vehicle = m_vehicles[player.m_vehicleIndex];
			
			// The vehicle is only released back to the centre after it has reached the corner. A
			// player who disables mid-swing keeps the vehicle until it lands.
			if (vehicle.m_currentPoint == vehicle.m_targetPoint && vehicle.m_targetPoint != Point.Centre)
			{
				vehicle.m_targetPoint = Point.Centre;
				player.m_vehicleIndex = -1;	
			}
		}
	}
	
	void FixedUpdate (VehicleInfo vehicle)
	{	
		PhysicsVehicle physicsVehicle = vehicle.m_component;
		
		Vector2 vehiclePos = XZPos(physicsVehicle.Position);
		
		Vector3 vehicleRightXZ = (Vector3) XZDir (physicsVehicle.Right);
		Vector3 vehicleForwardXZ = (Vector3) XZDir (physicsVehicle.Forward);
		
		Point origin = vehicle.m_currentPoint;
		Point target = vehicle.m_targetPoint;
		
		// A move has two phases. While the vehicle is still grappled to its origin, it lets go
		// once the target becomes valid. Once free, it grapples the target as soon as that point
		// is behind it (negative dot with forward), and the move is then complete.
		if (origin != target)
		{
			if (physicsVehicle.IsPressing)
			{
				if(vehicle.m_validTargets[(int) target])
				{
					physicsVehicle.GrapplePointOverride = null;
					physicsVehicle.ButtonUp();			
				}
			}
			else {
				GrapplePoint newPoint = m_grapplePoints[(int) target];
				
				Vector2 toPoint = XZPos(newPoint.Position) -
				                  vehiclePos;
				float dot = Vector3.Dot(vehicleForwardXZ, 
					 			 	   (Vector3) toPoint);
				
				if (dot < 0)
				{
					physicsVehicle.GrapplePointOverride = newPoint;
					physicsVehicle.ButtonDown();
					
					vehicle.m_currentPoint = target;
				}
			}
		}
		
		vehicle.m_circleRadius = m_circleRadius;
		
		// Spaces out the vehicles on the centre circle. dist_left and dist_right are the angular
		// gaps to the nearest neighbour on each side, and wind = (left - right) / 10, clamped to
		// ±1. For example, gaps of 100 and 80 give wind 1, so the radius becomes 9 + 3 = 12. A
		// lone vehicle keeps both gaps at 360, so wind is 0.
		if (origin == Point.Centre && target == Point.Centre)
		{
			float dist_left = 360.0f;
			float dist_right = 360.0f;
			
			for (int i = 0; i != m_vehicles.Length; ++i)
			{
				VehicleInfo other = m_vehicles[i];
				
				if (other != vehicle && other.m_currentPoint == Point.Centre && other.m_targetPoint == Point.Centre)
				{
					dist_left = Mathf.Min(dist_left, Mod360 (vehicle.m_angle - other.m_angle));
					dist_right = Mathf.Min(dist_right, Mod360 (other.m_angle - vehicle.m_angle));
				}
			}
			
			float wind = Mathf.Clamp((dist_left - dist_right) / 10.0f, -1.0f, 1.0f);
			
			vehicle.m_circleRadius += m_extraRadius * wind;
		}
		
		GrapplePoint originPoint = m_grapplePoints[(int) origin];
		
		Vector2 toOriginPoint = XZPos(originPoint.Position) -
		                        vehiclePos;
		
		// The vehicle's angle around its origin point from Atan2(x, -z). It is mirrored when
		// circling a corner.
		float newAngle = Mathf.Atan2(toOriginPoint.x, -toOriginPoint.y) * Mathf.Rad2Deg;
		
		if (origin != Point.Centre)
		{
			newAngle = -newAngle;
		}
		
		vehicle.m_angle = Mod360(newAngle);
		
		// From the centre, only corners can be targets; from a corner, only the centre. A point is
		// valid when it lies ahead and its sideways offset toward the inward side is between inner
		// and outer times m_circleRadius (4.5 to 18 with the defaults). The inward side is right
		// when circling the centre and left otherwise.
		for (int i = 0; i <= (int) Point.Centre; ++i)
		{
			vehicle.m_validTargets[i] = false;
			
			
			if ((origin == Point.Centre && i != (int) Point.Centre) ||
			    (origin != Point.Centre && i == (int) Point.Centre))
			{			
				GrapplePoint otherPoint = m_grapplePoints[i];
				
				Vector2 toTargetPoint = XZPos(otherPoint.Position) - vehiclePos;
				
				Vector2 inwardVector = (Vector2) ((origin == Point.Centre)? vehicleRightXZ : -vehicleRightXZ);
				
				if (Vector2.Dot(toTargetPoint, vehicleForwardXZ) > 0)
				{
					float dist = Vector3.Dot(toTargetPoint, inwardVector);
					
					if (dist >= m_circleRadius * m_targetInnerFactor && 
					    dist <= m_circleRadius * m_targetOuterFactor)
					{
						vehicle.m_validTargets[i] = true;
					}
				}
			}
		}
		
		// The rope length moves toward vehicle.m_circleRadius by at most m_grappleWindRate per
		// second. For example, a gap of 3 with rate 1 and dt 0.02 moves it by 0.02 this step.
		float actualDist = physicsVehicle.GrappleDistOverride;
		
		float distDiff = vehicle.m_circleRadius - actualDist;
		float distDiffDelta = Mathf.Min(Mathf.Abs(distDiff), m_grappleWindRate * Time.deltaTime);
		
		actualDist += Mathf.Sign(distDiff) * distDiffDelta;
		physicsVehicle.GrappleDistOverride = actualDist;
	}
	
	/// <summary>
	/// Projects onto the ground plane, dropping height; the direction is normalized.
	/// </summary>
	static Vector2 XZDir (Vector3 vec)
	{
		return new Vector2(vec.x, vec.z).normalized;
	}
	
	static Vector2 XZPos (Vector3 vec)
	{
		return new Vector2(vec.x, vec.z);
	}
	
	/// <summary>
	/// Wraps into 0..360 by whole turns. For example, -5 becomes 355 and 725 becomes 5; exactly 360
	/// stays 360.
	/// </summary>
	static float Mod360 (float angle)
	{
		for (; angle > 360.0f; angle -= 360.0f)
		{
		}
		for (; angle < 0.0f; angle += 360.0f)
		{
		}
		
		return angle;
	}
}
