using System;
using System.Text;
using UnityEngine;
using Xunit;
using Example;

public class ScratchRaceTests : GameTest
{
	RaceManager rm;
	void Load()
	{
		EngineHost.RegisterScene( "T", () =>
		{
			GameObject raceControl = new GameObject( "RaceControl" );
			raceControl.tag = "RaceControl";
			rm = raceControl.AddComponent<RaceManager>();
			rm.m_touchInputManager = raceControl.AddComponent<TouchInputManager>();
			rm.DynamicCamera = (GameObject)Resources.Load( Stage.c_dynamicCameraPrefab );
			Stage.BuildTrack();
			Stage.AddRaceObjects();
			new GameObject( "InRaceController" ).tag = "UIController";
		} );
		EngineHost.LoadScene( "T" );
		EngineHost.Step(); EngineHost.Step();
	}

	[Fact]
	public void Trace()
	{
		Stage.Register();
		StringBuilder sb = new StringBuilder();
		Load();
		PersistentState.Get().m_aiControlHumans = true;
		RaceEvent race = ScriptableObject.CreateInstance<RaceEvent>();
		race.m_numLaps = 1; race.m_humanMask = 1; race.m_aiDifficulty = AIDifficulty.Hard; race.m_raceControlPrefabs = new GameObject[0];
		race.m_runFlags = RaceEvent.RunFlags.RecordPlayerGhost;
		rm.BroadcastMessage( "Event_ConfigureForHumanPlayers", 1 );
		rm.PrepareRace( race, null, true );
		EngineHost.Step();
		bool done = false;
		rm.OnRaceCompleteEvent += ( a, b ) => done = true;
		Vehicle v = rm.GetVehicle( 0 );
		v.OnLapEvent += ( a, b ) => sb.AppendLine( "A lap " + b );
		rm.RaceEvent_StartRace( true );
		for ( int i = 0; i < 30 * 40 && !done; ++i ) EngineHost.Step();
		EngineHost.Run( 4.0f );
		byte[] data = v.GetComponent<GhostRecorder>().ToByteArray();
		sb.AppendLine( "ghost bytes " + ( data == null ? -1 : data.Length ) );

		EngineHost.Reset(); Stage.Register();
		Load();
		race = ScriptableObject.CreateInstance<RaceEvent>();
		race.m_numLaps = 1; race.m_aiMask = 2; race.m_raceControlPrefabs = new GameObject[0];
		race.m_playerData = new RaceEvent.PlayerData[2];
		race.m_playerData[1].m_ghostData = data; race.m_playerData[1].m_playerIndex = 0;
		rm.BroadcastMessage( "Event_ConfigureForHumanPlayers", 0 );
		rm.PrepareRace( race, null, true );
		EngineHost.Step();
		done = false;
		rm.OnRaceCompleteEvent += ( a, b ) => { done = true; sb.AppendLine( "B complete " + Time.time ); };
		Vehicle g = rm.GetVehicle( 0 );
		sb.AppendLine( "B vehicle " + g.GetType().Name );
		g.OnLapEvent += ( a, b ) => sb.AppendLine( "B lap " + b );
		rm.RaceEvent_StartRace( true );
		float next = 0;
		for ( int i = 0; i < 30 * 40 && !done; ++i ) { EngineHost.Step(); if ( Time.time > next ) { next += 2; sb.AppendLine( "ghost at " + g.Position + " " + g.transform.position + " t " + g.CurrentT + " wp " + g.LastWaypoint ); } }
		System.IO.File.WriteAllText( "/tmp/race/trace.txt", sb.ToString() + string.Join( "\n", EngineHost.Log ) );
	}
}
