/*
 * Keeps player options in static fields that mirror PlayerPrefs keys, alongside helpers that read
 * and write any other named key directly. Every property and helper first calls LazyLoad, which
 * fills the fields from PlayerPrefs once and uses the field initializers as defaults for keys that
 * were never saved. When a setter sees a different value, it calls SettingsUpdated. That method
 * runs Save to write the twelve persisted fields and flush PlayerPrefs, then raises
 * OnSettingsUpdated. The named-key helpers share that path, so a change to any option rewrites
 * every persisted field.
 */
using UnityEngine;
using System;

/// <summary>
/// Player options held in static fields and stored in PlayerPrefs. The first read or write of any
/// option loads them all.
/// </summary>
public static class Settings
{
	/// <summary>
	/// Raised after each save with a null sender and null arguments, so handlers learn only that
	/// something changed and must read the properties they need.
	/// </summary>
	public static event EventHandler OnSettingsUpdated;

	/// <summary>
	/// Getters and setters load lazily first. Setters only save and raise the event when the value
	/// actually changes.
	/// </summary>
	public static bool   DynamicCamera      { get { LazyLoad(); return m_dynamicCamera;         } set { LazyLoad(); if( m_dynamicCamera         != value ) { m_dynamicCamera         = value; SettingsUpdated(); } } }
	public static bool   DynamicCameraTrackAI{ get { LazyLoad(); return m_cameraTrackAIPlayers; } set { LazyLoad(); if( m_cameraTrackAIPlayers != value ) { m_cameraTrackAIPlayers = value; SettingsUpdated(); } } }
	public static bool   DevFreeplay      { get { LazyLoad(); return m_devFreeplay;         } set { LazyLoad(); if( m_devFreeplay         != value ) { m_devFreeplay         = value; SettingsUpdated(); } } }
	public static string VehicleType        { get { LazyLoad(); return m_vehicleType;           } set { LazyLoad(); if( m_vehicleType           != value ) { m_vehicleType           = value; SettingsUpdated(); } } }
	public static int    FreePlayNumPlayers { get { LazyLoad(); return m_freePlayNumPlayers;    } set { LazyLoad(); if( m_freePlayNumPlayers    != value ) { m_freePlayNumPlayers    = value; SettingsUpdated(); } } }
	public static int    FreePlayNumLaps    { get { LazyLoad(); return m_freePlayNumLaps;       } set { LazyLoad(); if( m_freePlayNumLaps       != value ) { m_freePlayNumLaps       = value; SettingsUpdated(); } } }
	public static bool   FreePlayEnableAIs  { get { LazyLoad(); return m_freePlayEnableAIs;     } set { LazyLoad(); if( m_freePlayEnableAIs     != value ) { m_freePlayEnableAIs     = value; SettingsUpdated(); } } }
	public static float  SoundVolume        { get { LazyLoad(); return m_soundVolume;           } set { LazyLoad(); if( m_soundVolume           != value ) { m_soundVolume           = value; SettingsUpdated(); } } }
	public static float  MusicVolume        { get { LazyLoad(); return m_musicVolume;           } set { LazyLoad(); if( m_musicVolume           != value ) { m_musicVolume           = value; SettingsUpdated(); } } }
	public static bool   CloudSync          { get { LazyLoad(); return m_cloudSync;             } set { LazyLoad(); if( m_cloudSync             != value ) { m_cloudSync             = value; SettingsUpdated(); } } }
	public static bool   InRaceMusic        { get { LazyLoad(); return m_inRaceMusic;           } set { LazyLoad(); if( m_inRaceMusic           != value ) { m_inRaceMusic           = value; SettingsUpdated(); } } }
	public static bool   HighlightPlayer    { get { LazyLoad(); return m_highlightPlayer;       } set { LazyLoad(); if( m_highlightPlayer       != value ) { m_highlightPlayer       = value; SettingsUpdated(); } } }
	/// <summary>
	/// The comparison uses the unclamped value but the stored value is clamped. For example,
	/// setting 7 while 3 is stored compares 7 with 3, stores Mathf.Clamp(7, 0, 3) = 3, and still
	/// saves and raises the event.
	/// </summary>
	public static int    PlayerColour       { get { LazyLoad(); return m_playerColour;          } set { LazyLoad(); if( m_playerColour          != value ) { m_playerColour          = Mathf.Clamp( value, 0, 3 ); SettingsUpdated(); } } }
	public static TouchInputManager.SinglePlayerMode SinglePlayerInputMode{ get { LazyLoad(); return m_singlePlayerInputMode; } set { LazyLoad(); if( m_singlePlayerInputMode != value ) { m_singlePlayerInputMode = value; SettingsUpdated(); } } }
	public static string LastVersion        { get { LazyLoad(); return m_lastVersion;           } set { LazyLoad(); if( m_lastVersion           != value ) { m_lastVersion           = value; SettingsUpdated(); } } }
	public static int    PlayedCount        { get { LazyLoad(); return m_playedCount;           } set { LazyLoad(); if( m_playedCount           != value ) { m_playedCount           = value; SettingsUpdated(); } } }
	public static int    Rated              { get { LazyLoad(); return m_rated;                 } set { LazyLoad(); if( m_rated                 != value ) { m_rated                 = value; SettingsUpdated(); } } }

