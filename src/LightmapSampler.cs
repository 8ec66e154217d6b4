/*
 * Lets a moving object pick up baked track lighting. Start gives each child renderer's
 * lightmap-capable materials a private clone, one per distinct source material, and caches the far
 * texture of each scene lightmap. On each update the caller passes either a track spline position
 * or the hub the object is over. The matching Update method builds two rows of an affine map from
 * world position to lightmap UV and samples a coarse colour. It then pushes the rows to every
 * clone, setting the lightmap texture only when the index changes. UpdateObjectSpaceParams
 * separately feeds light, camera and half vectors in the renderer's local space.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Graphics/Lightmap Sampler")]
public class LightmapSampler : MonoBehaviour
{
	const string	p_lightmap							= "_Lightmap";
	const string	p_lmMatR1							= "p_lmMatR1";
	const string	p_lmMatR2							= "p_lmMatR2";
	const string	p_lightDirOS						= "p_lightDirOS";
	const string	p_camPosOS							= "p_camPosOS";
	const string	p_halfVecOS							= "p_halfVecOS";

	/// <summary>
	/// These are the rows of the world-to-lightmap-UV map: dot(row.xyz, position) + row.w gives u
	/// for m_row1 and v for m_row2.
	/// </summary>
	private Vector4					m_row1;
	private Vector4					m_row2;
	private Transform				m_transform;
	private Transform				m_rendererTransform;
	private Material[]				m_materials;
	private Texture2D[]				m_lightmapTextures;
	/// <summary>
	/// -1 matches no real index, so the first valid lighting always uploads its texture.
	/// </summary>
	private int						m_currentLightmapIndex	= -1;
	/// <summary>
	/// This stays white until lighting with coarse samples is met.
	/// </summary>
	private Color					m_coarseLighting;

	private struct MaterialPair
	{
		public Material original;
		public Material clone;

		public MaterialPair(Material original, Material clone)
		{
			this.original	= original;
			this.clone		= clone;
		}
	}

	void Awake()
	{
		m_transform		= transform;
		m_coarseLighting = new Color(1.0f,1.0f,1.0f,1.0f);
	}

	void Start()
	{
		// I can't store the type in a list and call GetComponentsInChildren with a list. (ho-hum)
		// so I have to add them in a bunch to a list and then go through it later...
		List<Renderer> renderers		= new List<Renderer>();
		renderers.AddRange(	GetComponentsInChildren<ClothRenderer>());
		renderers.AddRange(	GetComponentsInChildren<MeshRenderer>());
		renderers.AddRange(	GetComponentsInChildren<SkinnedMeshRenderer>());

		List<MaterialPair> clones = new List<MaterialPair>();

		int numRenderers = 0;

		foreach (Renderer renderer in renderers)
		{
			Material[] materials = renderer.sharedMaterials;

			bool hasLightmapMaterial = false;

			for (int it = 0; it != materials.Length; ++it)
			{
				Material material = materials[it];
				// An empty material slot is left as it is.
				if (material != null && material.HasProperty(p_lightmap))
				{
					Material clone = null;

					// A linear search keeps one clone per source material, so renderers that
					// shared a material also share its clone.
					foreach (MaterialPair pair in clones)
					{
						if (material == pair.original)
						{
							clone = pair.clone;
							break;
						}
					}

					if (clone == null)
					{
						clone = new Material(material);
						clones.Add(new MaterialPair(material, clone));
					}

					materials[it] = clone;
					hasLightmapMaterial = true;
				}
			}

			if (hasLightmapMaterial)
			{
				m_rendererTransform = renderer.transform;
				renderer.sharedMaterials = materials;
				++numRenderers;
			}
		}

		// Don't transform if multiple renderers (for now)
		if (numRenderers > 1)
		{
			m_rendererTransform = null;
		}

		m_materials = new Material[clones.Count];
		int matIt = 0;
		foreach (MaterialPair pair in clones)
		{
			m_materials[matIt++] = pair.clone;
		}

		LightmapData[] lightmaps = LightmapSettings.lightmaps;
		m_lightmapTextures = new Texture2D[lightmaps.Length];

		for (int it = 0; it < m_lightmapTextures.Length; ++it)
		{
			// This array is indexed like LightmapSettings.lightmaps, so a lighting's lightmapIndex
			// picks its texture directly.
			m_lightmapTextures[it] = lightmaps[it].lightmapFar;
		}
	}

	public void UpdateObjectSpaceParams()
	{
		Transform cameraTransform = MainCamera.Transform;
		// This does nothing unless exactly one renderer had a lightmap material, because Start
		// leaves m_rendererTransform null otherwise.
		if (cameraTransform == null || m_rendererTransform == null)
		{
			return;
		}

		RenderSettings renderSettings = RenderSettings.Get;

		Vector3 objectSpaceLightDir = m_rendererTransform.InverseTransformDirection(renderSettings.HighlightDirection);
		// The w component carries DoubleLightmapScale alongside the local light direction.
		Vector4 lightDirOS = new Vector4(objectSpaceLightDir.x, objectSpaceLightDir.y, objectSpaceLightDir.z, renderSettings.DoubleLightmapScale);

		Vector3 objSpaceCamVec	= (m_rendererTransform.InverseTransformPoint(MainCamera.Transform.position));
		// This is the half vector between the direction to the camera and the reversed light
		// direction, both in the renderer's local space.
		Vector3 halfVecOS		= (objSpaceCamVec.normalized - objectSpaceLightDir).normalized;

		for (int it = 0; it != m_materials.Length; ++it)
		{
			Material mat = m_materials[it];

			mat.SetVector(p_lightDirOS, lightDirOS);
			mat.SetVector(p_camPosOS, objSpaceCamVec);
			mat.SetVector(p_halfVecOS, halfVecOS);
		}
	}

	public void UpdateForTrackSpline(TrackSpline _trackSpline, float _t)
	{
		Vector3 point;
		Vector3 tangent;
		Vector3 normal;
		float width;

		// The tangent is normalised here, but the normal and width are passed on as the spline
		// returns them.
		_trackSpline.InfoAtT(_t, out point, out tangent, out normal, out width);
		tangent.Normalize();

		UpdateForTrackSpline(_trackSpline, _t, point, normal, tangent, width);
	}

	public void UpdateForTrackSpline(TrackSpline _trackSpline, float _t, Vector3 _point, Vector3 _normal, Vector3 _tangent, float _width)
	{
		TrackLighting lighting = _trackSpline.Lighting;
		if (lighting == null)
		{
			return;
		}

		Vector4 	trackUVScaleOffset	= lighting.trackUVScaleOffset;
		Vector4 	lightmapTilingOffset= lighting.lightmapTilingOffset;

		// Padding is added at both ends of the length and before the distance. For example, length
		// 100, padding 5 and arc distance 50 give 55 / 110 = 0.5.
		float		splineLength		= _trackSpline.Length + 2.0f * lighting.m_lightmapPadding;
		float		distance			= _trackSpline.ReParamTtoS(_t) + lighting.m_lightmapPadding;
		float		lengthRecip			= 1.0f / splineLength;
		float		distanceV			= distance * lengthRecip;

		// Reversed lighting flips v and both axes, so the rows built below read the lightmap in
		// its own direction.
		if (lighting.Reversed)
		{
			distanceV	= 1.0f - distanceV;
			_normal		= -_normal;
			_tangent	= -_tangent;
		}

		Vector3 relPos = m_transform.position - _point;

		// This is the distance across the track divided by width. The centre line gives ru = 0.5
		// and a point _width along the normal gives ru = 1; ru is clamped to 0–1 for the coarse
		// sample.
		float u = Vector3.Dot(relPos, _normal) / _width;

		float ru = Mathf.Clamp01(u * 0.5f + 0.5f);
		float rv = Mathf.Clamp01(distanceV);

		if (lighting.HasCoarseSamples)
		{
			m_coarseLighting = lighting.CoarseSample(ru, rv);
		}

		int lightmapIndex = lighting.lightmapIndex;

		// A negative lightmap index means the lighting has no baked lightmap.
		if (m_lightmapTextures != null && lightmapIndex >= 0 && lightmapIndex < m_lightmapTextures.Length)
		{
			// Row 1 expands to ((0.5 × dot(normal, pos − point) / width + 0.5) × track scale +
			// track offset) × tiling + tiling offset. That is the unclamped ru carried through
			// both transforms as a linear function of pos.
			float scale = (0.5f / _width) * trackUVScaleOffset.x * lightmapTilingOffset.x;
			float offset = (0.5f * trackUVScaleOffset.x + trackUVScaleOffset.z) * lightmapTilingOffset.x + lightmapTilingOffset.z;

			m_row1.x = _normal.x * scale;
			m_row1.y = _normal.y * scale;
			m_row1.z = _normal.z * scale;
			m_row1.w = offset - scale * Vector3.Dot(_normal, _point);

			// Row 2 takes v as distanceV plus the distance along the tangent divided by
			// splineLength, then applies the same two scale-and-offset steps. It is linearised at
			// the sampled point.
			scale = lengthRecip * trackUVScaleOffset.y * lightmapTilingOffset.y;
			offset = (distanceV * trackUVScaleOffset.y + trackUVScaleOffset.w) * lightmapTilingOffset.y + lightmapTilingOffset.w;

			m_row2.x = _tangent.x * scale;
			m_row2.y = _tangent.y * scale;
			m_row2.z = _tangent.z * scale;
			m_row2.w = offset - scale * Vector3.Dot(_tangent, _point);

			if (lightmapIndex != m_currentLightmapIndex)
			{
				m_currentLightmapIndex = lightmapIndex;
				UpdateLightmapTexture(m_lightmapTextures[lightmapIndex]);
			}

			UpdateLightmapMatrix();
		}
	}

	public void UpdateForTrackHub(TrackHub _trackHub)
	{
		TrackLighting lighting = _trackHub.Lighting;
		if (lighting == null)
		{
			return;
		}

		Transform trackTransform = _trackHub.transform;

		Vector4 trackUVScaleOffset	= lighting.trackUVScaleOffset;
		Vector4 lightmapTilingOffset = lighting.lightmapTilingOffset;

		// Hub UVs come from the object's position in the hub's local space: local x gives u and
		// local z gives v.
		Vector3 trackPosSpacePos = trackTransform.InverseTransformPoint(m_transform.position);
		float trackU = Mathf.Clamp01(trackPosSpacePos.x * trackUVScaleOffset.x + trackUVScaleOffset.z);
		float trackV = Mathf.Clamp01(trackPosSpacePos.z * trackUVScaleOffset.y + trackUVScaleOffset.w);

		if (lighting.HasCoarseSamples)
		{
			m_coarseLighting = lighting.CoarseSample(trackU, trackV);
		}

		int lightmapIndex = lighting.lightmapIndex;

		if (m_lightmapTextures != null && lightmapIndex >= 0 && lightmapIndex < m_lightmapTextures.Length)
		{
			// The rows measure distance along the hub's world right and forward axes from its
			// position, scaled by the track and tiling factors, plus the combined offsets.
			Vector3 trackVectorRight = _trackHub.transform.right;
			float matrixEntry = trackUVScaleOffset.x * lightmapTilingOffset.x;

			m_row1.x = trackVectorRight.x * matrixEntry;
			m_row1.y = trackVectorRight.y * matrixEntry;
			m_row1.z = trackVectorRight.z * matrixEntry;
			m_row1.w = (trackUVScaleOffset.z * lightmapTilingOffset.x + lightmapTilingOffset.z) - matrixEntry * Vector3.Dot(trackVectorRight, _trackHub.transform.position);

			Vector3 trackVectorForward = _trackHub.transform.forward;
			matrixEntry = trackUVScaleOffset.y * lightmapTilingOffset.y;

			m_row2.x = trackVectorForward.x * matrixEntry;
			m_row2.y = trackVectorForward.y * matrixEntry;
			m_row2.z = trackVectorForward.z * matrixEntry;
			m_row2.w = (trackUVScaleOffset.w * lightmapTilingOffset.y + lightmapTilingOffset.w) - matrixEntry * Vector3.Dot(trackVectorForward, _trackHub.transform.position);

			if (lightmapIndex != m_currentLightmapIndex)
			{
				m_currentLightmapIndex = lightmapIndex;
				UpdateLightmapTexture(m_lightmapTextures[lightmapIndex]);
			}

			UpdateLightmapMatrix();
		}
	}

	private void UpdateLightmapMatrix()
	{
		// Pushes the current rows to every clone after each track update that found a valid
		// lightmap.
		foreach(Material mat in m_materials)
		{
			mat.SetVector(p_lmMatR1, m_row1);
			mat.SetVector(p_lmMatR2, m_row2);
		}
	}

	private void UpdateLightmapTexture(Texture lightmap)
	{
		foreach(Material mat in m_materials)
		{
			mat.SetTexture(p_lightmap, lightmap);
		}
	}

	/// <summary>
	/// Returns the last coarse colour sampled, or white if none has been sampled.
	/// </summary>
	public Color CoarseLighting
	{
		get { return m_coarseLighting; }
	}
}
