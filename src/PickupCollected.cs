/*
 * Spawns a particle-emitter prefab as a child on Awake, then each time a Pickup sends OnCollected
 * it bursts every cached emitter at that pickup's position and collected rotation.
 */
using UnityEngine;

public class PickupCollected : MonoBehaviour
{
	void Awake()
	{
		UnityEngine.Object emittersPrefab = Resources.Load("Prefabs/PickupCollected");
		GameObject go = Instantiate(emittersPrefab) as GameObject;
		
		go.transform.parent = transform;
		go.transform.position = Vector3.zero;
		go.transform.rotation = Quaternion.identity;
		
		// Emitters are gathered once here and reused for every collection.
		m_emitters = go.GetComponentsInChildren<ParticleEmitter>();
	}

	void OnCollected(Pickup _pickup)
	{
		Quaternion rot = _pickup.CollectedRotation;
		Vector3    pos = _pickup.transform.position;
		
		foreach (ParticleEmitter emitter in m_emitters)
		{
			ParticleUtils.Emit (emitter, pos, rot, 0f);
		}
	}
	
	private ParticleEmitter[] m_emitters;
}
