using UnityEngine;

/// <summary>
/// Combines the static meshes under the scene's render settings object into batches, once,
/// after the race's objects have been placed.
/// </summary>
[AddComponentMenu("Graphics/Mesh Batcher")]
public class MeshBatcher : MonoBehaviour
{
	private bool m_batched;

	public void Batch()
	{
		if (!m_batched)
		{
			StaticBatchingUtility.Combine(gameObject);
			m_batched = true;
		}
	}
}
