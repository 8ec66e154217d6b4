/*
 * Sends the locally owned vehicle's state on each network serialisation: the fixed-tick frame
 * counter, quantised position and rotation, grapple point and track spline indices, and the
 * grapple force only when there is a grapple point. RemoteNetworkGhost reads these fields in the
 * same order.
 */
using UnityEngine;

public class LocalNetworkGhost : MonoBehaviour 
{
    private Rigidbody   m_rigidbody;
    private Vehicle     m_vehicle;
    private int         m_frameIndex;

    void Awake()
    {
        m_rigidbody     = rigidbody;
        m_vehicle       = GetComponent<Vehicle>();
    }

    void FixedUpdate()
    {
        // Counts fixed ticks so that receivers can place each packet in time and fill gaps.
        m_frameIndex++;
    }

    void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        stream.Serialize(ref m_frameIndex);

        GhostSerialisation.Position position        = m_rigidbody.position;

        stream.Serialize(ref position.x);
        stream.Serialize(ref position.y);
        stream.Serialize(ref position.z);

        GhostSerialisation.Rotation rotation        = m_rigidbody.rotation;

        stream.Serialize(ref rotation.x);
        stream.Serialize(ref rotation.y);
        stream.Serialize(ref rotation.z);

        short gpIndex                               = (short)(m_vehicle.GrapplePoint != null ? m_vehicle.GrapplePoint.Index : -1);

        stream.Serialize(ref gpIndex);

        short trackSplineIndex                      = (short)GhostSerialisation.ToTrackSplineIndex(m_vehicle.CurrentTrackSpline, m_vehicle.CurrentTrackHub);

        stream.Serialize(ref trackSplineIndex);

        // This is the same condition the receiver checks before reading the force, which keeps
        // both sides aligned.
        if (gpIndex >= 0)
        {
            float grappleForce                      = m_vehicle.GrappleForce;

            stream.Serialize(ref grappleForce);
        }
    }
}
