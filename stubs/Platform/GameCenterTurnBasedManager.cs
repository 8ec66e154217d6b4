// Stand-in for the game-service plug-in's turn-based manager: the object that receives the
// service's answers and the other players' turns and raises them as static events, a frame after
// the request or the turn, as the native side does.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameCenterTurnBasedManager : MonoBehaviour
{
	public static event Action<GameCenterTurnBasedMatch> matchFound;
	public static event Action<string> findMatchFailed;
	// a turn taken, the match data saved, the match ended or quit, by this player or another
	public static event Action<GameCenterTurnBasedMatch> matchUpdated;
	public static event Action<string> updateMatchFailed;

	private static GameCenterTurnBasedManager s_instance;
	private readonly Queue<Action> m_answers = new Queue<Action>();

	// an answer is lost when no manager is there to receive it, as a native message to a missing object is
	internal static void Answer( Action _answer )
	{
		if( s_instance != null )
		{
			s_instance.m_answers.Enqueue( _answer );
		}
	}

	private void Awake()
	{
		s_instance = this;
		DontDestroyOnLoad( gameObject );
	}

	private void OnDestroy()
	{
		if( s_instance == this )
		{
			s_instance = null;
		}
	}

	private void Update()
	{
		// answers queued while these run wait for the next frame
		for( int count = m_answers.Count; count > 0; --count )
		{
			m_answers.Dequeue()();
		}
	}

	internal static void OnMatchFound( GameCenterTurnBasedMatch _match ) { if( matchFound != null ) matchFound( _match ); }
	internal static void OnFindMatchFailed( string _error ) { if( findMatchFailed != null ) findMatchFailed( _error ); }
	internal static void OnMatchUpdated( GameCenterTurnBasedMatch _match ) { if( matchUpdated != null ) matchUpdated( _match ); }
	internal static void OnUpdateMatchFailed( string _error ) { if( updateMatchFailed != null ) updateMatchFailed( _error ); }
}
