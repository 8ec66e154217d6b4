// Stand-in for the game-service plug-in's turn-based binding: a plain store of matches kept by the
// service in memory, each between the local player and one other player, whose seat is filled when
// they take their first turn (the host plays them through TurnBasedHost). Requests are answered
// through GameCenterTurnBasedManager's events a frame later, and fail when the player is not
// signed in by then.
using System;
using System.Collections.Generic;

public static class GameCenterTurnBasedBinding
{
	private const string c_notAuthenticated = "The local player is not authenticated";

	// every match, oldest first
	internal static readonly List<GameCenterTurnBasedMatch> s_matches = new List<GameCenterTurnBasedMatch>();
	private static int s_numMatchesMade;

	public static bool isTurnBasedMultiplayerAvailable()
	{
		return true;
	}

	// the local player's latest match that has not ended, else a new one in which the local player
	// takes the first turn
	public static void findMatch()
	{
		GameCenterTurnBasedManager.Answer( () =>
		{
			if( !GameCenterBinding.isPlayerAuthenticated() )
			{
				GameCenterTurnBasedManager.OnFindMatchFailed( c_notAuthenticated );
				return;
			}
			GameCenterTurnBasedMatch match = LatestMatch();
			if( match == null || match.isEnded )
			{
				match = new GameCenterTurnBasedMatch();
				match.matchID = "M" + (++s_numMatchesMade);
				match.participants = new[] { new GameCenterTurnBasedMatch.Participant { playerID = PlatformHost.PlayerID, alias = PlatformHost.PlayerAlias }, new GameCenterTurnBasedMatch.Participant() };
				s_matches.Add( match );
			}
			GameCenterTurnBasedManager.OnMatchFound( match.Copy() );
		} );
	}

	// keeps the data, the turn staying with the local player
	public static void saveCurrentTurn( string _matchID, byte[] _matchData )
	{
		Update( _matchID, true, _match => _match.matchData = _matchData );
	}

	// keeps the data and passes the turn to the next participant
	public static void endTurn( string _matchID, byte[] _matchData )
	{
		Update( _matchID, true, _match =>
		{
			_match.matchData = _matchData;
			_match.currentParticipant = ( _match.currentParticipant + 1 ) % _match.participants.Length;
		} );
	}

	public static void endMatch( string _matchID, byte[] _matchData )
	{
		Update( _matchID, true, _match =>
		{
			_match.matchData = _matchData;
			_match.isEnded = true;
		} );
	}

	// in turn or out of it; with only the other player left, the match ends
	public static void quitMatch( string _matchID )
	{
		Update( _matchID, false, _match => _match.isEnded = true );
	}

	// the match is forgotten at once
	public static void removeMatch( string _matchID )
	{
		s_matches.Remove( Find(_matchID) );
	}

	internal static GameCenterTurnBasedMatch LatestMatch()
	{
		for( int i = s_matches.Count - 1; i >= 0; --i )
		{
			foreach( GameCenterTurnBasedMatch.Participant participant in s_matches[i].participants )
			{
				if( participant.playerID == PlatformHost.PlayerID )
				{
					return s_matches[i];
				}
			}
		}
		return null;
	}

	internal static bool IsLocalPlayersTurn( GameCenterTurnBasedMatch _match )
	{
		return _match.participants[_match.currentParticipant].playerID == PlatformHost.PlayerID;
	}

	internal static void Reset()
	{
		s_matches.Clear();
		s_numMatchesMade = 0;
	}

	private static GameCenterTurnBasedMatch Find( string _matchID )
	{
		return s_matches.Find( _match => _match.matchID == _matchID );
	}

	private static void Update( string _matchID, bool _inTurn, Action<GameCenterTurnBasedMatch> _change )
	{
		GameCenterTurnBasedManager.Answer( () =>
		{
			GameCenterTurnBasedMatch match = Find( _matchID );
			string error = null;
			if( !GameCenterBinding.isPlayerAuthenticated() )
			{
				error = c_notAuthenticated;
			}
			else if( match == null || match.isEnded )
			{
				error = "The match is not in progress";
			}
			else if( _inTurn && !IsLocalPlayersTurn(match) )
			{
				error = "It is not the local player's turn";
			}
			if( error != null )
			{
				GameCenterTurnBasedManager.OnUpdateMatchFailed( error );
				return;
			}

			_change( match );
			GameCenterTurnBasedManager.OnMatchUpdated( match.Copy() );
			if( !match.isEnded && !IsLocalPlayersTurn(match) )
			{
				TurnBasedHost.OnTurnPassed( match );
			}
		} );
	}
}
