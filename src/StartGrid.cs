using UnityEngine;

/// <summary>
/// The grid on the finish line's object: slots two abreast behind the line, slot 0 at the front
/// on the left, a lone car on the centre line. Each car launches toward the line's centre.
/// </summary>
[AddComponentMenu("Gameplay/Start Grid")]
public class StartGrid : MonoBehaviour
{
	// Back from the line to the front row, and between rows, along the track
	public float m_firstRowDistance = 3.0f;
	public float m_rowSpacing = 5.0f;
	// Each column's place across the track, as a fraction of the half-width
	public float m_columnProp = 0.4f;
	public float m_launchSpeed = 0.0f;

	public void GetLaunchTransform(int _slot, int _numSlots, out Vector3 _position, out Quaternion _rotation, out float _speed)
	{
		Vector3 convergePosition;
		Quaternion convergeRotation;
		GetLaunchTransform(_slot, _numSlots, out _position, out _rotation, out convergePosition, out convergeRotation, out _speed);
	}

	public void GetLaunchTransform(int _slot, int _numSlots, out Vector3 _position, out Quaternion _rotation, out Vector3 _convergePosition, out Quaternion _convergeRotation, out float _targetSpeed)
	{
		TrackSpline spline = TrackSpline.FindClosestToPoint(transform.position);
		float lineS = spline.ReParamTtoS(spline.ClosestTTo(transform.position));

		float s = lineS - m_firstRowDistance - (_slot / 2) * m_rowSpacing;
		if (s < 0.0f && spline.HubAtHead == null)
		{
			// Round a looping spline's start
			s += spline.Length;
		}
		float widthProp = (_numSlots == 1) ? 0.0f : ((_slot % 2 == 0) ? -m_columnProp : m_columnProp);

		_position = SurfacePoint(spline, s, widthProp, out _rotation);
		_convergePosition = SurfacePoint(spline, lineS, 0.0f, out _convergeRotation);
		_targetSpeed = m_launchSpeed;
	}

	// Where a car rides over the track at arc length _s and _widthProp across
	static Vector3 SurfacePoint(TrackSpline _spline, float _s, float _widthProp, out Quaternion _rotation)
	{
		float t = _spline.ReParamStoT(_s);
		Vector3 point, tangent, normal;
		float width;
		_spline.InfoAtT(t, out point, out tangent, out normal, out width);
		Vector3 up = _spline.UpAtT(t);

		_rotation = Quaternion.LookRotation(tangent, up);
		return point + normal * (_widthProp * width) + up * (_spline.HeightAt(t, _widthProp) + PhysicsVehicle.c_rideHeight);
	}
}
