/*
 * Records the vehicle's state each fixed tick into a bit stream that GhostPlayer reads back in the
 * same order. Every tick writes a changed flag, then the packed per-frame bitfields only when they
 * differ from the last ones written, then a lap-time float when a lap event fired. Pose and
 * grapple force are written only on even ticks. Lap and boost events arrive through Vehicle
 * callbacks between ticks and are cleared once written. A positive m_saveAfter starts recording in
 * Start and stops it after that many ticks.
 */
using UnityEngine;

public class GhostRecorder : MonoBehaviour 
{
    public  const int       c_initialBufferSize = 65536;

    public  string          m_saveFile          = "TestRecording.bytes";
    /// <summary>
    /// Number of fixed ticks to record automatically; 0 turns automatic recording off.
    /// </summary>
    public  int             m_saveAfter         = 0;

    private Rigidbody       m_rigidbody;
    private Vehicle         m_vehicle;
    private bool            m_record;
    private int             m_numFrames;
    private BitOutputStream m_bitStream;
    private GhostEncoder    m_ghostEncoder;

    private bool            m_onLapEvent;
    private bool            m_onBoostEvent;
    private float           m_lapTime;

    /// <summary>
    /// The last packed bitfield written, compared each tick to decide whether the bitfields need
    /// writing again.
    /// </summary>
    private ushort          m_lastBitfield;

    void Awake()
    {
        m_rigidbody = rigidbody;
        m_vehicle   = GetComponent<Vehicle>();

        m_vehicle.OnLapEvent   += OnLapEvent;
        m_vehicle.OnBoostEvent += OnBoostEvent;
    }

    void OnDestroy()
    {
        m_vehicle.OnLapEvent   -= OnLapEvent;
        m_vehicle.OnBoostEvent -= OnBoostEvent;
    }

    void Start()
    {
        if(m_saveAfter > 0)
        {
            BeginRecord();
        }
    }

    public void BeginRecord()
    {
        m_record        = true;
        m_numFrames     = 0;
        m_lastBitfield  = 0;
        m_onLapEvent    = false;
        m_onBoostEvent  = false;
        m_bitStream     = new BitOutputStream(16384);

        // The encoder restarts too, as GhostPlayer.Play resets its encoder before reading.
        m_ghostEncoder.Reset();
    }

    public void EndRecordIn(float _time)
    {
        Invoke("EndRecord", _time);
    }

    public void EndRecord()
    {
        m_record = false;
    }

    public byte[] ToByteArray()
    {
        // This stays null until BeginRecord has run.
        if (m_bitStream == null)
        {
            return null;
        }

        return m_bitStream.ToByteArray();
    }

    void FixedUpdate()
    {
        if (!m_record)
        {
            return;
        }

        // Per-frame data.
        GhostSerialisation.Bitfields bitfields = new GhostSerialisation.Bitfields();

        GrapplePoint gp             = m_vehicle.GrapplePoint;

        // -1 marks no grapple point; the 4-bit field holds -1..14.
        bitfields.grapplePointIndex = (gp != null ? gp.Index : -1);
        bitfields.trackSplineIndex  = GhostSerialisation.ToTrackSplineIndex(m_vehicle.CurrentTrackSpline, m_vehicle.CurrentTrackHub);
        bitfields.waypoint          = m_vehicle.LastWaypoint;
        bitfields.onLapEvent        = m_onLapEvent;
        bitfields.onBoostEvent      = m_onBoostEvent;

        bool perFrameDataChanged    = m_lastBitfield != bitfields.packed;

        m_bitStream.Write(perFrameDataChanged);

        if (perFrameDataChanged)
        {
            m_bitStream.Write((int)bitfields.packed, GhostSerialisation.Bitfields.c_numBits);
            m_lastBitfield          = bitfields.packed;
        }

        // The lap time follows the bitfields, whose lap flag tells the player to read it.
        if (m_onLapEvent)
        {
            m_onLapEvent            = false;
            m_bitStream.Write(m_lapTime);
        }

        // The boost flag is already in this tick's bitfields, so it is cleared for the next tick.
        m_onBoostEvent              = false;

        // Subsampled data.
        if ((m_numFrames & 1) == 0)
        {
            // These are written on even ticks only; the player interpolates the odd ticks between
            // these samples.
            m_ghostEncoder.WriteRotation(m_bitStream, m_rigidbody.rotation);
            m_ghostEncoder.WritePosition(m_bitStream, m_rigidbody.position);

            if (gp != null)
            {
                m_ghostEncoder.WriteGrappleForce(m_bitStream, m_vehicle.GrappleForce);
            }
            else
            {
                // The grapple state is reset as GhostPlayer does on read, so later force values
                // decode the same way on both sides.
                m_ghostEncoder.ResetGrappleForce();
            }
        }

        m_numFrames++;

        if (m_saveAfter > 0)
        {
            // Counts down once per tick and stops recording when it reaches 0.
            if(--m_saveAfter == 0)
            {
                EndRecord();
            }
        }
    }

    private void OnLapEvent(Vehicle _vehicle, float _lapTime)
    {
        m_lapTime           = _lapTime;
        m_onLapEvent        = true;
    }

    private void OnBoostEvent()
    {
        m_onBoostEvent      = true;
    }
}
