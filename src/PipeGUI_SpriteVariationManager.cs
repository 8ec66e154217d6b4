using UnityEngine;

/// <summary>
/// A monobehaviour class which triggers variants for animations of PackedSprites held within PipeGUI_SpriteVariation objects.
/// </summary>
public class PipeGUI_SpriteVariationManager : MonoBehaviour
{
    private PipeGUI_SpriteVariation[] m_sprites = null;
    private int m_animIndex = 0;

    private void Start()
    {
        m_sprites = GetComponentsInChildren<PipeGUI_SpriteVariation>();
    }

    /// <summary>
    /// Advances every child sprite to the next variant together; each wraps the index by its own
    /// animation count.
    /// </summary>
    public void SelectNewVariant()
    {
        // Incremented first, so the first call selects index 1.
        ++m_animIndex;

        if (m_sprites != null)
        {
            foreach (PipeGUI_SpriteVariation sprite in m_sprites)
            {
                sprite.SetAnimIndex(m_animIndex);
            }
        }
    }
}
