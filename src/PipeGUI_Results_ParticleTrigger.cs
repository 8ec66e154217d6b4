/*
 * Plays the medal celebration particles on the results screen. Start hooks the race manager's
 * results and race-prepared events and builds a child object that parents every spawned effect. At
 * the medals stage the object is switched on and, after 0.75 seconds, StartEffect spawns four
 * effects and runs until three of them have no particles left. Any other results stage stops those
 * coroutines and destroys the effects, and a new race also destroys them. TriggerForCapture clears
 * them and fires again with no delay.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// A monobehaviour class which attached to the 'results_screen' prefab in MenuScreen_Results_PipeHybrid
/// triggers particle effects for when the medals are shown. Originally done in the tween timing of
/// the 'results_screen' EZ tweens, but this isn't as flexible.
/// </summary>
public class PipeGUI_Results_ParticleTrigger : MonoBehaviour
{
	private RaceManager m_raceManager = null;
	/// <summary>
	/// Parent of every spawned effect, so one DestroyAllChildren call clears all of them, whichever
	/// coroutine made them.
	/// </summary>
	private GameObject m_deleter = null;

    public GameObject m_effectPrefab1 = null;
    public GameObject m_effectPrefab2 = null;
    public GameObject m_effectPrefab3 = null;
    public GameObject m_streamersPrefab = null;

    private void Start()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if(m_raceManager != null)
		{
			m_raceManager.OnDisplayResults += OnDisplayResults;
			m_raceManager.OnRacePrepared += OnRacePrepared;
		}
		
		m_deleter = new GameObject();
		m_deleter.name = "ParticleDeleter";
		m_deleter.transform.parent = transform;
		m_deleter.transform.localPosition = Vector3.zero;
		m_deleter.transform.localRotation = Quaternion.identity;
		m_deleter.transform.localScale = Vector3.one;
	}
	
	private void OnDestroy()
	{
		if(m_raceManager != null)
		{		
			m_raceManager.OnDisplayResults -= OnDisplayResults;
			m_raceManager.OnRacePrepared -= OnRacePrepared;
		}		
	}

    private void OnDisplayResults(RaceManager.DisplayResults _display)
    {
		if(_display == RaceManager.DisplayResults.Medals)
		{
			// Coroutines can only be started on an active object, so it is switched on first.
			gameObject.active = true;
			StartCoroutine(OnDisplayParticles());
		}
		else
		{
			// Leaving the medals stage ends both the delayed start and any running effect loop
			// before their objects are removed.
			StopAllCoroutines();
            GameObjectUtils.DestroyAllChildren(m_deleter);
		}
	}

    private void OnRacePrepared()
    {
		GameObjectUtils.DestroyAllChildren(m_deleter);
    }

    
	private IEnumerator OnDisplayParticles()
	{
        yield return YieldCache.WaitForSeconds(0.75f);
        FireParticles();
	}

    public void TriggerForCapture()
    {
        StopAllCoroutines();
        GameObjectUtils.DestroyAllChildren(m_deleter);
        FireParticles();
    }

    private void FireParticles()
    {
        StartCoroutine(StartEffect());
    }
    
	protected IEnumerator StartEffect()
	{
		// Wait a frame to temporary allow the object to be enabled to be manipulated.
		yield return null;

        // Get position of medal.
        Vector3 pos = transform.position;

        // Particle effect #1 - the blinking stars.
        float time1 = 0.1f;
        // Effects 1, 2 and 4 appear once timeSpent, in scaled frame time, reaches 0.1 seconds.
        Vector3 pos1 = pos;
        GameObject effectGO1 = null;
        bool firstFrame1 = true;
        bool finished1 = false;

        // Particle effect #2 - the explosion flash.
        float time2 = 0.1f;
        Vector3 pos2 = pos;
        Quaternion rotation2 = Quaternion.Euler(-90f, 0f, 0f);
        // Like effect 3's one-unit shift, effect 2 is moved 12 units lower in z than the medal.
        pos2.z -= 12f;
        GameObject effectGO2 = null;
        bool firstFrame2 = true;
        bool finished2 = false;

        // Particle effect #3 - the stamp sticker star.
        Vector3 pos3 = pos;
        pos3.z -= 1f; // set it forward a bit else it will be below the medal.
        // Effect 3 is spawned before the first frame passes. Like prefab 1, its prefab must carry
        // a ParticleEmitter, because the loop polls that emitter's particle count.
        GameObject effectGO3 = Instantiate(m_effectPrefab3, pos3, Quaternion.identity) as GameObject;
        effectGO3.transform.parent = m_deleter.transform;
        bool firstFrame3 = true;
        bool finished3 = false;

        // Particle effect #4 - the streamers.
        float time4 = 0.1f;
        float endTime4 = 2f;
        Vector3 pos4 = pos;
        Quaternion rotation4 = Quaternion.identity;
        GameObject effectGO4 = null;
        bool finished4 = m_streamersPrefab == null ? true : false;

		float timeSpent = 0.0f;
		// Only effects 1 to 3 hold the loop open. The streamers are removed with everything else
		// after it ends.
		while (!finished1 || !finished2 || !finished3)
		{
			timeSpent += Time.deltaTime;
			// create effects.
            if (timeSpent >= time1 && effectGO1 == null && !finished1)
			{
				effectGO1 = Instantiate(m_effectPrefab1, pos1, Quaternion.identity) as GameObject;
				effectGO1.transform.parent = m_deleter.transform;
			}
            if (timeSpent >= time2 && effectGO2 == null && !finished2)
            {
                effectGO2 = Instantiate(m_effectPrefab2, pos2, rotation2) as GameObject;
                effectGO2.transform.parent = m_deleter.transform;
               
                ParticleSystem particleSystem = effectGO2.GetComponent<ParticleSystem>();
                // Effect 2 is a single burst of 20 particles, emitted by hand on the frame it is
                // created.
                particleSystem.Emit(20);
            }
            if (timeSpent >= time4 && effectGO4 == null && !finished4)
            {
                effectGO4 = Instantiate(m_streamersPrefab, pos4, rotation4) as GameObject;
                effectGO4.transform.parent = m_deleter.transform;
            }
            
			// delete particles when they die.
			if(effectGO1 != null)
			{
				// The count is read only from the frame after an effect was created, so an emitter
				// that has not produced particles yet is not destroyed at once.
				if (firstFrame1 == false)
				{
					ParticleEmitter emitter = effectGO1.GetComponent<ParticleEmitter>();
					if (emitter.particleCount <= 0)
					{
						Destroy(effectGO1);
						finished1 = true;
					}
				}
				if (firstFrame1 == true)
				{
					firstFrame1 = false;
				}
			}
            if (effectGO2 != null)
            {
                if (firstFrame2 == false)
                {
                    ParticleSystem particleSystem = effectGO2.GetComponent<ParticleSystem>();
                    if (particleSystem.particleCount <= 0)
                    {
                        Destroy(effectGO2);
                        finished2 = true;
                    }
                }
                if (firstFrame2 == true)
                {
                    firstFrame2 = false;
                }
            }
			if(effectGO3 != null)
			{
				if (firstFrame3 == false)
				{
					ParticleEmitter emitter = effectGO3.GetComponent<ParticleEmitter>();
					if (emitter.particleCount <= 0)
					{
						Destroy(effectGO3);
						finished3 = true;
					}
				}
				if (firstFrame3 == true)
				{
					firstFrame3 = false;
				}
			}
            if (effectGO4 != null)
            {
                // After 2 seconds the streamer is marked finished. That only stops a new one being
                // made; it does not remove this one.
                if (timeSpent >= endTime4)
                {
                    finished4 = true;
                }
            }

			yield return null;
		}

        // wait a bit and remove all objects.
        yield return YieldCache.WaitForHalfSecond; 
        GameObjectUtils.DestroyAllChildren(m_deleter);
    }
}