	/// <summary>
	/// These helpers have no cached field and go straight to PlayerPrefs under the given name. A
	/// bool is kept as an int, and any nonzero stored int reads back as true. LazyLoad still runs
	/// first because a change here goes through the same Save as the properties.
	/// </summary>
	public static bool GetBool( string name, bool def )              { LazyLoad(); return PlayerPrefs.GetInt(name, def?1:0)    != 0 ? true : false; }
	/// <summary>
	/// Writes when the key is absent or holds a different int. So SetBool(name, false) on a missing
	/// key stores 0 and still raises the event.
	/// </summary>
	public static void SetBool( string name, bool val )              { LazyLoad(); int v = val? 1 : 0; if( PlayerPrefs.HasKey( name ) == false || PlayerPrefs.GetInt( name ) != v ) { PlayerPrefs.SetInt( name, v ); SettingsUpdated(); } }
	public static int  GetInt ( string name, int def )               { LazyLoad(); return PlayerPrefs.GetInt(name, def); }
	/// <summary>
	/// A name that Save also uses is overwritten straight away. SetInt("Rated", 5) stores 5, then
	/// the Save inside SettingsUpdated writes m_rated back under that key.
	/// </summary>
	public static void SetInt ( string name, int val )               { LazyLoad(); if( PlayerPrefs.HasKey( name ) == false || PlayerPrefs.GetInt( name ) != val ) { PlayerPrefs.SetInt( name, val ); SettingsUpdated(); } }
	public static string GetString( string name, string def )        { LazyLoad(); return PlayerPrefs.GetString(name,def); }
	public static void SetString( string name, string val )          { LazyLoad(); if( PlayerPrefs.HasKey( name ) == false || PlayerPrefs.GetString( name ) != val ) { PlayerPrefs.SetString( name, val ); SettingsUpdated(); } }

	private static void SettingsUpdated()
	{
		// Save runs before listeners are called, so a handler that reads a persisted key from
		// PlayerPrefs already sees the new value.
		Save();

		// Inform everybody that's listening.
		if( OnSettingsUpdated != null )
		{
			OnSettingsUpdated( null, null );
		}
	}

