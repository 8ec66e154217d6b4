/*
 * Shows the glowing arrow renderers under this object only while at least one linked grapple point
 * has something grappling it. Start resolves the GrapplePoint components. It also collects every
 * child renderer, inactive ones included, that has a material whose name contains the arrow glow
 * text. Update then toggles those renderers whenever the combined state changes.
 */
using System;
using UnityEngine;

[AddComponentMenu("Graphics/Grapple Mast Arrow")]
public class GrappleMastArrow : MonoBehaviour
{
	#region Monobehaviour functions
	private void Start()
	{
		m_grapplePointComp = m_grapplePoint.GetComponent<GrapplePoint>();
		if (m_extraGrapplePoints != null)
		{
			m_extraGrapplePointComps = new GrapplePoint[m_extraGrapplePoints.Length];
			for (int i = 0; i < m_extraGrapplePoints.Length; i++)
			{
				m_extraGrapplePointComps[i] = m_extraGrapplePoints[i].GetComponent<GrapplePoint>();
			}
		}

		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		int numArrows = 0;
		// Renderers are counted first so the result array can be sized exactly. A renderer with
		// several matching materials is counted once.
		for (int r = 0; r < renderers.Length; ++r)
		{
			Material[] materials = renderers[r].materials;
			for (int m = 0; m < materials.Length; ++m)
			{
				if (materials[m].name.IndexOf("GR_Arrows_Glow") != -1)
				{
					numArrows++;
					break;
				}
			}
		}
		if (numArrows > 0)
		{
			m_renderers = new Renderer[numArrows];
			int i = 0;
			for (int r = 0; r < renderers.Length; ++r)
			{
				Material[] materials = renderers[r].materials;
				for (int m = 0; m < materials.Length; ++m)
				{
					if (materials[m].name.IndexOf("GR_Arrows_Glow") != -1)
					{
						m_renderers[i++] = renderers[r];
						break;
					}
				}
			}
		}
		// m_enabled starts true, so the arrows show until the first Update finds no grappling
		// objects.
		Apply();
	}

	private void Update()
	{
		bool enabled = m_grapplePointComp.NumGrapplingObjects > 0;
		if (m_extraGrapplePointComps != null)
		{
			for (int i = 0; i < m_extraGrapplePointComps.Length; i++)
			{
				enabled |= m_extraGrapplePointComps[i].NumGrapplingObjects > 0;
			}
		}
		// Renderers are touched only when the state flips, not every frame.
		if (enabled != m_enabled)
		{
			m_enabled = enabled;
			Apply();
		}
	}
	#endregion

	#region Private methods
	private void Apply()
	{
		if (m_renderers != null)
		{
			for (int i = 0; i < m_renderers.Length; i++)
			{
				m_renderers[i].enabled = m_enabled;
			}
		}
	}
	#endregion

	#region Public member data
	public GameObject	m_grapplePoint;
	public GameObject[]	m_extraGrapplePoints;
	#endregion

	#region Private member data
	private GrapplePoint		m_grapplePointComp;
	private GrapplePoint[]		m_extraGrapplePointComps;
	private bool				m_enabled = true;
	private Renderer[]			m_renderers;
	#endregion
}
