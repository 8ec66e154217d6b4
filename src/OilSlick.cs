/*
 * When an object whose root has a PhysicsVehicle enters the trigger, this passes the slick to that
 * vehicle. When an audio bank and vehicle visuals both exist, it also plays a random clip at the
 * vehicle's volume scale.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class OilSlick : MonoBehaviour 
{
    private AudioPlayer     m_audioPlayer;
    public float            m_time;

    public AudioBank        m_audioBank;

    void Awake()
    {
        m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
    }

    void OnTriggerEnter(Collider collider)
    {
        PhysicsVehicle vehicle = collider.transform.root.GetComponent<PhysicsVehicle>();
            
        if (vehicle != null)
        {
            vehicle.OilSlick(this);

            if ((m_audioBank != null) && (vehicle.Visuals != null))
            {
                m_audioPlayer.PlayRandomClip(m_audioBank, vehicle.Visuals.VolumeScale, 1f);
            }
        }
    }
}
