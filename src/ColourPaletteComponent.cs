/*
 * Lets a scene object expose a random colour from its assigned palette asset.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Colour Palette Component")]
public class ColourPaletteComponent : MonoBehaviour
{
	#region Public properties
	public Color RandomColour { get { return m_colourPalette.RandomColour; } }
	#endregion

	#region Public member data
	public ColourPalette		m_colourPalette;
	#endregion
}
