/*
 * Delta-compresses a sequence of rotations, positions and grapple forces into bit streams using a
 * signed variable-length integer code. Writer and reader keep the same history fields. Each Write
 * method updates them through the same Unpack step its Read counterpart uses, so both sides
 * predict from identical quantised values. Values must therefore be read in the order they were
 * written, starting from the same Reset state. ResetGrappleForce clears only the force history.
 */
using UnityEngine;

public struct GhostEncoder
{
    /// <summary>
    /// Rotation steps are quantised in units of 45/16 = 2.8125 degrees.
    /// </summary>
    private const float c_rotPackScale = 1.0f / ( 45.0f * ( 1.0f / 16.0f ) );

    private const float c_rotUnpackScale = 45.0f * ( 1.0f / 16.0f );

    /// <summary>
    /// Position residuals are quantised to sixteenths of a unit.
    /// </summary>
    private const float c_posPackScale = 1.0f / ( 0.0625f );

    private const float c_posUnpackScale = 0.0625f;

    /// <summary>
    /// Force changes are stored in steps of 4.
    /// </summary>
    private const float c_forcePackScale = 0.25f;

    private const float c_forceUnpackScale = 4.0f;

    /// <summary>
    /// These are the starting k values for EntropyEncode; a larger k spends more bits on small
    /// values and fewer bucket bits on large ones.
    /// </summary>
    private const uint c_rotK = 0;

    private const uint c_posKxz = 1;

    private const uint c_posKy = 0;

    /// <summary>
    /// The last quantised rotation step; each new step is sent as its difference from this one.
    /// </summary>
    private int m_prevRx;

    private int m_prevRy;

    private int m_prevRz;

    private Quaternion m_prevRot1;

    /// <summary>
    /// The last two reconstructed positions, which feed the constant-velocity prediction.
    /// </summary>
    private Vector3 m_prevPos1;

    private Vector3 m_prevPos2;

    private float m_prevForce;

    public void Reset()
    {
        m_prevRot1 = Quaternion.identity;
        m_prevPos1 = Vector3.zero;
        m_prevPos2 = Vector3.zero;

        m_prevRx = 0;
        m_prevRy = 0;
        m_prevRz = 0;
        m_prevForce = 0;
    }

    public void WriteRotation( BitOutputStream bitstream, Quaternion rot )
    {
        // The change is measured against the reconstructed rotation rather than the previous
        // input, so rounding error does not build up from frame to frame.
        Quaternion deltaRot = Quaternion.Inverse( m_prevRot1 ) * rot;

        float deltaAngle;
        Vector3 deltaAxis;

        deltaRot.ToAngleAxis(out deltaAngle, out deltaAxis);
        // ToAngleAxis gives 0 to 360 degrees; angles above 180 are wrapped to negative values to
        // take the shorter way round.
        if( deltaAngle > 180.0f ) deltaAngle -= 360.0f;

        float fac = deltaAngle * c_rotPackScale;
        // The integer vector points along the axis, with a length equal to the angle in
        // 2.8125-degree units. For example, 90 degrees about +y gives (0, 32, 0).
        int rx = Mathf.RoundToInt( deltaAxis.x * fac );
        int ry = Mathf.RoundToInt( deltaAxis.y * fac );
        int rz = Mathf.RoundToInt( deltaAxis.z * fac );

        EntropyEncode( bitstream, rx - m_prevRx, c_rotK );
        EntropyEncode( bitstream, ry - m_prevRy, c_rotK );
        EntropyEncode( bitstream, rz - m_prevRz, c_rotK );

        m_prevRx = rx;
        m_prevRy = ry;
        m_prevRz = rz;

        UnpackRotation( rx, ry, rz );
    }

    public Quaternion ReadRotation( BitInputStream bitstream )
    {
        int rx = m_prevRx + EntropyDecode( bitstream, c_rotK );
        int ry = m_prevRy + EntropyDecode( bitstream, c_rotK );
        int rz = m_prevRz + EntropyDecode( bitstream, c_rotK );

        m_prevRx = rx;
        m_prevRy = ry;
        m_prevRz = rz;

        UnpackRotation( rx, ry, rz );
        return m_prevRot1;
    }

    public void WritePosition( BitOutputStream bitstream, Vector3 pos )
    {
        // Extrapolates linearly from the last two positions and sends only the error. Example:
        // previous positions (0,0,0) then (1,0,0) predict (2,0,0). An actual x of 2.1 sends
        // round(1.6) = 2, which is rebuilt as 2.125.
        Vector3 predict = ( m_prevPos1 * 2 ) - m_prevPos2;
        Vector3 delta = ( pos - predict );

        int px = Mathf.RoundToInt( delta.x * c_posPackScale );
        int py = Mathf.RoundToInt( delta.y * c_posPackScale );
        int pz = Mathf.RoundToInt( delta.z * c_posPackScale );

        EntropyEncode( bitstream, px, c_posKxz );
        EntropyEncode( bitstream, py, c_posKy );
        EntropyEncode( bitstream, pz, c_posKxz );
        
        UnpackPosition( px, py, pz, predict );
    }

