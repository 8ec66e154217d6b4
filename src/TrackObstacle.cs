/*
 * Runs a breakable obstacle that vehicles drive through. Start spawns the intact, destroyed and
 * effect prefabs as children. The first trigger hit marks the obstacle destroyed and starts a
 * coroutine that swaps the visuals after a short delay. Every hit plays sound and the effect and
 * reports a drag scalar to the vehicle. A race replay event restores the intact state.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Track/Track Obstacle")]
[RequireComponent(typeof(Collider))]
public class TrackObstacle : MonoBehaviour 
{
	private	RaceManager				m_raceManager;
				
	private	GameObject				m_intactVisuals;
	private	GameObject				m_destroyedVisuals;
	private	GameObject				m_transitionEffect;
	private	ParticleSystem			m_particleSystem;
	private bool					m_destroyed = false;

	// Audio
	private AudioPlayer				m_audioPlayer;
	public AudioBank				m_audioBank = null;
	public AudioBank				m_whenDestroyedAudioBank = null;

	public	GameObject				m_intactVisualsPrefab;
	public	GameObject				m_destroyedVisualsPrefab;
	public	GameObject				m_transitionEffectPrefab;
	public	bool					m_moveTransitionEffect;
	public	float					m_intactDragScalar = 60.0f;
	public	float					m_destroyedDragScalar = 60.0f;

	void Awake()
	{
		// An existing AudioPlayer is reused, and one is added only if none is present.
		m_audioPlayer = gameObject.GetComponent<AudioPlayer>();

		if (m_audioPlayer == null)
		{
			m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
		}
	}

	void Start()
	{
		m_intactVisuals = Instantiate( m_intactVisualsPrefab ) as GameObject;
		SetAsChild(m_intactVisuals.transform);
		
		m_destroyedVisuals = Instantiate( m_destroyedVisualsPrefab ) as GameObject;
		SetAsChild(m_destroyedVisuals.transform);
		// The destroyed visuals stay hidden until PlayDestruction or a replay reveals them.
		m_destroyedVisuals.SetActiveRecursively( false );

		m_transitionEffect = Instantiate( m_transitionEffectPrefab ) as GameObject;
		SetAsChild(m_transitionEffect.transform);
		m_transitionEffect.transform.localPosition = Vector3.up;
		m_particleSystem = m_transitionEffect.GetComponent<ParticleSystem>();

		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>( "RaceControl" );

		if (m_raceManager != null)
		{
			// This subscription is removed in OnDestroy. Removing a newly created delegate works
			// because delegates compare equal by target and method.
			m_raceManager.OnRaceReplayEvent += new System.EventHandler(OnReplay);
		}
	}

	void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceReplayEvent -= new System.EventHandler(OnReplay);
		}
	}
	
	void OnReplay(object _sender, System.EventArgs _args)
	{
		// Starting and stopping by name must match, because StopCoroutine with a string only stops
		// coroutines that were started with that string.
		StopCoroutine( "PlayDestruction" );

		m_intactVisuals.SetActiveRecursively( true );
		m_destroyedVisuals.SetActiveRecursively( false );

		m_destroyed = false;
	}

	void SetAsChild(Transform _transform)
	{
		// The prefab's world rotation is reused as its local rotation, so the spawned object turns
		// with the obstacle. It is also centred on the obstacle.
		Quaternion rotation = _transform.rotation;
		_transform.parent = transform;
		_transform.localRotation = rotation;
		_transform.localPosition = Vector3.zero;
	}

	void OnTriggerEnter(Collider collider)
	{
		PhysicsVehicle vehicle = collider.transform.root.GetComponent<PhysicsVehicle>();
	
		if (vehicle != null)
		{
			bool hasVisuals = vehicle.Visuals != null;
			// The scalar is chosen before m_destroyed is set, so the first hit uses the intact
			// drag value and later hits use the destroyed value.
			float dragScalar = m_destroyed ? m_destroyedDragScalar : m_intactDragScalar;
			
			if (m_destroyed == false)
			{
				m_destroyed = true;

				if (hasVisuals && m_audioBank != null)
				{
					m_audioPlayer.PlayRandomClip(m_audioBank, vehicle.Visuals.VolumeScale, 1.0f);
				}

				StartCoroutine( "PlayDestruction" );
			}
			else if (hasVisuals && m_whenDestroyedAudioBank != null)
			{
				m_audioPlayer.PlayRandomClip(m_whenDestroyedAudioBank, vehicle.Visuals.VolumeScale, 1.0f);
			}

			if (m_moveTransitionEffect)
			{
				m_transitionEffect.transform.position = vehicle.Position;
			}

			// The effect plays on every hit, not only the first one.
			m_particleSystem.Play();

			vehicle.OnObstacleHit( this, dragScalar );
		}
	}

	IEnumerator PlayDestruction()
	{
		// This is the same ParticleSystem that is cached in m_particleSystem.
		ParticleSystem destructEmitter = m_transitionEffect.GetComponent<ParticleSystem>();
		destructEmitter.Play();

		// The visuals swap 0.1 seconds after the hit, which lets the effect start first.
		yield return YieldCache.WaitForSeconds( 0.1f );

		m_intactVisuals.SetActiveRecursively( false );
		m_destroyedVisuals.SetActiveRecursively( true );
	}
}