	/// <summary>
	/// Only twelve of the seventeen properties are written here and read in Load. DynamicCamera,
	/// DynamicCameraTrackAI, DevFreeplay, VehicleType and CloudSync live only in memory and return
	/// to their initializers on the next run, yet changing one of them still triggers this full
	/// save.
	/// </summary>
	private static void Save()
	{
		PlayerPrefs.SetInt( "FreePlayNumPlayers", m_freePlayNumPlayers );
		PlayerPrefs.SetInt( "FreePlayNumLaps", m_freePlayNumLaps );
		PlayerPrefs.SetInt( "FreePlayEnableAIs", m_freePlayEnableAIs?1:0 );
		PlayerPrefs.SetFloat( "SoundVolume", m_soundVolume );
		PlayerPrefs.SetFloat( "MusicVolume", m_musicVolume );
		PlayerPrefs.SetInt( "InRaceMusic", m_inRaceMusic?1:0 );
		PlayerPrefs.SetInt( "HighlightPlayer", m_highlightPlayer?1:0 );
		PlayerPrefs.SetInt( "PlayerColour", m_playerColour );
		PlayerPrefs.SetInt( "SinglePlayerInputMode", (int)m_singlePlayerInputMode );
		PlayerPrefs.SetString( "LastVersion", m_lastVersion );
		PlayerPrefs.SetInt( "PlayedCount", m_playedCount );
		PlayerPrefs.SetInt( "Rated", m_rated );
		// Flushes every pending PlayerPrefs change, including keys set through the named helpers,
		// which call PlayerPrefs.SetInt or SetString without saving themselves.
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Each read passes the current field as its default, so a key that has never been saved leaves
	/// the initializer in place. Bools come back through the same 1/0 int form that Save writes.
	/// </summary>
	private static void Load()
	{
		// Return to freeplay settings saved.
		m_freePlayNumPlayers         = PlayerPrefs.GetInt( "FreePlayNumPlayers"        , m_freePlayNumPlayers    );
		m_freePlayNumLaps            = PlayerPrefs.GetInt( "FreePlayNumLaps"           , m_freePlayNumLaps       );
		m_freePlayEnableAIs          = PlayerPrefs.GetInt( "FreePlayEnableAIs"         , m_freePlayEnableAIs?1:0 ) != 0;
		m_soundVolume                = PlayerPrefs.GetFloat( "SoundVolume"             , m_soundVolume );
		m_musicVolume                = PlayerPrefs.GetFloat( "MusicVolume"             , m_musicVolume );
		m_inRaceMusic                = PlayerPrefs.GetInt( "InRaceMusic"               , m_inRaceMusic?1:0      ) != 0;
		m_highlightPlayer            = PlayerPrefs.GetInt( "HighlightPlayer"           , m_highlightPlayer?1:0  ) != 0;
		m_playerColour               = PlayerPrefs.GetInt( "PlayerColour"              , m_playerColour );
		// The stored int is cast straight back to the enum. With no stored key, the default is the
		// field's current value, which is the enum's zero value.
		m_singlePlayerInputMode      = ( TouchInputManager.SinglePlayerMode )PlayerPrefs.GetInt( "SinglePlayerInputMode", (int)m_singlePlayerInputMode );
		m_lastVersion                = PlayerPrefs.GetString( "LastVersion"            , m_lastVersion );
		m_playedCount                = PlayerPrefs.GetInt( "PlayedCount"               , m_playedCount );
		m_rated                      = PlayerPrefs.GetInt( "Rated"                     , m_rated );
	}

	/// <summary>
	/// The first getter or setter call pays for Load, so a save never writes defaults over the
	/// stored values.
	/// </summary>
	private static void LazyLoad()
	{
		if( m_loaded == false )
		{
			Load();
			// Set only after Load returns. Load assigns the fields directly rather than through
			// the properties, so it never re-enters LazyLoad.
			m_loaded = true;
		}
	}

	/// <summary>
	/// Nothing in this class resets the flag. Once set, later PlayerPrefs changes to the twelve
	/// persisted keys are not read back into the cached fields.
	/// </summary>
	private static bool   m_loaded                          = false;
	private static string m_vehicleType                     = "Default";
	private static bool   m_dynamicCamera                   = true;
	private static bool   m_cameraTrackAIPlayers            = false;
	private static bool   m_devFreeplay                     = false;
	private static int    m_freePlayNumPlayers              = 1;
	private static int    m_freePlayNumLaps                 = -1;
	private static bool   m_freePlayEnableAIs               = false;
	private static float  m_soundVolume                     = 1.0f;
	private static float  m_musicVolume                     = 1.0f;
	private static bool   m_cloudSync                       = true;
	private static bool   m_inRaceMusic                     = true;
	private static bool   m_highlightPlayer                 = true;
	/// <summary>
	/// No initializer, so until a stored value loads this holds the enum's zero value.
	/// </summary>
	private static TouchInputManager.SinglePlayerMode m_singlePlayerInputMode;
	private static int    m_playerColour                    = 0;
	private static string m_lastVersion                     = string.Empty;
	private static int    m_playedCount                     = 0;
	private static int    m_rated                           = 0;
}
