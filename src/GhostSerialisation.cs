/*
 * Shared packing rules for ghost data. Track spline and hub references fold into one signed index,
 * per-frame indices and flags pack into a 13-bit field, and positions and rotations quantise to
 * three shorts each. GhostRecorder and GhostPlayer use the bitfields and the index mapping, and
 * the network ghosts use Position and Rotation to send poses.
 */
using UnityEngine;

public static class GhostSerialisation
{
    public static TrackSpline   s_theTrackSpline    = null;
    public static TrackHub      s_theTrackHub;

    /// <summary>
    /// Positive values are a spline (Index + 1), negative values a hub (-(Index + 1)), and 0 means
    /// neither. A spline wins when both are set; e.g. spline 0 gives 1 and hub 2 gives -3.
    /// </summary>
    public static int ToTrackSplineIndex(TrackSpline ts, TrackHub th)
    {
        int index = 0;

        if (ts != null)
        {
            index   = ts.Index + 1;
        }
        else
        if (th != null)
        {
            index   = -(th.Index + 1);
        }

        return index;
    }

    public static void FromTrackSplineIndex(out TrackSpline ts, out TrackHub th, int trackSplineIndex)
    {
        // This is the inverse of ToTrackSplineIndex: -3 gives hub 2, and 0 gives null for both.
        ts              = (trackSplineIndex > 0 ? TrackSpline.All[trackSplineIndex - 1] : null);
        th              = (trackSplineIndex < 0 ? TrackHub.All[-trackSplineIndex - 1] : null);
    }

    public struct Bitfields
    {
        /// <summary>
        /// 4 + 3 + 1 + 4 + 1 = 13, the number of bits written and read for packed.
        /// </summary>
        public const uint c_numBits     = 4 + 3 + 1 + 4 + 1;
        public  ushort   packed;

        // Grapple point index.
        //    4 bits.
        //   -1..14
        public int grapplePointIndex
        {
            get { return (packed & 0xF) - 1; }
            // Stores value + 1 in bits 0-3 without masking value, so callers must keep it within
            // -1..14.
            set { packed = (ushort)((packed & ~0xF) | (value + 1)); }
        }

        // Track spline index.
        //    3 bits.
        //   -3..3
        public int trackSplineIndex
        {
            get { return ((packed & 0x70) >> 4) - 3; }
            // Bits 4-6 hold value + 3.
            set { packed = (ushort)((packed & ~0x70) | ((value + 3) << 4)); }
        }

        // On lap event.
        //   1 bit.
        public bool onLapEvent
        {
            get { return ((packed & 0x80) != 0); }
            // Bit 7.
            set { packed = (ushort)(value ? (packed | 0x80) : (packed & ~0x80)); }
        }

        // Waypoint.
        //    4 bits.
        //   -2..13
        public int waypoint
        {
            get { return ((packed & 0xF00) >> 8) - 2; }
            // Bits 8-11 hold value + 2; e.g. waypoint 5 stores 7, which is 0x700 once shifted.
            set { packed = (ushort)((packed & ~0xF00) | ((value + 2) << 8)); }
        }

        // On boost event.
        //    1 bit.
        public bool onBoostEvent
        {
            get { return ((packed & 0x1000) != 0); }
            // Bit 12.
            set { packed = (ushort)(value ? (packed | 0x1000) : (packed & ~0x1000)); }
        }
    }

    public struct Position
    {
        /// <summary>
        /// Fixed point with 8 fractional bits gives 1/256-unit steps within roughly -128..128
        /// units; e.g. 1.5 packs to 384.
        /// </summary>
        private const float c_packScale     = 256f;
        private const float c_unpackScale   = 1f / c_packScale;

        public short x;
        public short y;
        public short z;
        
        public static implicit operator Position(Vector3 v)
        {
            Position p;

            // The cast truncates toward zero, so each component can lose up to 1/256 unit.
            p.x = (short)(v.x * c_packScale);
            p.y = (short)(v.y * c_packScale);
            p.z = (short)(v.z * c_packScale);

            return p;
        }

        public static implicit operator Vector3(Position p)
        {
            Vector3 v;

            v.x = p.x * c_unpackScale;
            v.y = p.y * c_unpackScale;
            v.z = p.z * c_unpackScale;

            return v;
        }
    }

    public struct Rotation
    {
        /// <summary>
        /// Maps 180 degrees to 32767, the largest short.
        /// </summary>
        private const float c_packScale     = 32767f / 180f;
        private const float c_unpackScale   = 1f / c_packScale;

        public short x;
        public short y;
        public short z;

        public static implicit operator Rotation(Quaternion q)
        {
            float   angle;                        
            Vector3 axis;
            // The rotation is stored as a rotation vector, the unit axis scaled by the signed
            // angle; e.g. 90 degrees about up gives y = 16383.
            q.ToAngleAxis(out angle, out axis);            

            // Normalise angle between -180..180.
            if(angle > 180f)
            {
                // ToAngleAxis gives 0..360. Angles above 180 become negative, which flips the
                // vector but describes the same rotation and keeps its length within 32767.
                angle           -= 360f;
            }

            axis                *= angle * c_packScale;

            // Clamp the axes to the representable range.
            axis.x = Mathf.Clamp(axis.x, -32767f, 32767f);
            axis.y = Mathf.Clamp(axis.y, -32767f, 32767f);
            axis.z = Mathf.Clamp(axis.z, -32767f, 32767f);

            Rotation r;

            r.x = (short)axis.x;
            r.y = (short)axis.y;
            r.z = (short)axis.z;

            return r;
        }

        public static implicit operator Quaternion(Rotation r)
        {
            Vector3 axis;
            axis.x = r.x;
            axis.y = r.y;
            axis.z = r.z;

            Quaternion q    = Quaternion.identity;

            // The vector's length is the scaled angle and its direction is the axis; e.g. y =
            // 16383 decodes to about 89.997 degrees. A zero vector decodes to identity.
            float angle     = axis.magnitude;            

            if (angle > 0f)
            {
                axis       /= angle;
                angle      *= c_unpackScale;

                q           = Quaternion.AngleAxis(angle, axis);
            }

            return q;
        }
    }
}
