// Not the service's API: the host's handle on the turn-based match stand-in. The tests play the
// local player's opponent through it as another program on the same match folder would: they read
// the match data and take the opponent's turn with new data (which fills the opponent's seat on
// their first turn); the game is told as of another program's turn.
public static class TurnBasedHost
{
	public static string OtherPlayerID = "G:0000000002";
	public static string OtherPlayerAlias = "Rival";

	// the data of the local player's latest match, null when there is none or it has none
	public static byte[] MatchData
	{
		get
		{
			GameCenterTurnBasedMatch match = GameCenterTurnBasedBinding.LatestMatch();
			return match != null ? match.matchData : null;
		}
	}

	public static bool IsOtherPlayersTurn
	{
		get
		{
			GameCenterTurnBasedMatch match = GameCenterTurnBasedBinding.LatestMatch();
			return match != null && !match.isEnded && !GameCenterTurnBasedBinding.IsLocalPlayersTurn( match );
		}
	}

	// the opponent ends their turn in the local player's latest match with _matchData: the turn
	// passes back to the local player, or the match ends. False when it is not the opponent's turn.
	public static bool TakeTurn( byte[] _matchData, bool _endMatch )
	{
		if( !IsOtherPlayersTurn )
		{
			return false;
		}
		GameCenterTurnBasedMatch match = GameCenterTurnBasedBinding.LatestMatch();
		GameCenterTurnBasedMatch.Participant opponent = match.participants[match.currentParticipant];
		opponent.playerID = OtherPlayerID;
		opponent.alias = OtherPlayerAlias;
		match.matchData = _matchData;
		match.isEnded = _endMatch;
		match.currentParticipant = ( match.currentParticipant + 1 ) % match.participants.Length;
		GameCenterTurnBasedBinding.Write( match, false );
		return true;
	}

	internal static void Reset()
	{
		GameCenterTurnBasedBinding.Reset();
		OtherPlayerID = "G:0000000002";
		OtherPlayerAlias = "Rival";
	}
}
