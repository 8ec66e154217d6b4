/*
 * Adds height offsets along a track parameter t. Each tweak adds a parabolic bump between its
 * start and end. OnReverseTrack mirrors the tweak ranges against the spline's MaxT when the track
 * direction flips.
 */
using UnityEngine;

[AddComponentMenu("Track/Track Lighting Tweak")]
public class TrackLightingTweak : MonoBehaviour 
{
	[System.Serializable]
	public class Tweak
	{
		public float m_startT;
		public float m_endT;
		public float m_height;
	}

	public float HeightAt(float _t)
	{
		float result = 0.0f;

		if (m_tweaks != null)
		{
			for (int i = 0; i < m_tweaks.Length; ++i)
			{
				Tweak tweak = m_tweaks[i];
			
				// The ends add nothing, so they are left out, and with them a tweak whose
				// m_startT equals its m_endT.
				if (_t > tweak.m_startT && _t < tweak.m_endT)
				{
					float halfDuration = (tweak.m_endT - tweak.m_startT) * 0.5f;
					float mid = (tweak.m_endT + tweak.m_startT) * 0.5f;

					// bias runs from -1 at m_startT to 1 at m_endT.
					float bias = (_t - mid) / halfDuration;

					// The bump peaks at m_height at the midpoint and falls to zero at the ends.
					// With start 0, end 4 and t=1, bias is -0.5, so the bump adds 0.75 of the
					// height. Overlapping tweaks add together.
					result += (1.0f - (bias * bias)) * tweak.m_height;
				}
			}
		}
		
		return result;
	}
	
	public void OnReverseTrack()
	{
		if (m_tweaks != null && m_tweaks.Length > 0)
		{
			TrackSpline trackSpline = GetComponent<TrackSpline>();
			
			int numOldTweaks = m_tweaks.Length;
			Tweak[] newTweaks = new Tweak[numOldTweaks];
			
			for (int i = 0; i < numOldTweaks; ++i)
			{
				Tweak oldTweak = m_tweaks[i];

				Tweak newTweak = new Tweak();
				// The range is mirrored and its ends are swapped. With MaxT 10, a range of 2 to 3
				// becomes 7 to 8.
				newTweak.m_startT = trackSpline.MaxT - oldTweak.m_endT;
				newTweak.m_endT = trackSpline.MaxT - oldTweak.m_startT;
				newTweak.m_height = oldTweak.m_height;
				
				// Writing from the back reverses the array, so tweaks that were in ascending order
				// stay ascending after mirroring.
				newTweaks[(numOldTweaks - 1) - i] = newTweak;
			}
			
			m_tweaks = newTweaks;
		}
	}

	public Tweak[] m_tweaks;
}
