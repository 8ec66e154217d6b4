/*
 * Plays atlas animations on a sibling LineMeshBase by stepping its horizontal UV rect through a
 * range of atlas frames on a repeating Invoke timer. SetAtlas must come before PlayAnimation. The
 * timer runs only while the renderer is visible. Becoming invisible cancels the timer but keeps
 * the animation and frame, so playback resumes from the same frame when the object reappears.
 */
using UnityEngine;

[RequireComponent(typeof(LineMeshBase))]
[AddComponentMenu("Graphics/Line Mesh Animator")]
public class LineMeshAnimator : MonoBehaviour
{
	private const string c_nextFrame = "NextFrame";

	private LineMeshBase m_lineMeshBase;
	private SimpleAtlas	m_atlas;
	private int			m_animationIndex;
	private int			m_frameIndex;
	private bool		m_isPlaying;

	void Awake()
	{
		m_lineMeshBase = GetComponent<LineMeshBase>();
	}

	private void NextFrame()
	{
		SimpleAtlas.Animation anim = m_atlas.m_animations[m_animationIndex];
		// The end frame is exclusive. Begin 4 and end 8 give four entries, so m_frameIndex cycles
		// 0 to 3 and shows atlas frames 4 to 7.
		int numEntries = anim.m_endFrame - anim.m_beginFrame;

		m_frameIndex = (m_frameIndex + 1) % numEntries;

		m_lineMeshBase.SetUVRectHorizontal(m_atlas.GetFrameUVRect(m_frameIndex + anim.m_beginFrame));
	}

	public void SetAtlas(SimpleAtlas _atlas)
	{
		StopAnimation();
		m_atlas = _atlas;
	}

	public void PlayAnimation(int _animationIndex)
	{
		m_animationIndex = _animationIndex;
		m_frameIndex = 0;
		m_isPlaying = true;

		SimpleAtlas.Animation anim = m_atlas.m_animations[m_animationIndex];

		m_lineMeshBase.SetUVRectHorizontal(m_atlas.GetFrameUVRect(anim.m_beginFrame));

		// The timer only runs while the object is visible; OnBecameVisible restarts it. A timer
		// left from an animation already playing is cancelled first.
		if (renderer.isVisible)
		{
			// The interval is one frame's duration, so a frame rate of 20 gives 0.05 s.
			float timeInterval = 1.0f / m_atlas.m_animations[m_animationIndex].m_frameRate;
			CancelInvoke(c_nextFrame);
			InvokeRepeating(c_nextFrame, timeInterval, timeInterval);
		}
	}

	public void StopAnimation()
	{
		// This cancels every Invoke on this component, not only NextFrame.
		CancelInvoke();

		m_animationIndex= -1;
		m_frameIndex	= -1;
		m_isPlaying		= false;
	}

	void OnBecameVisible()
	{
		// Restarts the timer for an animation that was started or paused while hidden, continuing
		// from the current frame.
		if (m_isPlaying)
		{
			float timeInterval = 1.0f / m_atlas.m_animations[m_animationIndex].m_frameRate;
			InvokeRepeating(c_nextFrame, timeInterval, timeInterval);
		}
	}

	void OnBecameInvisible()
	{
		CancelInvoke();
	}
}
