using UnityEngine;
using System.Collections.Generic;

public class TrackUtils : TrackUtilsBase
{
	// Signed gap along the track: positive when _b is ahead of _a, negative when behind, taking
	// whichever way round is shorter; NaN when neither reaches the other
	public static float MinDistance(TrackLocation _a, TrackLocation _b)
	{
		float ahead = ForwardDistance(_a, _b);
		float behind = ForwardDistance(_b, _a);

		if (float.IsNaN(behind) || ahead <= behind)
		{
			return ahead;
		}
		return -behind;
	}

	// Shortest distance travelling forward from _from to _to, round loops and through hubs (a
	// hub crossing is its diameter); NaN when there is no forward path
	public static float ForwardDistance(TrackLocation _from, TrackLocation _to)
	{
		float best = float.NaN;

		// Distances to the start of each spline and the entry of each hub, settled nearest first
		Dictionary<Object, float> reached = new Dictionary<Object, float>();
		List<Object> open = new List<Object>();
		Dictionary<Object, float> pending = new Dictionary<Object, float>();

		if (_from.m_spline != null)
		{
			TrackSpline spline = _from.m_spline;
			float fromS = spline.ReParamTtoS(_from.m_t);
			if (_to.m_spline == spline && _to.m_t >= _from.m_t)
			{
				return spline.ReParamTtoS(_to.m_t) - fromS;
			}
			Reach(pending, open, SplineEnd(spline), spline.Length - fromS);
		}
		else if (_from.m_hub != null)
		{
			TrackHub hub = _from.m_hub;
			if (_to.m_hub == hub && _to.m_t >= _from.m_t)
			{
				return _to.m_t - _from.m_t;
			}
			foreach (TrackSpline spline in hub.outgoingSplines)
			{
				Reach(pending, open, spline, 2.0f * hub.Radius - _from.m_t);
			}
		}

		while (open.Count > 0)
		{
			Object nearest = open[0];
			foreach (Object candidate in open)
			{
				if (pending[candidate] < pending[nearest])
				{
					nearest = candidate;
				}
			}
			open.Remove(nearest);
			float distance = pending[nearest];
			reached[nearest] = distance;

			if (!float.IsNaN(best) && distance >= best)
			{
				break;
			}

			TrackSpline spline = nearest as TrackSpline;
			if (spline != null)
			{
				if (_to.m_spline == spline)
				{
					best = Min(best, distance + spline.ReParamTtoS(_to.m_t));
				}
				if (!reached.ContainsKey(SplineEnd(spline)))
				{
					Reach(pending, open, SplineEnd(spline), distance + spline.Length);
				}
			}
			else
			{
				TrackHub hub = (TrackHub)nearest;
				if (_to.m_hub == hub)
				{
					best = Min(best, distance + _to.m_t);
				}
				foreach (TrackSpline next in hub.outgoingSplines)
				{
					if (!reached.ContainsKey(next))
					{
						Reach(pending, open, next, distance + 2.0f * hub.Radius);
					}
				}
			}
		}

		return best;
	}

	// What follows the tail of a spline: its hub, or its own start when it loops
	static Object SplineEnd(TrackSpline _spline)
	{
		return (_spline.HubAtTail != null) ? (Object)_spline.HubAtTail : _spline;
	}

	static void Reach(Dictionary<Object, float> _pending, List<Object> _open, Object _piece, float _distance)
	{
		float known;
		if (!_pending.TryGetValue(_piece, out known))
		{
			_pending[_piece] = _distance;
			_open.Add(_piece);
		}
		else if (_distance < known)
		{
			_pending[_piece] = _distance;
		}
	}

	static float Min(float _a, float _b)
	{
		return float.IsNaN(_a) ? _b : Mathf.Min(_a, _b);
	}

	// Turns every spline and hub in the scene round (splines that have not woken yet too, so it
	// may be called from Awake), then tells every object through OnReverseTrack
	public static void ReverseTrack()
	{
		foreach (TrackSpline spline in Object.FindObjectsOfType<TrackSpline>())
		{
			spline.Reverse();
		}

		foreach (TrackHub hub in Object.FindObjectsOfType<TrackHub>())
		{
			hub.Reverse();
		}

		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			go.SendMessage("OnReverseTrack", SendMessageOptions.DontRequireReceiver);
		}
	}
}
