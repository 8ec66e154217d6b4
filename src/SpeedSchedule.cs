using UnityEngine;

// The pursuer's speed along each spline it follows (FleePursuer)
public class SpeedSchedule : ScriptableObject
{
	[System.Serializable]
	public class SplineData
	{
		// The spline's GameObject name
		public string m_name;
		// Distance along the spline between the speeds
		public float m_segmentLength;
		// Two or more, each 0..1
		public float[] m_normalisedSpeeds;
	}

	public SplineData[] m_splineData;
}
