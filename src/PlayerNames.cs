/*
 * Lazily loads localised participant names into two static tables: four names by colour index, and
 * a grid of AI names by difficulty and colour. Either getter calls the same Load, which fills both
 * tables at once.
 */
using System;
using UnityEngine;

//------------------------------------------------------------------------------
/*
	Names of the race participants.
*/
//------------------------------------------------------------------------------
public static class PlayerNames
{	
	//Get name for colour index.
	public static string GetName(int _colourIndex)
	{
		if (s_names == null)
		{
			Load();
		}
	
		// The table holds four entries, so colour indices outside 0 to 3 throw.
		return s_names[_colourIndex];
	}
	
	//Get name for colour index and difficulty.
	public static string GetName(int _colourIndex, AIDifficulty _difficulty)
	{
		if (s_aiNames == null)
		{
			Load();
		}

		// The difficulty's integer value picks the row, while rows are filled in Enum.GetNames
		// order.
		return s_aiNames[(int)_difficulty, _colourIndex];
	}

	private static void Load()
	{
		// Players 0-3.
		s_names = new string[4];
		for (int i = 0 ; i < 4 ; ++i)
		{
			s_names[i] = Localisation.Strings.GetString("ID_PlayerName_" + i);
		}

		string[] difficulties = Enum.GetNames(typeof(AIDifficulty));
		Int32 numDifficulties = difficulties.Length;
		// Initialise arrays with correct dims.
		s_aiNames = new string[numDifficulties, 4];
		for (int difficultyIndex = 0 ; difficultyIndex < numDifficulties ; ++difficultyIndex)
		{
			// For each player.
			for (int i = 0 ; i < 4 ; ++i)
			{
				// The key joins the prefix, the difficulty's enum name and the player index with
				// no separator.
				s_aiNames[difficultyIndex, i] = Localisation.Strings.GetString("ID_PlayerName_" +
		                                                                     difficulties[difficultyIndex] +
		                                                                     i);
			}
		}
	}

	private static string[]      s_names;
    private static string[,]     s_aiNames;
}
