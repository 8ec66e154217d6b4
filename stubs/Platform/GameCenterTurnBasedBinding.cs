// Stand-in for the game-service plug-in's turn-based binding: the service's matches are files in a
// folder (PlatformHost.MatchFolder, else one under persistentDataPath), shared by the programs
// started on the same folder, each of them one player (PlatformHost.PlayerID). A match is between
// the player who opened it and one other, who takes the second seat on looking for a match once
// the turn has come to it. Requests are answered through GameCenterTurnBasedManager's events a
// frame later, and fail when the player is not signed in by then; a change another program makes
// to one of the player's matches is told through matchUpdated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class GameCenterTurnBasedBinding
{
	private const string c_notAuthenticated = "The local player is not authenticated";
	private static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { IncludeFields = true };

	// each match's file as this program last wrote or read it, by match ID
	private static readonly Dictionary<string, string> s_seen = new Dictionary<string, string>();

	public static bool isTurnBasedMultiplayerAvailable()
	{
		return true;
	}

	// the player's latest match that has not ended; else the oldest that another player opened
	// whose empty seat has the turn, the player taking the seat; else a new match in which the
	// player takes the first turn
	public static void findMatch()
	{
		GameCenterTurnBasedManager.Answer( () =>
		{
			if( !GameCenterBinding.isPlayerAuthenticated() )
			{
				GameCenterTurnBasedManager.OnFindMatchFailed( c_notAuthenticated );
				return;
			}
			List<GameCenterTurnBasedMatch> matches = Matches();
			GameCenterTurnBasedMatch match = matches.FindLast( _match => IsPlayers(_match) && !_match.isEnded );
			if( match == null )
			{
				match = matches.Find( _match => !_match.isEnded && _match.participants[_match.currentParticipant].playerID.Length == 0 );
			}
			if( match == null )
			{
				match = new GameCenterTurnBasedMatch();
				match.matchID = DateTime.UtcNow.Ticks.ToString();
				match.participants = new[] { new GameCenterTurnBasedMatch.Participant(), new GameCenterTurnBasedMatch.Participant() };
			}
			if( !IsPlayers(match) )
			{
				match.participants[match.currentParticipant].playerID = PlatformHost.PlayerID;
				match.participants[match.currentParticipant].alias = PlatformHost.PlayerAlias;
				Write( match, true );
			}
			GameCenterTurnBasedManager.OnMatchFound( match );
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

	// the match is forgotten at once; only an ended match is removed, so its file goes
	public static void removeMatch( string _matchID )
	{
		File.Delete( MatchPath(_matchID) );
		s_seen.Remove( _matchID );
	}

	// the local player's latest match
	internal static GameCenterTurnBasedMatch LatestMatch()
	{
		return Matches().FindLast( IsPlayers );
	}

	internal static bool IsLocalPlayersTurn( GameCenterTurnBasedMatch _match )
	{
		return _match.participants[_match.currentParticipant].playerID == PlatformHost.PlayerID;
	}

	// keeps the match in its file; unless _seen, as another program would, so that this one is told
	internal static void Write( GameCenterTurnBasedMatch _match, bool _seen )
	{
		string text = JsonSerializer.Serialize( _match, s_json );
		string path = MatchPath( _match.matchID );
		File.WriteAllText( path + ".tmp", text );
		File.Move( path + ".tmp", path, true );
		if( _seen )
		{
			s_seen[_match.matchID] = text;
		}
	}

	// tells the game of each of the player's matches whose file changed since this program last saw
	// it; true while the player's latest match in progress waits on another player
	internal static bool Poll()
	{
		List<GameCenterTurnBasedMatch> changed = new List<GameCenterTurnBasedMatch>();
		bool waiting = false;
		foreach( GameCenterTurnBasedMatch match in Matches(changed) )
		{
			if( IsPlayers(match) && !match.isEnded )
			{
				waiting = !IsLocalPlayersTurn( match );
			}
		}
		foreach( GameCenterTurnBasedMatch match in changed )
		{
			if( IsPlayers(match) && GameCenterBinding.isPlayerAuthenticated() )
			{
				GameCenterTurnBasedManager.OnMatchUpdated( match );
			}
		}
		return waiting;
	}

	internal static void Reset()
	{
		s_seen.Clear();
	}

	private static bool IsPlayers( GameCenterTurnBasedMatch _match )
	{
		return Array.Exists( _match.participants, _participant => _participant.playerID == PlatformHost.PlayerID );
	}

	private static string Folder()
	{
		return Directory.CreateDirectory( PlatformHost.MatchFolder ?? Path.Combine(Application.persistentDataPath, "Matches") ).FullName;
	}

	private static string MatchPath( string _matchID )
	{
		return Path.Combine( Folder(), _matchID + ".match" );
	}

	// null when another program has just removed it
	private static string Read( string _path )
	{
		try
		{
			return File.ReadAllText( _path );
		}
		catch( IOException )
		{
			return null;
		}
	}

	// every match, oldest first, each as this program now sees it; with _changed, those whose file
	// changed since this program last saw it are added to it
	private static List<GameCenterTurnBasedMatch> Matches( List<GameCenterTurnBasedMatch> _changed = null )
	{
		List<GameCenterTurnBasedMatch> matches = new List<GameCenterTurnBasedMatch>();
		string[] paths = Directory.GetFiles( Folder(), "*.match" );
		Array.Sort( paths, StringComparer.Ordinal );
		foreach( string path in paths )
		{
			string matchID = Path.GetFileNameWithoutExtension( path );
			string text = Read( path ), seen;
			if( text == null )
			{
				continue;
			}
			GameCenterTurnBasedMatch match = JsonSerializer.Deserialize<GameCenterTurnBasedMatch>( text, s_json );
			matches.Add( match );
			if( s_seen.TryGetValue(matchID, out seen) && seen != text && _changed != null )
			{
				_changed.Add( match );
			}
			s_seen[matchID] = text;
		}
		return matches;
	}

	private static void Update( string _matchID, bool _inTurn, Action<GameCenterTurnBasedMatch> _change )
	{
		GameCenterTurnBasedManager.Answer( () =>
		{
			GameCenterTurnBasedMatch match = Matches().Find( _match => _match.matchID == _matchID );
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
			Write( match, true );
			GameCenterTurnBasedManager.OnMatchUpdated( match );
		} );
	}
}
