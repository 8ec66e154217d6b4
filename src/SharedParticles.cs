using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One instance of each particle prefab for the whole scene, so every vehicle bursts its debris,
/// sparks and steam through the same emitter. The shared emitters only emit when asked.
/// </summary>
public class SharedParticles : MonoBehaviour
{
	private const string c_name = "__SharedParticles";

	private static SharedParticles s_this;

	private Dictionary<GameObject, ParticleEmitter> m_emitters = new Dictionary<GameObject, ParticleEmitter>();

	public static SharedParticles Get()
	{
		if (s_this == null)
		{
			s_this = new GameObject(c_name).AddComponent<SharedParticles>();
		}
		return s_this;
	}

	/// <summary>
	/// The emitter of this scene's instance of _prefab, made on first use; null for no prefab.
	/// </summary>
	public ParticleEmitter GetEmitter(GameObject _prefab)
	{
		if (_prefab == null)
		{
			return null;
		}

		ParticleEmitter emitter;
		if (!m_emitters.TryGetValue(_prefab, out emitter) || emitter == null)
		{
			GameObject instance = (GameObject)Object.Instantiate(_prefab, Vector3.zero, Quaternion.identity);
			instance.transform.parent = transform;
			emitter = instance.GetComponent<ParticleEmitter>();
			if (emitter != null)
			{
				emitter.emit = false;
			}
			m_emitters[_prefab] = emitter;
		}
		return emitter;
	}

	private void OnDestroy()
	{
		if (s_this == this)
		{
			s_this = null;
		}
	}
}
