/*
 * Scrolls two texture layers on a private copy of one material. Start swaps the copy onto child
 * renderers sharing the original. Update advances the main texture offset and the offset part of
 * _MainTex2_ST by their rates each frame.
 */
using UnityEngine;

/// <summary>
/// A monobehaviour class to scroll the texture in a material.
/// </summary>
[AddComponentMenu(@"GUI/PipeGUI/SteamUVScroller")]
public class PipeGUI_SteamUVScroller : MonoBehaviour
{
	private Material m_clonedMaterial = null;
	private Vector2 m_texOffset = new Vector2(0f, 0f);
	private Vector4 m_tex2ST = new Vector4(0f, 0f, 0f, 0f);

	public Material m_material;
	public Vector2 m_scrollRate;
	public Vector2 m_scrollRate2;

	private void Start()
	{
		// Editing a copy leaves the shared material asset unchanged.
		m_clonedMaterial = new Material(m_material);

		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers)
		{
			if (r.sharedMaterial == m_material)
			{
				r.sharedMaterial = m_clonedMaterial;
			}
		}

		m_texOffset = m_clonedMaterial.mainTextureOffset;
		m_tex2ST = m_clonedMaterial.GetVector("_MainTex2_ST");
    }
	
	private void Update()
	{
		float dt = Time.deltaTime;

		// Repeat wraps into 0 to 1: 0.9 plus 0.3 gives 0.2.
		m_texOffset.x = Mathf.Repeat(m_texOffset.x + m_scrollRate.x * dt, 1f);
		m_texOffset.y = Mathf.Repeat(m_texOffset.y + m_scrollRate.y * dt, 1f);
		m_clonedMaterial.mainTextureOffset = m_texOffset;

		m_tex2ST.z = Mathf.Repeat(m_tex2ST.z + m_scrollRate2.x * dt, 1f);
		m_tex2ST.w = Mathf.Repeat(m_tex2ST.w + m_scrollRate2.y * dt, 1f);
		m_clonedMaterial.SetVector("_MainTex2_ST", m_tex2ST);
    }

	private void OnDestroy()
	{
		// The clone is this scroller's own, so it goes with it.
		Destroy(m_clonedMaterial);
	}
}
