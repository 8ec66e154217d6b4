// Stand-in for the game-service plug-in's turn-based manager: the object that receives the
// service's answers and the other players' turns and raises them as static events, a frame after
// the request or the turn, as the native side does.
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

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad( gameObject );
	}

	internal static void OnMatchFound( GameCenterTurnBasedMatch _match ) { if( matchFound != null ) matchFound( _match ); }
	internal static void OnFindMatchFailed( string _error ) { if( findMatchFailed != null ) findMatchFailed( _error ); }
	internal static void OnMatchUpdated( GameCenterTurnBasedMatch _match ) { if( matchUpdated != null ) matchUpdated( _match ); }
	internal static void OnUpdateMatchFailed( string _error ) { if( updateMatchFailed != null ) updateMatchFailed( _error ); }
}
