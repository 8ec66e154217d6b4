using System;
using UnityEngine;

/// <summary>
/// A texture sheet cut into a grid of equal frames, numbered left to right from the top row, with
/// named runs of frames played as animations.
/// </summary>
public class SimpleAtlas : ScriptableObject
{
	[Serializable]
	public class Animation
	{
		public int		m_beginFrame;
		/// <summary>
		/// Exclusive.
		/// </summary>
		public int		m_endFrame;
		/// <summary>
		/// Frames per second.
		/// </summary>
		public float	m_frameRate;
	}

	public int			m_framesX = 1;
	public int			m_framesY = 1;
	public Animation[]	m_animations;

	public Rect GetFrameUVRect(int _frame)
	{
		float width		= 1.0f / m_framesX;
		float height	= 1.0f / m_framesY;
		int column		= _frame % m_framesX;
		int row			= _frame / m_framesX;
		return new Rect(column * width, 1.0f - (row + 1) * height, width, height);
	}
}
