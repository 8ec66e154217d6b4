/*
 * A palette asset that hands out one of its colours at random, or magenta when no colour array is
 * assigned.
 */
using System;
using UnityEngine;

public class ColourPalette : ScriptableObject
{
	#region Public properties
	public Color RandomColour
	{
		get
		{
			if (m_colours == null)
				return new Color(1.0f, 0.0f, 1.0f);

			int colourIndex = UnityEngine.Random.Range(0, m_colours.Length);
			return m_colours[colourIndex];
		}
	}
	#endregion

	#region Public member data
	public Color[] m_colours;
	#endregion
}
