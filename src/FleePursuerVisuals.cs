/*
 * Presents the pursuer that FleePursuer moves. Each frame, PursuerUpdate samples lightmap lighting
 * at the pursuer's track location to tint the particles, and sets audio pitch from the pursuer's
 * engine pitch. Init must run before PursuerUpdate because that method reads the pursuer. The stop
 * message turns off looping, swaps in a one-shot catch clip and halts particles and animation.
 */
using UnityEngine;

[AddComponentMenu("Gameplay/Flee/Pursuer Visuals")]
[RequireComponent(typeof(AudioSource))]
public class FleePursuerVisuals
    :
    MonoBehaviour
{
    Transform m_transform;
    AudioPlayer m_audioPlayer;
    AudioSource m_audioSource;
    LightmapSampler m_lightmapSampler;
    ParticleSystem m_particleSystem;
    Animation m_animation;
    FleePursuer m_pursuer;
    /// <summary>
    /// This is cleared once the personal catch clip plays, so the pitch stays at 1 for that clip.
    /// </summary>
    bool m_adjustPitch = true;

    public GameObject m_catchParticlePrefab;
    public AudioBank m_catchAudioBank;
    public AudioBank m_catchPersonalAudioBank;
    public float m_enginePitchScale;
    public float m_enginePitchOffset;

    void Awake()
    {
        m_transform = transform;
        m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
        m_audioSource = audio;
        m_lightmapSampler = gameObject.AddComponent<LightmapSampler>();
        m_particleSystem = GameObjectUtils.GetComponentInChildren<ParticleSystem>(gameObject);
        m_animation = GameObjectUtils.GetComponentInChildren<Animation>(gameObject);
    }

    public void Init(FleePursuer _pursuer)
    {
        m_pursuer = _pursuer;
    }

    public void PursuerUpdate()
    {
        if (m_pursuer.CurrentTrackSpline != null)
        {
            m_lightmapSampler.UpdateForTrackSpline(
                m_pursuer.CurrentTrackSpline,
                m_pursuer.CurrentT,
                m_pursuer.TrackPoint,
                m_pursuer.TrackNormal,
                m_pursuer.TrackTangent,
                m_pursuer.TrackWidth);
        }
        else if (m_pursuer.CurrentTrackHub != null)
        {
            m_lightmapSampler.UpdateForTrackHub(m_pursuer.CurrentTrackHub);
        }
        // The particle colour follows whichever lighting sample was last taken.
        m_particleSystem.startColor = m_lightmapSampler.CoarseLighting;

        if (m_adjustPitch)
        {
            // Example: an engine pitch of 0.5 with scale 0.4 and offset 0.8 gives an audio pitch
            // of 1.0.
            m_audioSource.pitch = m_pursuer.EnginePitch * m_enginePitchScale + m_enginePitchOffset;
        }
    }

    public void OnKilledVehicle(Vehicle _vehicle)
    {
        if (m_catchParticlePrefab != null)
        {
            GameObject particleEffect = (GameObject)Instantiate(
                m_catchParticlePrefab,
                _vehicle.transform.position,
                Quaternion.identity);
            // Parenting the effect makes it travel with the pursuer. It is destroyed after its
            // duration plus particle lifetime so the last particles can finish.
            particleEffect.transform.parent = m_transform;
            ParticleSystem itemParticleSystem = particleEffect.GetComponent<ParticleSystem>();
            Destroy(particleEffect, itemParticleSystem.duration + itemParticleSystem.startLifetime);
        }

        if (m_catchAudioBank != null)
        {
            m_audioPlayer.PlayRandomClip(m_catchAudioBank, 1.0f, 1.0f);
        }
    }

    public void FleeManager_Go()
    {
        m_particleSystem.Play();
    }

    public void FleeManager_StopPursuit()
    {
        m_audioSource.Stop();

        if (m_catchPersonalAudioBank != null)
        {
            m_audioSource.loop = false;
            m_audioSource.pitch = 1.0f;
            m_catchPersonalAudioBank.PlayRandomClip(m_audioSource);
            m_adjustPitch = false;
        }

        m_particleSystem.Stop();
        m_animation.Stop();
    }

    public Transform Transform
    {
        get { return m_transform; }
    }
}
