/// <summary>
/// AIDifficulty ranks AI skill from Easy to Optimal; AIDifficultyCount.Value counts them, four.
/// </summary>
public enum AIDifficulty
{
	Easy,
	Medium,
	Hard,
	Optimal
}

public enum AIDifficultyCount
{
	Value = (int)AIDifficulty.Optimal + 1
}
