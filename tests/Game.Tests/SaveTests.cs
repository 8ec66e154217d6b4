/*
 * Checks what outlives a restart of the program: settings read back after the engine is reset, a
 * campaign save's bonus tasks after a reload and from a cloud copy once local data is cleared, and
 * a LocString filling its arguments from the localisation table. Settings holds static state, so
 * the settings test resets its private fields before and after it runs.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest
{
	// Settings is a static class; a new run of the program starts it unloaded with its defaults.
	static void RestartSettings()
	{
		// Clearing m_loaded makes the next read load the stored values again.
		typeof( Settings ).GetField( "m_loaded", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, false );
		typeof( Settings ).GetField( "m_singlePlayerInputMode", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, TouchInputManager.SinglePlayerMode.Screen );
		typeof( Settings ).GetField( "m_soundVolume", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, 1.0f );
	}

	[Fact]
	public void SettingsPersistAcrossRestart()
	{
		RestartSettings();
		Assert.Equal( TouchInputManager.SinglePlayerMode.Screen, Settings.SinglePlayerInputMode );
		Settings.SinglePlayerInputMode = TouchInputManager.SinglePlayerMode.Edges;
		Settings.SoundVolume = 0.25f;
		Assert.Equal( TouchInputManager.SinglePlayerMode.Edges, Settings.SinglePlayerInputMode );

		EngineHost.Reset();
		// Reset is followed by pointing the data path back at the folder the first half wrote to.
		EngineHost.PersistentDataPath = m_dataPath;
		RestartSettings();
		// a setting written before any is read leaves the stored ones as they are
		Settings.SetInt( "Freeplay_AIDifficulty", 2 );

		Assert.Equal( TouchInputManager.SinglePlayerMode.Edges, Settings.SinglePlayerInputMode );
		Assert.Equal( 0.25f, Settings.SoundVolume );
		Assert.Equal( 2, Settings.GetInt( "Freeplay_AIDifficulty", 0 ) );
		// Puts the defaults back so later tests do not inherit these values.
		RestartSettings();
	}

	[Fact]
	public void CompletedBonusTasksAreKeptInTheSaveAndItsCloudCopy()
	{
		Settings.CloudSync = true;
		RaceCampaign campaign = Example.Stage.Campaign( Example.Stage.c_singlePlayerCampaign );
		RaceEvent race = campaign.m_tours[0].m_races[0];
		RaceCampaignSave save = new GameObject( "Save" ).AddComponent<RaceCampaignSave>();
		save.SetCampaign( campaign, null );
		save.CloudSync();
		save.GetSaveData( campaign.m_tours[0], race ).SetBonusTaskComplete( 1, true );
		// Writes the marked task into the save before it is reloaded.
		save.UpdateSaveData();

		save.Reload();
		Assert.True( save.GetSaveData( campaign.m_tours[0], race ).GetBonusTaskComplete( 1 ) );
		Assert.False( save.GetSaveData( campaign.m_tours[0], race ).GetBonusTaskComplete( 0 ) );

		// another device on the same cloud account, with no local progress
		PlayerPrefs.DeleteAll();
		RaceCampaignSave fresh = new GameObject( "Save" ).AddComponent<RaceCampaignSave>();
		fresh.SetCampaign( campaign, null );
		fresh.CloudSync();
		Assert.True( fresh.GetSaveData( campaign.m_tours[0], race ).GetBonusTaskComplete( 1 ) );
	}

	[Fact]
	public void LocStringFormatsArgumentsFromTheTable()
	{
		LocString text = new LocString();
		// The asset's serialised argument count.
		typeof( LocString ).GetField( "m_numArgs", BindingFlags.Instance | BindingFlags.NonPublic ).SetValue( text, 2 );
		text.ID = "ID_Summary_RaceNumber";
		text[0] = 2;
		text[1] = 5;
		// Arguments 2 and 5 fill the table's text as "Race 2 of 5"; changing one argument changes
		// the text on the next read.
		Assert.Equal( "Race 2 of 5", text.Text );

		text[0] = 3;
		Assert.Equal( "Race 3 of 5", text.Text );
		Assert.Equal( "3rd", Localisation.Strings.GetString( "ID_Position3" ) );
	}
}
