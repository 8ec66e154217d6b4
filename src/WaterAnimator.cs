/*
 * Animates water by cross-fading through a sequence of textures while scrolling their offsets.
 * Start copies m_material once and puts the copy on every MeshRenderer on this object or its
 * children that shares the original, so later changes reach only those renderers; m_material must
 * therefore be set before Start. Update then advances a frame timer, picks the current and next
 * frame, weights each by how far through the frame time has run, tints both weights, and scrolls
 * both frames' offsets by m_scrollRate times the frame's elapsed time.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class WaterAnimator : MonoBehaviour
{
    Material m_cloneMaterial;
    Vector2 m_textureOffset;
    int m_frameIndex;
    float m_frameTime;
    float m_maxFrameTime;
    void Start()
    {
        m_cloneMaterial = new Material(m_material);

        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (var r in renderers)
        {
            if (r.sharedMaterial == m_material)
            {
                r.sharedMaterial = m_cloneMaterial;
            }
        }

        m_textureOffset = new Vector2();
        m_maxFrameTime = 1f / m_frameRate;
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;
        m_frameTime += deltaTime;
        // Whole frames elapsed become a skip count and the remainder carries over: with
        // m_frameRate 10, m_maxFrameTime is 0.1, so an accumulated 0.25 gives frameSkip 2, leaves
        // 0.05, and later gives frameBlend 0.5.
        int frameSkip = Mathf.FloorToInt(m_frameTime / m_maxFrameTime);
        m_frameTime = Mathf.Repeat(m_frameTime, m_maxFrameTime);
        m_frameIndex = MathUtils.Repeat(m_frameIndex + frameSkip, m_frames.Length);
        int nextFrameIndex = MathUtils.Repeat(m_frameIndex + 1, m_frames.Length);
        m_cloneMaterial.SetTexture("_FrameA", m_frames[m_frameIndex]);
        m_cloneMaterial.SetTexture("_FrameB", m_frames[nextFrameIndex]);
        float frameBlend = m_frameTime / m_maxFrameTime;
        float invFrameBlend = (1f - frameBlend);
        Color frameAScale = new Color(invFrameBlend, invFrameBlend, invFrameBlend, invFrameBlend);
        Color frameBScale = new Color(frameBlend, frameBlend, frameBlend, frameBlend);
        m_cloneMaterial.SetColor("_FrameAScale", frameAScale * m_tint);
        m_cloneMaterial.SetColor("_FrameBScale", frameBScale * m_tint);
        m_textureOffset.x = Mathf.Repeat(m_textureOffset.x + m_scrollRate.x * deltaTime, 1f);
        m_textureOffset.y = Mathf.Repeat(m_textureOffset.y + m_scrollRate.y * deltaTime, 1f);
        m_cloneMaterial.SetTextureOffset("_FrameA", m_textureOffset);
        m_cloneMaterial.SetTextureOffset("_FrameB", m_textureOffset);
        m_cloneMaterial.mainTextureOffset = m_textureOffset;
    }

    public Texture2D[] m_frames;
    public Material m_material;
    public Color m_tint;
    public Vector2 m_scrollRate;
    public float m_frameRate;
}
