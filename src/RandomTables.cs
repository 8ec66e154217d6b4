/*
 * Hands out random floats and vectors from four tables of c_tableSize entries. Each table has its
 * own counter, so drawing one kind of value never shifts the sequence of another. All four tables
 * are filled once, in the static constructor.
 */
using UnityEngine;

// Precomputed tables of random values, cycled through. Filled from a fixed seed so runs repeat,
// and kept apart from UnityEngine.Random so reading them does not move its sequence.
public static class RandomTables
{
	private const int c_tableSize = 1024;
	/// <summary>
	/// c_tableSize must stay a power of two so that &amp; c_tableMask wraps each counter: 1024
	/// &amp; 1023 = 0, so entry 1023 is followed by entry 0. The mask also keeps the index in range
	/// after an int counter overflows to negative.
	/// </summary>
	private const int c_tableMask = c_tableSize - 1;
	private const int c_seed = 12345;

	private static readonly float[] s_values = new float[c_tableSize];
	private static readonly Vector3[] s_insideUnitSphere = new Vector3[c_tableSize];
	private static readonly Vector2[] s_insideUnitCircle = new Vector2[c_tableSize];
	private static readonly Vector2[] s_onUnitCircle = new Vector2[c_tableSize];

	private static int s_valueIndex = 0;
	private static int s_insideUnitSphereIndex = 0;
	private static int s_insideUnitCircleIndex = 0;
	private static int s_onUnitCircleIndex = 0;

	static RandomTables()
	{
		System.Random random = new System.Random(c_seed);
		for (int i = 0; i < c_tableSize; ++i)
		{
			s_values[i] = (float)random.NextDouble();

			Vector3 v;
			// Points of the cube that fall outside the sphere are drawn again, which keeps the
			// accepted points evenly spread inside it. The number of draws varies, but the seeded
			// generator fills every table in the same fixed order, so the contents still repeat.
			do
			{
				v = new Vector3(RandomSigned(random), RandomSigned(random), RandomSigned(random));
			}
			while (v.sqrMagnitude > 1.0f);
			s_insideUnitSphere[i] = v;

			Vector2 c;
			do
			{
				c = new Vector2(RandomSigned(random), RandomSigned(random));
			}
			while (c.sqrMagnitude > 1.0f);
			s_insideUnitCircle[i] = c;

			float angle = (float)random.NextDouble() * 2.0f * Mathf.PI;
			s_onUnitCircle[i] = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		}
	}

	private static float RandomSigned(System.Random _random)
	{
		return (float)_random.NextDouble() * 2.0f - 1.0f;
	}

	// In [0, 1).
	public static float Value
	{
		get { return s_values[s_valueIndex++ & c_tableMask]; }
	}

	public static Vector3 InsideUnitSphere
	{
		get { return s_insideUnitSphere[s_insideUnitSphereIndex++ & c_tableMask]; }
	}

	public static Vector2 InsideUnitCircle
	{
		get { return s_insideUnitCircle[s_insideUnitCircleIndex++ & c_tableMask]; }
	}

	public static Vector2 OnUnitCircle
	{
		get { return s_onUnitCircle[s_onUnitCircleIndex++ & c_tableMask]; }
	}
}
