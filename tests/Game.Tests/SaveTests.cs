using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest
{
	// Writes what RaceCampaignSave.Save(Stream) writes: header, then the SaveData -> TourData ->
	// RaceData graph, race stats going through IPropertySerialiser as RaceEventSaveData does.
	static byte[] WriteCampaignSave( int _bestPosition, float _bestLap, float _bestTotal )
	{
		MemoryStream mem = new MemoryStream();
		using( WriteSerialiser serialiser = new WriteSerialiser( mem ) )
		{
			int version = 1;
			Assert.True( serialiser.FourCC( CoreUtils.MakeFourCC( "RCSV" ) ) );
			serialiser.Serialise( ref version );
			serialiser.Sentinal();

			SerialiseNodeWriter nodeWriter = new SerialiseNodeWriter( serialiser );
			Assert.True( nodeWriter.BeginGraph() );
			nodeWriter.BeginNode( "SaveData" );
			WritePropertySerialiser pw;
			nodeWriter.BeginProperties( out pw );
			pw.TryWrite( "TotalNuts", 1234567890123L );
			pw.TryWrite( "DisableLocks", true );
			nodeWriter.EndProperties();

			nodeWriter.BeginNode( "TourData" );
			nodeWriter.BeginProperties( out pw );
			pw.TryWrite( "Name", "Tour_1" );
			nodeWriter.EndProperties();
			nodeWriter.BeginNode( "RaceData" );
			nodeWriter.BeginProperties( out pw );
			pw.TryWrite( "Name", "Race_1" );
			IPropertySerialiser ps = pw;
			ps.TrySerialise( "BestPosition", ref _bestPosition );
			ps.TrySerialise( "BestLapTime", ref _bestLap );
			ps.TrySerialise( "BestTotalTime", ref _bestTotal );
			nodeWriter.EndProperties();
			nodeWriter.EndNode();
			nodeWriter.EndNode();

			nodeWriter.EndNode();
			Assert.True( nodeWriter.EndGraph() );
			Assert.True( serialiser.EndOfSerialise() );
		}
		return mem.ToArray();
	}

	[Fact]
	public void CampaignSaveGraphReadsBackEqual()
	{
		float bestLap = 23.456789f;
		float bestTotal = 71.1f;
		byte[] data = WriteCampaignSave( 2, bestLap, bestTotal );

		using( ReadSerialiser serialiser = new ReadSerialiser( new MemoryStream( data ) ) )
		{
			int version = 0;
			Assert.True( serialiser.IsValid() );
			Assert.True( serialiser.FourCC( CoreUtils.MakeFourCC( "RCSV" ) ) );
			serialiser.Serialise( ref version );
			Assert.True( serialiser.Sentinal() );
			Assert.Equal( 1, version );

			SerialiseNode root;
			Assert.True( SerialiseNode.ReadGraph( serialiser, out root ) );
			Assert.True( serialiser.EndOfSerialise() );

			Assert.Equal( "SaveData", root.Tag );
			long totalNuts;
			bool disableLocks;
			Assert.True( root.ReadProperties.TryRead( "TotalNuts", out totalNuts ) );
			Assert.True( root.ReadProperties.TryRead( "DisableLocks", out disableLocks ) );
			Assert.Equal( 1234567890123L, totalNuts );
			Assert.True( disableLocks );

			SerialiseNode tour = Assert.Single( root.Children );
			Assert.Equal( "TourData", tour.Tag );
			Assert.Equal( "Tour_1", tour.Properties["Name"] );
			SerialiseNode race = Assert.Single( tour.Children );
			Assert.Equal( "RaceData", race.Tag );
			Assert.Equal( "Race_1", race.Properties["Name"] );

			// Read back in place, as RaceEventSaveData.SerialiseProperties does on a non-additive load.
			int position = 100;
			float lap = 100000.0f;
			float total = 100000.0f;
			IPropertySerialiser pr = race.ReadProperties;
			Assert.True( pr.TrySerialise( "BestPosition", ref position ) );
			Assert.True( pr.TrySerialise( "BestLapTime", ref lap ) );
			Assert.True( pr.TrySerialise( "BestTotalTime", ref total ) );
			Assert.Equal( 2, position );
			Assert.Equal( bestLap, lap );
			Assert.Equal( bestTotal, total );

			// A missing key leaves the value as it was.
			int bonus = 7;
			Assert.False( pr.TrySerialise( "BonusTasks", ref bonus ) );
			Assert.Equal( 7, bonus );
		}
	}

	[Fact]
	public void SaveOutOfStepIsRefused()
	{
		byte[] data = WriteCampaignSave( 1, 10.0f, 30.0f );
		int graphStart = 4 + 4 + 4;

		// A broken node marker inside the graph.
		byte[] badNode = (byte[])data.Clone();
		badNode[graphStart + 8] ^= 0xFF;
		// A broken end-of-file marker after the graph.
		byte[] badEnd = (byte[])data.Clone();
		badEnd[badEnd.Length - 1] ^= 0xFF;

		using( ReadSerialiser serialiser = new ReadSerialiser( new MemoryStream( badNode, graphStart, badNode.Length - graphStart ) ) )
		{
			SerialiseNode root;
			Assert.False( SerialiseNode.ReadGraph( serialiser, out root ) );
			Assert.Null( root );
		}
		using( ReadSerialiser serialiser = new ReadSerialiser( new MemoryStream( badEnd, graphStart, badEnd.Length - graphStart ) ) )
		{
			SerialiseNode root;
			Assert.True( SerialiseNode.ReadGraph( serialiser, out root ) );
			Assert.False( serialiser.EndOfSerialise() );
		}
		using( ReadSerialiser serialiser = new ReadSerialiser( new MemoryStream( data ) ) )
		{
			Assert.False( serialiser.FourCC( CoreUtils.MakeFourCC( "SOCL" ) ) );
		}
	}

	// One routine for both directions, as the social cache's records use ISerialiser.
	static bool SerialiseRecord( ISerialiser _serialiser, ref string io_id, ref float io_percent, ref long io_score, ref bool io_lower, ref int io_count )
	{
		_serialiser.Serialise( ref io_id );
		_serialiser.Serialise( ref io_percent );
		_serialiser.Serialise( ref io_score );
		_serialiser.Serialise( ref io_lower );
		IPropertySerialiser properties;
		if( !_serialiser.BeginProperties( out properties ) )
		{
			return false;
		}
		properties.TrySerialise( "Count", ref io_count );
		return _serialiser.EndProperties() && _serialiser.Sentinal();
	}

	[Fact]
	public void SerialiserSharedPathReadsBackWhatItWrote()
	{
		MemoryStream mem = new MemoryStream();
		using( WriteSerialiser writer = new WriteSerialiser( mem ) )
		{
			string id = "grp.nuts";
			float percent = 66.6f;
			long score = 6543;
			bool lower = true;
			int count = 3;
			writer.FourCC( CoreUtils.MakeFourCC( "SOCL" ) );
			writer.Write( 1 );
			Assert.True( SerialiseRecord( writer, ref id, ref percent, ref score, ref lower, ref count ) );
			Assert.True( writer.EndOfSerialise() );
		}

		using( ReadSerialiser reader = new ReadSerialiser( new MemoryStream( mem.ToArray() ) ) )
		{
			string id = null;
			float percent = 0.0f;
			long score = 0;
			bool lower = false;
			int count = 0;
			Assert.True( reader.IsReading );
			Assert.True( reader.FourCC( CoreUtils.MakeFourCC( "SOCL" ) ) );
			Assert.Equal( 1, reader.ReadInt32() );
			Assert.True( SerialiseRecord( reader, ref id, ref percent, ref score, ref lower, ref count ) );
			Assert.True( reader.EndOfSerialise() );
			Assert.Equal( "grp.nuts", id );
			Assert.Equal( 66.6f, percent );
			Assert.Equal( 6543L, score );
			Assert.True( lower );
			Assert.Equal( 3, count );
		}
	}

	// Settings is a static class; a new run of the program starts it unloaded with its defaults.
	static void RestartSettings()
	{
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
		EngineHost.PersistentDataPath = m_dataPath;
		RestartSettings();

		Assert.Equal( TouchInputManager.SinglePlayerMode.Edges, Settings.SinglePlayerInputMode );
		Assert.Equal( 0.25f, Settings.SoundVolume );
		RestartSettings();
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
		Assert.Equal( "Race 2 of 5", text.Text );

		text[0] = 3;
		Assert.Equal( "Race 3 of 5", text.Text );
		Assert.Equal( "3rd", Localisation.Strings.GetString( "ID_Position3" ) );
	}
}
