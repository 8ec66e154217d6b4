// Stand-in for the game engine's AnimationCurve and Keyframe (UnityEngine), written for this project: only the members the scripts use.
using System;

namespace UnityEngine
{
	// Plain fields (the engine has properties of the same names) so the resource loader can fill them.
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float _time, float _value)
		{
			time = _time;
			value = _value;
			inTangent = 0f;
			outTangent = 0f;
		}

		public Keyframe(float _time, float _value, float _inTangent, float _outTangent)
		{
			time = _time;
			value = _value;
			inTangent = _inTangent;
			outTangent = _outTangent;
		}
	}

	// Cubic Hermite between keys using their tangents; clamped to the end keys outside them.
	public class AnimationCurve
	{
		[SerializeField]
		Keyframe[] m_Curve = new Keyframe[0];

		public AnimationCurve()
		{
		}

		public AnimationCurve(params Keyframe[] _keys)
		{
			keys = _keys;
		}

		// A sorted copy, as the engine hands out.
		public Keyframe[] keys
		{
			get { return (Keyframe[])Sorted().Clone(); }
			set
			{
				m_Curve = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(m_Curve, (_a, _b) => _a.time.CompareTo(_b.time));
			}
		}

		public int length { get { return m_Curve == null ? 0 : m_Curve.Length; } }

		public float Evaluate(float _time)
		{
			Keyframe[] k = Sorted();
			if (k.Length == 0)
			{
				return 0f;
			}
			if (_time <= k[0].time)
			{
				return k[0].value;
			}
			int last = k.Length - 1;
			if (_time >= k[last].time)
			{
				return k[last].value;
			}
			int i = 0;
			while (_time >= k[i + 1].time)
			{
				++i;
			}
			Keyframe k0 = k[i];
			Keyframe k1 = k[i + 1];
			float dt = k1.time - k0.time;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				// A stepped key holds its value until the next one.
				return k0.value;
			}
			float s = (_time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		// Keys read from a resource may come unsorted.
		Keyframe[] Sorted()
		{
			if (m_Curve == null)
			{
				m_Curve = new Keyframe[0];
			}
			for (int i = 1; i < m_Curve.Length; ++i)
			{
				if (m_Curve[i].time < m_Curve[i - 1].time)
				{
					Array.Sort(m_Curve, (_a, _b) => _a.time.CompareTo(_b.time));
					break;
				}
			}
			return m_Curve;
		}
	}
}
