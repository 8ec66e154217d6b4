/*
 * Stores where the inner and outer track walls change edge type along a spline parameter, and
 * answers which type applies at a given t. Each wall has a starting type and keyframes that switch
 * the type from their t onward. OnReverseTrack rewrites both lists so the same walls read
 * correctly when the track runs the other way.
 */
using UnityEngine;

[AddComponentMenu("Track/Track Edge Data")]
[RequireComponent(typeof(TrackSpline))]
public class TrackEdgeData : MonoBehaviour
{
    // Field Members...
    [System.Serializable]
    public class KeyFrame
    {
        public TrackEdgeType m_type;
        public float m_t;
    }

    public KeyFrame[] m_innerWallData;
    public KeyFrame[] m_outerWallData;
    public TrackEdgeType m_startInnerType;
    public TrackEdgeType m_startOuterType;

    // Member Functions...

    public TrackEdgeType GetInnerWallType( float _t )
    {
        TrackEdgeType returnValue = m_startInnerType;
        int index = 0;
        // Frames are walked in order, so they must be sorted by ascending m_t. Example: start A,
        // frames (B,0.3),(C,0.7); t=0.5 gives B, and t=0.3 gives A because the comparison is
        // strict.
        while ( index < m_innerWallData.Length && m_innerWallData[index].m_t < _t )
        {
            returnValue = m_innerWallData[index++].m_type;
        }
        return returnValue;
    }

    public TrackEdgeType GetOuterWallType( float _t )
    {
        TrackEdgeType returnValue = m_startOuterType;
        int index = 0;
        while ( index < m_outerWallData.Length && m_outerWallData[index].m_t < _t )
        {
            returnValue = m_outerWallData[index++].m_type;
        }
        return returnValue;
    }

    public void OnReverseTrack()
    {
        TrackSpline spline = GetComponent<TrackSpline>();

        // Driving the other way puts the inner wall on the outside, so the data is exchanged
        // before each list is reversed.
        CoreUtils.Swap<KeyFrame[]>( ref m_innerWallData, ref m_outerWallData );
        CoreUtils.Swap<TrackEdgeType>( ref m_startInnerType, ref m_startOuterType );

        if ( m_innerWallData != null && m_innerWallData.Length > 0 )
        {
            int count = m_innerWallData.Length;
            KeyFrame[] newData = new KeyFrame[ count ];
            TrackEdgeType type = m_startInnerType;
            for ( int i=0; i < count; ++i )
            {
                KeyFrame oldFrame = m_innerWallData[i];
                KeyFrame newFrame = new KeyFrame();
                // Each new keyframe takes the type that held before the old one, because crossing
                // that point backwards enters the earlier segment. Example with MaxT 10, start A,
                // frames (B,3),(C,7): the result has start C and frames (B,3),(A,7).
                newFrame.m_type = type;
                newFrame.m_t = spline.MaxT - oldFrame.m_t;
                newData[ (count-1)-i ] = newFrame;
                type = oldFrame.m_type;
            }
            m_innerWallData = newData;
            m_startInnerType = type;
        }

        if ( m_outerWallData != null && m_outerWallData.Length > 0 )
        {
            int count = m_outerWallData.Length;
            KeyFrame[] newData = new KeyFrame[ count ];
            TrackEdgeType type = m_startOuterType;
            for ( int i=0; i < count; ++i )
            {
                KeyFrame oldFrame = m_outerWallData[i];
                KeyFrame newFrame = new KeyFrame();
                newFrame.m_type = type;
                newFrame.m_t = spline.MaxT - oldFrame.m_t;
                newData[ (count-1)-i ] = newFrame;
                type = oldFrame.m_type;
            }
            m_outerWallData = newData;
            m_startOuterType = type;
        }

    }

}
