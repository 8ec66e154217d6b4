/*
 * Stores a row-major grid of baked colour samples for a track piece and reads it back with
 * bilinear filtering. CoarseSample maps u and v in 0 to 1 onto the grid and blends the four
 * surrounding samples. The blended alpha then scales the colour. A reversed flag is kept alongside
 * the samples and is flipped by OnReverseTrack.
 */
using UnityEngine;

[AddComponentMenu("Track/Track Lighting")]
public class TrackLighting : MonoBehaviour
{
	public bool HasCoarseSamples { get { return m_coarseSamples != null && m_coarseSamples.Length > 0; } }
	
	public Color32 GetCoarseSample(int _x, int _y)
	{
		// The index is x plus y times the row width. This is the layout that CoarseSample also
		// reads.
		return m_coarseSamples[_x + (_y * m_numCoarseSamplesX)];
	}

	public void SetCoarseSample(int _x, int _y, Color32 _colour)
	{
		m_coarseSamples[_x + (_y * m_numCoarseSamplesX)] = _colour;
	}

	public Color CoarseSample(float _u, float _v)
	{
		float maxUIndex = (float)(m_numCoarseSamplesX - 1);
		float maxVIndex = (float)(m_numCoarseSamplesY - 1);
		float uRealIndex = _u * maxUIndex;
		float vRealIndex = _v * maxVIndex;

		int maxBilinearXIndex = m_numCoarseSamplesX - 2;
		int maxBilinearYIndex = m_numCoarseSamplesY - 2;

		// Clamping the lower cell to width minus two keeps x1 on the grid. For example, on a
		// 5-wide grid u=1 gives uRealIndex 4, so x0 is 3 and xLerp is 1, which means the sample is
		// taken purely from the last column.
		int x0 = MathUtils.Clamp((int)uRealIndex, 0, maxBilinearXIndex);
		int y0 = MathUtils.Clamp((int)vRealIndex, 0, maxBilinearYIndex);

		int x1 = x0 + 1;
		int y1 = y0 + 1;

		float xLerp = Mathf.Clamp01(uRealIndex - x0);
		float yLerp = Mathf.Clamp01(vRealIndex - y0);
		
		int y0Offset = y0 * m_numCoarseSamplesX;
		int y1Offset = y1 * m_numCoarseSamplesX;

		Color c00 = m_coarseSamples[x0 + y0Offset]; // (0,0)
		Color c10 = m_coarseSamples[x1 + y0Offset];	// (1,0)
		Color c01 = m_coarseSamples[x0 + y1Offset]; // (0,1)
		Color c11 = m_coarseSamples[x1 + y1Offset];	// (1,1)
		
		Color ci0 = ColourUtils.LerpNoClamp(c00, c10, xLerp);
		Color ci1 = ColourUtils.LerpNoClamp(c01, c11, xLerp);
		Color cii = ColourUtils.LerpNoClamp(ci0, ci1, yLerp);

		// Alpha works as a brightness multiplier up to 4. An alpha byte of 128 becomes about 0.5,
		// which doubles rgb. The output alpha is fixed at 1.
		float bakeBoost = cii.a * 4.0f;
		Color result;
		result.r = cii.r * bakeBoost;
		result.g = cii.g * bakeBoost;
		result.b = cii.b * bakeBoost;
		result.a = 1.0f;
		
		return result;
	}
	
	public void OnReverseTrack() { m_reversed = !m_reversed; }
	public bool Reversed { get { return m_reversed; } }

	private bool m_reversed;

	public Color32[] m_coarseSamples;
	public int m_numCoarseSamplesX;
	public int m_numCoarseSamplesY;

	public int lightmapIndex;
	public Vector4 lightmapTilingOffset;
	public Vector4 trackUVScaleOffset;
	public float m_lightmapPadding;
}
