/*
 * Gives each lightmapped child MeshRenderer material copies keyed by source material and lightmap
 * index. Renderers that share both share one copy, while those on different lightmaps get separate
 * copies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Graphics/Lightmap Batching Helper")]
public class LightmapBatchingHelper : MonoBehaviour
{
	/// <summary>
	/// Pairs a source material with a lightmap index, and KeyComparer compares both fields.
	/// </summary>
	private struct Key
	{
		public Material	m_srcMaterial;
		public int		m_lightmapIndex;
	}

	private class KeyComparer : IEqualityComparer<Key>
	{
		public bool Equals(Key _lhs, Key _rhs)
		{
			return	_lhs.m_lightmapIndex == _rhs.m_lightmapIndex &&
					_lhs.m_srcMaterial == _rhs.m_srcMaterial;
		}

		public int GetHashCode(Key _key)
		{
			return _key.m_lightmapIndex.GetHashCode() ^ _key.m_srcMaterial.GetHashCode();
		}
	}
		
	void Start ()
	{
		var materialMap			= new Dictionary<Key, Material>(new KeyComparer());

		MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer r in renderers)
		{
			// A negative lightmap index means the renderer is not lightmapped, so its materials
			// stay as they are.
			if (r.lightmapIndex < 0)
			{
				continue;
			}

			// sharedMaterials returns a copy of the array, so the edited array is assigned back
			// after the loop.
			Material[] materials = r.sharedMaterials;

			for (int it = 0; it < materials.Length; ++it)
			{
				Key key;	
				key.m_srcMaterial	= materials[it];
				key.m_lightmapIndex	= r.lightmapIndex;

				if (!materialMap.ContainsKey(key))
				{
					materialMap[key] = new Material(key.m_srcMaterial);
				}

				materials[it] = materialMap[key];
			}

			r.sharedMaterials = materials;
		}
	}
}
