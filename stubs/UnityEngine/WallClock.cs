// Not the engine's: keeps the simulated time of a program that runs beside others in step with
// the wall clock, from when it starts following it: a program ahead sleeps, one behind runs its
// frames without sleeping until it has caught up; as the engine caps a frame at maximumDeltaTime,
// no more than that is made up.
using System;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
	internal class WallClock
	{
		double m_simTime = -1.0;
		long m_realTime;

		// called each frame: while _follow, time follows the wall clock
		public void Pace( bool _follow )
		{
			if ( !_follow )
			{
				m_simTime = -1.0;
				return;
			}
			if ( m_simTime < 0.0 )
			{
				m_simTime = Time.s_realtime;
				m_realTime = Stopwatch.GetTimestamp();
				return;
			}
			double ahead = ( Time.s_realtime - m_simTime ) - (double)( Stopwatch.GetTimestamp() - m_realTime ) / Stopwatch.Frequency;
			if ( ahead > 0.0 )
			{
				Thread.Sleep( (int)Math.Ceiling( ahead * 1000.0 ) );
			}
			else if ( ahead < -Time.maximumDeltaTime )
			{
				m_realTime += (long)( ( -ahead - Time.maximumDeltaTime ) * Stopwatch.Frequency );
			}
		}
	}
}
