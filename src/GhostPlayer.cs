/*
 * Replays a recorded ghost lap by reading a bit stream each fixed tick and driving a GhostVehicle
 * with it. Each tick first reads the per-frame block (grapple point, track spline or hub,
 * waypoint, lap and boost flags). That block is held one tick ahead in m_nextFrameData and then
 * shifted into m_currFrameData, which drives the output. Pose samples exist only for every second
 * frame and are read on odd ticks, and the frame in between is shown as the midpoint of two
 * samples. The read order and the grapple-force condition must mirror GhostRecorder's writes
 * exactly, or later fields decode from the wrong bits.
 */
using UnityEngine;

public class GhostPlayer : MonoBehaviour
{
    private GhostVehicle    m_vehicle;
    private BitInputStream  m_bitStream;
    private GhostEncoder    m_ghostEncoder;

    /// <summary>
    /// Turns the displacement between two pose samples into a velocity. Samples are two fixed ticks
    /// apart, hence 0.5 / fixedDeltaTime; e.g. 0.02 s gives 25, so 1 unit between samples is 25
    /// units/s.
    /// </summary>
    private float           m_rcpDeltaTime;

    private int             m_numFrames;
    /// <summary>
    /// Index 1 is the newest pose sample read and index 0 the one before it, two ticks earlier.
    /// </summary>
    private Vector3         m_position0,                    m_position1;
    private Quaternion      m_rotation0,                    m_rotation1;
    private float           m_grappleForce0,                m_grappleForce1;
    private Vector3         m_velocity;
    /// <summary>
    /// m_nextFrameData is the per-frame block read one tick ahead of playback; m_currFrameData is
    /// the one shown this tick.
    /// </summary>
    private PerFrameData    m_nextFrameData,                m_currFrameData;
    private float           m_lapTime;

    // ------------------------------------------------------------------------------------------

    private struct PerFrameData
    {
        public GrapplePoint     grapplePoint;
        public TrackSpline      trackSpline;
        public TrackHub         trackHub;
        public int              waypoint;
        public bool             onLapEvent;
        public bool             onBoostEvent;
    }

    // ------------------------------------------------------------------------------------------

    public void Play(byte[] data)
    {
        m_bitStream     = new BitInputStream(data);
        m_numFrames     = 0;

        m_currFrameData = new PerFrameData();
        m_nextFrameData = new PerFrameData();

        // The stream and the encoder both restart, as in GhostRecorder.BeginRecord, so decoding
        // starts from the same encoder state the recording began with.
        m_ghostEncoder.Reset();

        try
        {
            // Frame 0's block and first sample are read up front, so the first FixedUpdate already
            // has a sample to show and reads frame 1's block as its lookahead.
            ReadPerFrameData();
            ReadSubSampledData(true);
        }
        catch (System.IndexOutOfRangeException)
        {            
            // Data too short for the first frame leaves playback stopped; FixedUpdate does nothing
            // while m_bitStream is null.
            m_bitStream = null;
        }
    }

    // ------------------------------------------------------------------------------------------

    public void Stop()
    {
        // The vehicle keeps repeating its last pose, and clearing the stream stops further reads.
        m_vehicle.RepeatFrame();

        m_bitStream = null;
    }

    // ------------------------------------------------------------------------------------------

    void Start()
    {
        m_vehicle           = GetComponent<GhostVehicle>();
        m_rcpDeltaTime      = 0.5f / Time.fixedDeltaTime;
    }

    // ------------------------------------------------------------------------------------------

