/*
 * Marks a spot on the track, keeps a shared registry of every tagged grapple point, and holds
 * track-position values that stay in step with node edits and track reversal. Awake caches the
 * transform and the sibling AIGrapplePoint and clears the registry; the first Start to run
 * afterwards rebuilds it, sorted by name, and gives each point its slot as its index. The
 * TrackSpline lookup is cached against the current parent, so reparenting refreshes it.
 */
using UnityEngine;

public class GrapplePoint : MonoBehaviour
{
	public float		radius				= 0.9f;

	public float		grappleForceRadius;
	public float		grappleForceRamp	= 1.0f;
	public float		grappleThrustScale	= 1.0f;
	public float		minGrappleLength;
	public float		windRate;

	public float		startProp;
	public float		endProp;

	public float		startPropReversed;
	public float		endPropReversed;

	public bool			m_noEnd;
	public bool			m_noEndReversed;

	static GrapplePoint[]	s_all;

	Transform				m_parent;
	Transform				m_transform;
	TrackSpline				m_cachedTrackSpline;
	AIGrapplePoint			m_aiGrapplePoint;
	int						m_index;
	int						m_numGrapplingObjects;

	public	static bool	c_drawGizmosReversed	= false;

	public static GrapplePoint[] All
	{
		get
		{
			return s_all;
		}
	}

	void	Awake()
	{
		m_transform = transform;

		m_aiGrapplePoint = GetComponent<AIGrapplePoint>();

		s_all = null;
	}

	// Use this for initialization
	void Start()
	{
		// Only the first Start after a clear builds the array; each object tagged GrapplePoint
		// needs this component, since the GetComponent result is used without a null check.
		if ( s_all == null )
		{
			GameObject[] grapplePoints = GameObject.FindGameObjectsWithTag( "GrapplePoint" );

			// Sort by name to make the index numbering the same as
			// the discovery order in the editor.
			System.Array.Sort( grapplePoints, 0, grapplePoints.Length, new GameObjectUtils.CompareByName() );

			s_all = new GrapplePoint[ grapplePoints.Length ];
			for ( int i = 0; i != grapplePoints.Length; ++i )
			{
				GrapplePoint grapplePoint = grapplePoints[ i ].GetComponent<GrapplePoint>();
				grapplePoint.m_index = i;
				s_all[ i ] = grapplePoint;
			}
		}
	}

	void	OnDestroy()
	{
		s_all = null;
	}

	public void	TrackNodeAdded( int nodeIndex )
	{
		// Fixup anything using node index
		// Offset up when affected by this change
	    float marker = (float)nodeIndex - 0.5f;
	    // The half-step marker shifts only values past the new node: adding node 3 gives 2.5, so
	    // 3.2 becomes 4.2 and 2.0 stays.
	    if ( startProp > marker ) { startProp++; }
	    if ( endProp > marker ) { endProp++; }
	}
	
	public void	TrackNodeDeleted( int nodeIndex )
	{
		// Fixup anything using node index
		// Offset down when affected by this change
	    float marker = (float)nodeIndex - 0.5f;
	    if ( startProp > marker ) { startProp--; }
	    if ( endProp > marker ) { endProp--; }
	}

	public void	OnReverseTrack()
	{
		// Swapping each forward value with its reversed twin means a second call restores the
		// first state.
		float tmp = startProp;
		startProp = startPropReversed;
		startPropReversed = tmp;

		tmp = endProp;
		endProp = endPropReversed;
		endPropReversed = tmp;


		bool tmpB = m_noEnd;
		m_noEnd = m_noEndReversed;
		m_noEndReversed = tmpB;
	}

	public TrackSpline	TargetTrackSpline
	{
		get
		{
			if ( m_transform == null )
			{
				m_transform = transform;
			}

			Transform parent = m_transform.parent;
			// Comparing against the remembered parent limits GetComponent to calls made after a
			// reparent; with no parent the result is null.
			if ( parent != m_parent )
			{
				m_parent = parent;
				m_cachedTrackSpline = ( parent ) ? parent.GetComponent< TrackSpline >() : null;
			}

			return m_cachedTrackSpline;
		}
	}

	public AIGrapplePoint AIGrapplePoint
	{
		get
		{
			return m_aiGrapplePoint;
		}
	}

	public int NumGrapplingObjects
	{
		get
		{
			return m_numGrapplingObjects;
		}
		set
		{
			m_numGrapplingObjects = value;
		}
	}

	public Transform	Transform
	{
		get
		{
			return m_transform;
		}
	}

	public Vector3		Position
	{
		get
		{
			return m_transform.position;
		}
	}

	public int			Index
	{
		get
		{
			return m_index;
		}
	}

	public int	GlobalIndex
	{
		get
		{
			return m_index;
		}
	}
}
