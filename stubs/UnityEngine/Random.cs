// Stand-in for the game engine's Random (UnityEngine), written for this project: only the members the scripts use.
// Deterministic: it starts from a fixed seed, so runs repeat; setting seed restarts the sequence.

namespace UnityEngine
{
	public static class Random
	{
		const int c_defaultSeed = 12345;

		static int s_seed = c_defaultSeed;
		static System.Random s_generator = new System.Random(c_defaultSeed);

		public static int seed
		{
			get { return s_seed; }
			set
			{
				s_seed = value;
				s_generator = new System.Random(value);
			}
		}

		// 0 to 1, both included.
		public static float value
		{
			get { return s_generator.Next(0, 16777217) / 16777216f; }
		}

		// _min to _max, both included.
		public static float Range(float _min, float _max)
		{
			return _min + (_max - _min) * value;
		}

		// _min included, _max excluded; _min when they are equal.
		public static int Range(int _min, int _max)
		{
			if (_max > _min)
			{
				return _min + s_generator.Next(_max - _min);
			}
			if (_max < _min)
			{
				return _min - s_generator.Next(_min - _max);
			}
			return _min;
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
					if (v.sqrMagnitude <= 1f)
					{
						return v;
					}
				}
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 v = new Vector2(value * 2f - 1f, value * 2f - 1f);
					if (v.sqrMagnitude <= 1f)
					{
						return v;
					}
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = insideUnitSphere;
					float sqr = v.sqrMagnitude;
					if (sqr > 1E-04f)
					{
						return v / Mathf.Sqrt(sqr);
					}
				}
			}
		}
	}
}
