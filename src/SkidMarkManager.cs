using UnityEngine;

/// <summary>
/// A pool of skid marks for the scene. A mark taken with GetFreeSkidMark stays out of the pool
/// until it has ended and faded.
/// </summary>
public class SkidMarkManager : MonoBehaviour
{
	private const string c_name = "__SkidMarkManager";
	private const int c_numSkidMarks = 16;

	private static SkidMarkManager s_this;

	private SkidMark[] m_skidMarks;

	public static SkidMarkManager Get()
	{
		if (s_this == null)
		{
			GameObject go = new GameObject(c_name);
			s_this = go.AddComponent<SkidMarkManager>();
		}
		return s_this;
	}

	/// <summary>
	/// Null when every mark is in use.
	/// </summary>
	public SkidMark GetFreeSkidMark()
	{
		foreach (SkidMark skidMark in m_skidMarks)
		{
			if (skidMark.IsFree)
			{
				skidMark.Take();
				return skidMark;
			}
		}
		return null;
	}

	private void Awake()
	{
		m_skidMarks = new SkidMark[c_numSkidMarks];
		for (int i = 0; i < c_numSkidMarks; ++i)
		{
			m_skidMarks[i] = SkidMark.Create(transform);
		}
	}

	private void OnDestroy()
	{
		if (s_this == this)
		{
			s_this = null;
		}
	}
}
