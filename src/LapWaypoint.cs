/*
 * Holds a sequence number and logs an obsolescence warning when it starts.
 */
using UnityEngine;

public class LapWaypoint : MonoBehaviour
{
    public int m_sequence;

    void Start()
    {
        Debug.LogWarning( "LapWaypoint is obselete", this );
    }
}
