/*
 * Names a point on the track, either a t along a spline or a t within one sector of a hub. At most
 * one of the two references is set by each constructor.
 */
using UnityEngine;

public struct TrackLocation 
{
	public TrackLocation(TrackSpline _spline, float _t)
	{
		m_spline = _spline;
		m_hub = null;
		m_t = _t;
		// A spline has no sectors, so sector is 0.
		m_sector = 0;
	}

	public TrackLocation(TrackHub _hub, float _t, int _sector)
	{
		m_spline = null;
		m_hub = _hub;
		m_t = _t;
		m_sector = _sector;
	}

	public override string ToString()
	{
		string result;

		if(m_spline != null)
		{
			result = string.Format("{0} t={1}", m_spline.name, m_t);
		}
		else if(m_hub != null)
		{
			result = string.Format("{0} t={1} sector={2}", m_hub.name, m_t, m_sector);
		}
		else
		{
			result = "Nowhere";
		}
		
		return result;
	}

	public TrackSpline 	m_spline;
	public TrackHub 	m_hub;
	public float 		m_t;
	public int 			m_sector;
}
