/*
 * Animates one stamp landing. Play brings the stamp object forward and runs the AwardFanfare
 * transition on it. It also starts a coroutine that plays a random clip and spawns two particle
 * effects that follow the stamp. Play yields until the transition stops, so a caller can yield on
 * it to land stamps in sequence. Stop ends the particle coroutine and the transition early and
 * destroys every spawned effect under the child parent object.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// A monobehaviour class which handles the playing of the animation which stamps a stamp into place.
/// </summary>
[RequireComponent(typeof(AudioPlayer))]
public class PipeGUI_StampEffect : MonoBehaviour
{
	private GameObject m_deleter = null;
	/// <summary>
	/// Looked up in Start, so Start must have run before Play.
	/// </summary>
	private EZTransition m_awardFanfare = null;
	private Vector3[] m_awardPositions = null;

    public TransitionStore m_transitions      = null;
    public AudioBank m_awardFanfareAudioBank  = null;
    public GameObject m_stampEffectPrefab1    = null;
    public GameObject m_stampEffectPrefab2    = null;
    public float m_stampAudioTime             = 0.0f;
    public float m_stampParticleTime1         = 0.0f;
    public float m_stampParticleTime2         = 0.0f;

    private void Start()
    {
        if (m_transitions != null)
        {
            m_awardFanfare = m_transitions.FindTransition("AwardFanfare");
        }

		m_deleter = new GameObject();
		m_deleter.name = "Deleter";
		m_deleter.transform.parent = transform;
		m_deleter.transform.localPosition = Vector3.zero;
		m_deleter.transform.localRotation = Quaternion.identity;
		m_deleter.transform.localScale = Vector3.one;
    }

    public IEnumerator Play(GameObject _go)
    {
        _go.active = true;
        Transform goTransform = _go.transform;

        // move the stamp in front of the medal while animating.
        Vector3 originalPosition = goTransform.position;
        Vector3 fanfarePosition = originalPosition;
        // The stamp is moved 3 units lower in z for the animation. It is restored once the
        // transition stops, but not if the running Play is stopped first.
        fanfarePosition.z -= 3f;
        goTransform.position = fanfarePosition;

		m_awardFanfare.MainSubject = _go;
		m_awardFanfare.Start();
		// The particle coroutine runs on this component even when another behaviour runs Play, so
		// this component's Stop can end it. Play does not wait for it.
		StartCoroutine(StampEffect(goTransform));

        while (m_awardFanfare.IsRunning())
        {
            yield return null;
        }

		// reset.
        goTransform.position = originalPosition;
		m_awardFanfare.MainSubject = null;
		// A short gap before a yielding caller moves on to the next stamp.
		yield return YieldCache.WaitForSeconds(0.05f);
    }

	public void Stop()
	{
		// Ends the particle coroutine. A Play run on another behaviour's coroutine keeps going
		// until that behaviour stops it.
		StopAllCoroutines();
        if (m_awardFanfare != null)
        {
            if (m_awardFanfare.IsRunning())
            {
                m_awardFanfare.StopSafe();
            }
            m_awardFanfare.MainSubject = null;
            GameObjectUtils.DestroyAllChildren(m_deleter);
        }
	}

    protected IEnumerator StampEffect(Transform _transform)
    {
        GameObject stampEffectGO = null;
        GameObject stampEffect2GO = null;

        bool firstFrame = true;
        bool firstFrame2 = true;
        bool finished = false;
        bool finished2 = false;
        bool playedAudio = false;

		// Timings count from the coroutine's start in scaled frame time. A threshold of 0 fires on
		// the first frame, since timeSpent is already at least zero then.
		AudioPlayer ap = GetComponent<AudioPlayer>();

        float timeSpent = 0.0f;
        // The loop ends once both emitters have run empty and been destroyed.
        while (!finished || !finished2)
        {
            timeSpent += Time.deltaTime;
            if (timeSpent >= m_stampAudioTime && playedAudio == false)
            {
                ap.PlayRandomGUIClip(m_awardFanfareAudioBank, 1.0f, 1.0f);
                playedAudio = true;
            }

            if (timeSpent >= m_stampParticleTime1 && stampEffectGO == null && !finished)
            {
                Vector3 stampEffectPos = _transform.position;
                stampEffectPos.z += 0.05f;
                stampEffectGO = Instantiate(m_stampEffectPrefab1, stampEffectPos, Quaternion.identity) as GameObject;
                stampEffectGO.transform.parent = m_deleter.transform;
            }

            if (timeSpent >= m_stampParticleTime2 && stampEffect2GO == null && !finished2)
            {
                Vector3 stampEffectPos = _transform.position;
                stampEffectPos.z += 0.05f;
                stampEffect2GO = Instantiate(m_stampEffectPrefab2, stampEffectPos, Quaternion.identity) as GameObject;
                stampEffect2GO.transform.parent = m_deleter.transform;
            }

            if (stampEffectGO != null)
            {
                if (firstFrame == false)
                {
                    ParticleEmitter emitter = stampEffectGO.GetComponent<ParticleEmitter>();
                    // Emission is turned off from the iteration after creation, so each effect
                    // keeps only what it emitted before then and dies out.
                    emitter.emit = false;

                    // keep this particle moving forward with the stamp as it is animating down until it dissipates.
                    Vector3 stampEffectPos = _transform.position;
                    // Effect 1 follows at 0.15 and effect 2 at 0.10 further along z than the
                    // stamp, the opposite way to the 3-unit shift Play applies.
                    stampEffectPos.z += 0.15f;
                    stampEffectGO.transform.position = stampEffectPos;

                    if (emitter.particleCount <= 0)
                    {
                        Destroy(stampEffectGO);
                        finished = true;
                    }
                }

                if (firstFrame == true)
                {
                    firstFrame = false;
                }
            }

            if (stampEffect2GO != null)
            {
                if (firstFrame2 == false)
                {
                    ParticleEmitter emitter = stampEffect2GO.GetComponent<ParticleEmitter>();
                    emitter.emit = false;

                    // keep this particle moving forward with the stamp as it is animating down until it dissipates.
                    Vector3 stampEffectPos = _transform.position;
                    stampEffectPos.z += 0.10f;
                    stampEffect2GO.transform.position = stampEffectPos;

                    if (emitter.particleCount <= 0)
                    {
                        Destroy(stampEffect2GO);
                        finished2 = true;
                    }
                }

                if (firstFrame2 == true)
                {
                    firstFrame2 = false;
                }
            }

            yield return null;
        }

        yield return null;
    }
}