    private void ReadPerFrameData()
    {
        // If the changed flag below is false, the next block keeps its previous values, because
        // the recorder writes the bitfields only when they change.
        m_currFrameData = m_nextFrameData;

        bool newData = m_bitStream.ReadBool();

        if (newData)
        {
            GhostSerialisation.Bitfields bitfields;

            bitfields.packed            = (ushort)m_bitStream.ReadUInt(GhostSerialisation.Bitfields.c_numBits);

            int gpIndex                 = bitfields.grapplePointIndex;

            // An index of -1 means no grapple point; any other value indexes GrapplePoint.All.
            m_nextFrameData.grapplePoint = (gpIndex >= 0 ? GrapplePoint.All[gpIndex] : null);

            GhostSerialisation.FromTrackSplineIndex(out m_nextFrameData.trackSpline, out m_nextFrameData.trackHub, bitfields.trackSplineIndex);

            m_nextFrameData.waypoint    = bitfields.waypoint;
            m_nextFrameData.onLapEvent  = bitfields.onLapEvent;
            m_nextFrameData.onBoostEvent= bitfields.onBoostEvent;
        }

        // The recorder writes a lap-time float right after the bitfields in exactly the frames
        // whose lap flag is set, so it must be read here, before the pose sample.
        if (m_nextFrameData.onLapEvent)
        {
            m_lapTime = m_bitStream.ReadFloat();
        }
    }

    // ------------------------------------------------------------------------------------------

    private void ReadSubSampledData(bool _isFirst)
    {        
        // On later samples, the newest sample becomes the previous one before a new one is read.
        // The first sample is copied into both afterwards, giving zero velocity.
        if (!_isFirst)
        {
            m_position0                 = m_position1;
            m_rotation0                 = m_rotation1;
            m_grappleForce0             = m_grappleForce1;
        }

        // Rotation comes before position, matching the recorder's write order.
        m_rotation1                     = m_ghostEncoder.ReadRotation(m_bitStream);
        m_position1                     = m_ghostEncoder.ReadPosition(m_bitStream);

        // Read grapple force.
        if (m_nextFrameData.grapplePoint != null)
        {
            // Force is present only when the recorded frame has a grapple point. The test uses the
            // lookahead block because it belongs to the same recorded frame as this sample.
            m_grappleForce1             = m_ghostEncoder.ReadGrappleForce(m_bitStream);
        }
        else
        {
            // Nothing is stored in this case; the encoder's grapple state is reset just as the
            // recorder resets it, keeping both sides in step.
            m_ghostEncoder.ResetGrappleForce();
            m_grappleForce1             = 0f;
        }

        if (_isFirst)
        {
            m_position0                 = m_position1;
            m_rotation0                 = m_rotation1;
            m_grappleForce0             = m_grappleForce1;
        }

        m_velocity                      = (m_position1 - m_position0) * m_rcpDeltaTime;
    }

    // ------------------------------------------------------------------------------------------

    private void FixedUpdate()
    {
        if(m_bitStream != null)
        {
            try
            {
                ReadPerFrameData();                

                // Odd ticks read the next sample and show the midpoint of the two samples around
                // them; e.g. tick 1 lies between the samples of frames 0 and 2. Even ticks show
                // the newest sample as it is.
                if (((m_numFrames) & 1) == 1)
                {
                    ReadSubSampledData(false);                    

                    // Grapple force is blended only while the current frame has a grapple point,
                    // and is 0 otherwise.
                    m_vehicle.NewFrame(Vector3.Lerp(m_position0, m_position1, 0.5f), Quaternion.Lerp(m_rotation0, m_rotation1, 0.5f), m_velocity, m_currFrameData.grapplePoint, (m_currFrameData.grapplePoint != null ? Mathf.Lerp(m_grappleForce0, m_grappleForce1, 0.5f) : 0f), m_currFrameData.trackSpline, m_currFrameData.trackHub, m_currFrameData.waypoint, false);
                }
                else
                {
                    // The last argument is true only on tick 0, the first frame of playback.
                    m_vehicle.NewFrame(m_position1, m_rotation1, m_velocity, m_currFrameData.grapplePoint, m_grappleForce1, m_currFrameData.trackSpline, m_currFrameData.trackHub, m_currFrameData.waypoint, m_numFrames == 0);
                }

                // Events come from the current block, so they fire on the tick they were recorded.
                if (m_currFrameData.onLapEvent)
                {
                    m_vehicle.SendLapEvent(m_lapTime);
                }

                if (m_currFrameData.onBoostEvent)
                {
                    m_vehicle.SendBoostEvent();
                }

                m_numFrames++;    
            }
            catch (System.IndexOutOfRangeException)
            {
                // Reading past the data ends playback the same way Stop does.
                m_vehicle.RepeatFrame();

                m_bitStream = null;
            }
        }
    }

    // ------------------------------------------------------------------------------------------
}
