using UnityEngine;

public static class AIUtils
{
	/// <summary>
	/// Spreads the event's difficulty over the AIs: those in the later half (_aiIndex counted from 0,
	/// further up the grid) race one step easier, never below Easy.
	/// </summary>
	public static AIDifficulty GetAIRacerDifficulty(AIDifficulty _difficulty, int _aiIndex, int _numAIs)
	{
		int easier = (_aiIndex * 2) / Mathf.Max(_numAIs, 1);
		return (AIDifficulty)Mathf.Max((int)AIDifficulty.Easy, (int)_difficulty - easier);
	}
}
