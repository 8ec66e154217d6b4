using UnityEngine;
using System.Collections.Generic;

// A round junction (centre at the transform, Radius) where splines meet. Each spline end that
// names this hub (TrackSpline.m_hubAtHead/m_hubAtTail) is a sector: incoming at a spline's tail,
// outgoing at a spline's head, in the direction of that end from the centre. Crossing the hub runs
// t from 0 at the rim of an incoming sector through R at the centre to 2R at the rim of an
// outgoing one.
[AddComponentMenu("Track/Track Hub")]
public class TrackHub : MonoBehaviour
{
	struct Sector
	{
		public TrackSpline m_spline;
		public bool m_outgoing;
		public Vector3 m_direction;
		public float m_width;
		public float m_angle;
	}

	static List<TrackHub> s_all = new List<TrackHub>();

	public float m_radius = 5.0f;
	public TrackCrossSection m_crossSection;

	// Splines leaving this hub, built with the sectors
	public TrackSpline[] outgoingSplines = new TrackSpline[0];

	Sector[] m_sectors;
	TrackLighting m_lighting;
	int m_traverseStamp;
	bool m_reversed;

	// Every registered hub, in Index order (by name), as a new array each call
	public static TrackHub[] All
	{
		get { return s_all.ToArray(); }
	}

	void Awake()
	{
		m_lighting = GetComponent<TrackLighting>();

		int insertAt = s_all.Count;
		while (insertAt > 0 && string.CompareOrdinal(s_all[insertAt - 1].name, name) > 0)
		{
			--insertAt;
		}
		s_all.Insert(insertAt, this);

		BuildSectors();
	}

	void OnDestroy()
	{
		s_all.Remove(this);
	}

	// Finds the spline ends that name this hub (also of splines that have not woken yet), in
	// angle order around the hub's up axis
	void BuildSectors()
	{
		List<Sector> sectors = new List<Sector>();
		List<TrackSpline> outgoing = new List<TrackSpline>();
		Vector3 centre = transform.position;

		foreach (TrackSpline spline in FindObjectsOfType<TrackSpline>())
		{
			if (spline.m_nodes == null || spline.m_nodes.Length < 2)
			{
				continue;
			}
			if (spline.m_hubAtTail == this)
			{
				sectors.Add(MakeSector(spline, false, spline.m_nodes[spline.m_nodes.Length - 1], centre));
			}
			if (spline.m_hubAtHead == this)
			{
				sectors.Add(MakeSector(spline, true, spline.m_nodes[0], centre));
			}
		}

		sectors.Sort((_a, _b) => _a.m_angle.CompareTo(_b.m_angle));
		foreach (Sector sector in sectors)
		{
			if (sector.m_outgoing)
			{
				outgoing.Add(sector.m_spline);
			}
		}

		m_sectors = sectors.ToArray();
		outgoingSplines = outgoing.ToArray();
	}

	// Called by TrackUtils.ReverseTrack after the splines are reversed
	public void Reverse()
	{
		m_reversed = !m_reversed;
		BuildSectors();
	}

	Sector MakeSector(TrackSpline _spline, bool _outgoing, TrackNode _end, Vector3 _centre)
	{
		Vector3 up = transform.up;
		Vector3 direction = _end.position - _centre;
		direction -= Vector3.Dot(direction, up) * up;
		if (direction.sqrMagnitude < 1e-6f)
		{
			// An end at the centre leaves along its own direction of travel
			direction = _outgoing ? _end.forward : -_end.forward;
		}
		direction.Normalize();

		Vector3 local = transform.InverseTransformDirection(direction);

		Sector sector;
		sector.m_spline = _spline;
		sector.m_outgoing = _outgoing;
		sector.m_direction = direction;
		sector.m_width = _end.width;
		sector.m_angle = Mathf.Atan2(local.x, local.z);
		return sector;
	}

	Sector[] Sectors
	{
		get
		{
			if (m_sectors == null)
			{
				BuildSectors();
			}
			return m_sectors;
		}
	}

	// -1 until it wakes
	public int Index { get { return s_all.IndexOf(this); } }

	public float Radius { get { return m_radius; } }

	public int NumSectors { get { return Sectors.Length; } }

	public bool IsSectorOutgoing(int _sector)
	{
		return Sectors[_sector].m_outgoing;
	}

	public TrackSpline SplineAtSector(int _sector)
	{
		return Sectors[_sector].m_spline;
	}

	// The sector where _spline meets this hub, arriving (its tail) or leaving (its head); -1 if none
	public int SectorOf(TrackSpline _spline, bool _outgoing)
	{
		Sector[] sectors = Sectors;
		for (int i = 0; i != sectors.Length; ++i)
		{
			if (sectors[i].m_spline == _spline && sectors[i].m_outgoing == _outgoing)
			{
				return i;
			}
		}
		return -1;
	}

	// Direction from the centre to the sector's rim
	public Vector3 SectorDirection(int _sector)
	{
		return Sectors[_sector].m_direction;
	}

	// Marks a hub as visited by one search over the network (DynamicCamera)
	public int TraverseStamp
	{
		get { return m_traverseStamp; }
		set { m_traverseStamp = value; }
	}

	public TrackLighting Lighting { get { return m_lighting; } }

	// The sector that _point lies in (the one whose direction it is most along) and t there
	public void ClosestInfoTo(Vector3 _point, out float _t, out int _sector)
	{
		Sector[] sectors = Sectors;
		Vector3 offset = _point - transform.position;

		_sector = 0;
		float bestAlong = float.MinValue;
		for (int i = 0; i != sectors.Length; ++i)
		{
			float along = Vector3.Dot(offset, sectors[i].m_direction);
			if (along > bestAlong)
			{
				bestAlong = along;
				_sector = i;
			}
		}

		_t = Mathf.Clamp(TAlongSector(_sector, bestAlong), 0.0f, 2.0f * m_radius);
	}

	// t for a point _along the direction of _sector from the centre
	public float TAlongSector(int _sector, float _along)
	{
		return Sectors[_sector].m_outgoing ? m_radius + _along : m_radius - _along;
	}

	// Like TrackSpline.InfoAtT, on the line through the centre and the sector's rim; the tangent
	// is of unit length (t is a distance here)
	public void InfoAt(float _t, int _sector, out Vector3 _point, out Vector3 _tangent, out Vector3 _normal, out float _width)
	{
		Sector sector = Sectors[_sector];
		Vector3 centre = transform.position;

		if (sector.m_outgoing)
		{
			_point = centre + sector.m_direction * (_t - m_radius);
			_tangent = sector.m_direction;
		}
		else
		{
			_point = centre + sector.m_direction * (m_radius - _t);
			_tangent = -sector.m_direction;
		}

		_normal = TrackUtilsBase.SplineNormal(_tangent, transform.up);
		_width = sector.m_width;
	}

	public float HeightAt(float _widthProp)
	{
		// Reversed, the sideways axis points the other way over the same ground
		float x = m_reversed ? -_widthProp : _widthProp;
		return (m_crossSection != null) ? m_crossSection.Evaluate(x) : 0.0f;
	}
}