    public Vector3 ReadPosition( BitInputStream bitStream )
    {
        int px = EntropyDecode( bitStream, c_posKxz );
        int py = EntropyDecode( bitStream, c_posKy );
        int pz = EntropyDecode( bitStream, c_posKxz );

        UnpackPosition( px, py, pz, ( m_prevPos1 * 2 ) - m_prevPos2 );
        return m_prevPos1;
    }

    public void WriteGrappleForce( BitOutputStream bitstream, float force )
    {
        // Forces above 255 are clamped before being differenced against the reconstructed previous
        // force.
        int fv = Mathf.RoundToInt( ( Mathf.Min( 255, force ) - m_prevForce ) * c_forcePackScale );
        EntropyEncode( bitstream, fv, c_rotK );
        UnpackForce( fv );
    }

    public float ReadGrappleForce( BitInputStream bitstream )
    {
        int fv = EntropyDecode( bitstream, c_rotK );
        UnpackForce( fv );
        return m_prevForce;
    }

    public void ResetGrappleForce()
    {
        m_prevForce = 0;
    }

    private void UnpackRotation( int rx, int ry, int rz )
    {
        // A zero vector means the rotation has not changed, and it would also divide by zero
        // below.
        if( ( rx | ry | rz ) != 0 )
        {
            Vector3 deltaAxis;
            deltaAxis.x = rx;
            deltaAxis.y = ry;
            deltaAxis.z = rz;

            float deltaAngle = deltaAxis.magnitude;
            // The vector's length recovers the angle in units, and dividing by that length gives
            // the unit axis.
            Quaternion deltaRot = Quaternion.AngleAxis( deltaAngle * c_rotUnpackScale, deltaAxis * ( 1.0f / deltaAngle ) );
            m_prevRot1 = QuaternionUtils.Normalise( m_prevRot1 * deltaRot );
        }
    }

    private void UnpackPosition( int px, int py, int pz, Vector3 predict )
    {
        Vector3 position;
        position.x = px * c_posUnpackScale;
        position.y = py * c_posUnpackScale;
        position.z = pz * c_posUnpackScale;

        m_prevPos2 = m_prevPos1;
        m_prevPos1 = predict + position;
    }

    private void UnpackForce( int force )
    {
        m_prevForce += force * c_forceUnpackScale;
    }

    /// <summary>
    /// For zero the code is a single 0 bit. Otherwise it is a 1, then one more 1 per bucket
    /// skipped, then a 0, a sign bit, and k offset bits, where k has grown by one per skipped
    /// bucket. Example with k = 0: 1 becomes 10s. 5 becomes 1110001, because buckets of sizes 1 and
    /// 2 are skipped and the offset 1 takes two bits.
    /// </summary>
    private void EntropyEncode( BitOutputStream bitstream, int val, uint k )
    {
        uint result = 0, numBits = 1;
        if( val != 0 )
        {
            uint sign = 0;
            if( val < 0 )
            {
                val = -val;
                sign = 1;
            }
            // Nonzero magnitudes start at 1, so one is subtracted before bucketing.
            val -= 1;
            result = 1; // highest bit
            for( uint limit = 1U << (int)k; val >= limit; limit <<= 1 )
            {
                val -= (int)limit;
                ++k;
                ++numBits;
            }
            numBits += 2;
            // (1 << numBits) - 4 yields the leading 1, the per-bucket 1s and the terminating 0,
            // with the sign ORed into the lowest place.
            result = ( ( 1U << (int)numBits ) - 4 ) | sign;
            numBits += k;
            result = ( result << (int)k ) | (uint)val;
        }
        bitstream.Write( result, numBits );
    }

    private int EntropyDecode( BitInputStream bitstream, uint k )
    {
        if( bitstream.ReadUInt( 1 ) != 0 )
        {
            uint value = 1, limit = 1U << (int)k;
            while( bitstream.ReadUInt( 1 ) != 0 )
            {
                value += limit;
                ++k;
                limit <<= 1;
            }
            uint neg = bitstream.ReadUInt( 1 );
            // No offset bits are read while k is still zero, matching the encoder, which writes
            // none in that case.
            if( k > 0 ) value += bitstream.ReadUInt( k );

            return neg == 0 ? (int)value : -(int)value;
        }

        return 0;
    }
}
