// Stand-in for the game-service plug-in's turn-based manager: the object that receives the
// service's answers and the other players' turns and raises them as static events, a frame after
// the request, and within half a second of another program's turn, as the native side does. While
// the player's match waits on a player of another program (on a shared match folder), time
// follows the wall clock, so that the programs keep in step.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameCenterTurnBasedManager : PluginManager<GameCenterTurnBasedManager>
{
	public static event Action<GameCenterTurnBasedMatch> matchFound;
	public static event Action<string> findMatchFailed;
	// a turn taken, the match data saved, the match ended or quit, by this player or another
	public static event Action<GameCenterTurnBasedMatch> matchUpdated;
	public static event Action<string> updateMatchFailed;

	private const float c_pollInterval = 0.5f;
	private float m_nextPoll;
	private bool m_waiting;
	private readonly WallClock m_clock = new WallClock();

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad( gameObject );
	}

	// the service looks for the other programs' changes to the player's matches
	private void LateUpdate()
	{
		if( Time.realtimeSinceStartup >= m_nextPoll )
		{
			m_nextPoll = Time.realtimeSinceStartup + c_pollInterval;
			m_waiting = GameCenterTurnBasedBinding.Poll();
		}
		m_clock.Pace( m_waiting && PlatformHost.MatchFolder != null );
	}

	internal static void OnMatchFound( GameCenterTurnBasedMatch _match ) { if( matchFound != null ) matchFound( _match ); }
	internal static void OnFindMatchFailed( string _error ) { if( findMatchFailed != null ) findMatchFailed( _error ); }
	internal static void OnMatchUpdated( GameCenterTurnBasedMatch _match ) { if( matchUpdated != null ) matchUpdated( _match ); }
	internal static void OnUpdateMatchFailed( string _error ) { if( updateMatchFailed != null ) updateMatchFailed( _error ); }
}
