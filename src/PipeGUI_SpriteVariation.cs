using UnityEngine;

/// <summary>
/// A monobehaviour class which stores the available variants (i.e. anim indicies) on a PackedSprite.
/// </summary>
public class PipeGUI_SpriteVariation : MonoBehaviour
{
    private PackedSprite m_sprite = null;
    private int m_lastIndex = 0;

    private void Start()
    {
        m_sprite = GetComponent<PackedSprite>();
    }

    /// <summary>
    /// The index is wrapped by the animation count, so any non-negative index picks a valid
    /// animation; 5 with 3 animations plays 2.
    /// </summary>
    public void SetAnimIndex(int _index)
    {
        m_lastIndex = _index;

        if (m_sprite != null)
        {
            int totalAnims = m_sprite.animations.Length;
            int animIndex = _index % totalAnims;
            m_sprite.PlayAnim(animIndex);
            // Also set as the default so the sprite reverts to this variant rather than the
            // original one.
            m_sprite.defaultAnim = animIndex;
        }
    }

    /// <summary>
    /// Replays the remembered variant when the object is shown again.
    /// </summary>
    private void OnEnable()
    {
        // this allows the sprite to be shown in the active anim type for when shown again.
        SetAnimIndex(m_lastIndex);
    }
}
