/*
 * Persists queued achievement and leaderboard updates across runs in a TripleDES-encrypted file
 * under the persistent data path. SaveUpdateCache collects the pending and failed updates of every
 * player and writes a four-character code, a version, a header with the two totals, the
 * achievement records, then the leaderboard records. LoadUpdateCache reads them back in that same
 * order and passes each record to AddAchievementUpdate or AddLeaderboardUpdate. CacheHeader,
 * AchievementUpdate and LeaderboardUpdate each use one Serialise method for both reading and
 * writing, so the field order in it sets the file layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public partial class SocialManager : MonoBehaviour
{
	// cached update file contains versioning
	private static readonly byte[] s_fourCC = CoreUtils.MakeFourCC( "SOCL" );
	/// <summary>
	/// Read back and compared on load. A file whose stored version differs is ignored entirely, so
	/// any change to a record layout needs a new value here.
	/// </summary>
	private const int c_cacheVersion = 1;
	private const string c_updateCacheFilename = "Social.cache";
	private const string c_rootTag = "SocialCache";
	private const string c_achievementUpdateTag = "AchievementUpdate";
	private const string c_leaderboardUpdateTag = "LeaderboardUpdate";

	// return the path of the update cache file
	private string GetUpdateCachePath()
	{
		// Application.persistentDataPath is a writable per-application folder that persists
		// between runs, so queued updates outlive the process.
		return Application.persistentDataPath + "/" + c_updateCacheFilename;
	}

	// loads the update cache and reinserts netry to the queues if applicable
	private void LoadUpdateCache()
	{
		string cachePath = GetUpdateCachePath();
		if( !File.Exists(cachePath) )
		{
			Debug.Log( "Social: No cached updates found" );
			return;
		}

		int achievementUpdateCount = 0;
		int leaderboardUpdateCount = 0;
		// FileShare.Read lets other readers open the file at the same time. Every early return
		// below still disposes the reader, the crypto stream and the file through the using
		// blocks.
		using( FileStream file = new FileStream(cachePath, FileMode.Open, FileAccess.Read, FileShare.Read) )
		{
			// construct an encryption stream
			TripleDESCryptoServiceProvider cryptoProvider = new TripleDESCryptoServiceProvider();
			// This must use the same key and IV as the encryptor in SaveUpdateCache, or the file
			// will not decode.
			using( CryptoStream cryptoStream = new CryptoStream(file, cryptoProvider.CreateDecryptor(Crypto.s_key, Crypto.s_IV), CryptoStreamMode.Read) )
			{
				using( ReadSerialiser reader = new ReadSerialiser(cryptoStream) )
				{
					if( !reader.IsValid() )
					{
						Debug.Log( "Social: Unable to read file" );
						return;
					}
					
					try
					{
						// check the four cc
						if( !reader.FourCC(s_fourCC) )
						{
							Debug.Log( "Social: Not a social cache file" );
							return;
						}

						// check the version
						int version = reader.ReadInt32();
						if( version != c_cacheVersion )
						{
							Debug.Log( "Social: Invalid cache version" );
							return;
						}

						// read the header
						CacheHeader header = new CacheHeader();
						// The header gives how many records of each kind follow. The two loops
						// below read exactly these counts, achievements first, which matches the
						// write order.
						if( !header.Serialise(reader) )
						{
							Debug.Log( "Social: Unable to load cache header" );
							return;
						}

						// read the achievements
						for( int i = 0; i < header.NumAchievementUpdates; ++i )
						{
							AchievementUpdate achievementUpdate = new AchievementUpdate();
							if( achievementUpdate.Serialise(reader) )
							{
								// This goes through the normal merge, so pending and failed
								// entries saved for the same player and achievement collapse into
								// one pending entry with the higher percent. For example, a saved
								// pending 40 followed by a failed 60 leaves 60, while a pending 40
								// followed by a failed 30 leaves 40.
								AddAchievementUpdate( achievementUpdate );
								++achievementUpdateCount;
							}
							else
							{
								Debug.LogError( "Social: Unable to load achievement update" );
							}
						}
						
						// read the leaderboards
						for( int i = 0; i < header.NumLeaderboardUpdates; ++i )
						{
							LeaderboardUpdate leaderboardUpdate = new LeaderboardUpdate();
							if( leaderboardUpdate.Serialise(reader) )
							{
								// The LowerIsBetter flag stored in each record chooses the merge
								// direction. On a lower-is-better board, a saved 120 followed by
								// 95 keeps 95; on any other board it keeps 120.
								AddLeaderboardUpdate( leaderboardUpdate );
								++leaderboardUpdateCount;
							}
							else
							{
								Debug.LogError( "Social: Unable to load leaderboard update" );
							}
						}

						if( !reader.EndOfSerialise() )
						{
							Debug.Log( "Social: Read did not end correctly" );
							return;
						}
					}
					catch( Exception ex )
					{
						// Records added before the exception stay queued; only the summary log is
						// skipped.
						Debug.LogError( ex.ToString() );
						return;
					}
				}
			}
		}

		Debug.Log( string.Format("Social: Loaded update cache (A:{0} L:{1})", achievementUpdateCount, leaderboardUpdateCount) );
	}

	// saves the update cache
	private void SaveUpdateCache()
	{
		string cachePath = GetUpdateCachePath();

		// obtain the entire count
		int achievementUpdateCount = 0;
		int leaderboardUpdateCount = 0;
		// Totals are counted across all players first, because the header comes before the records
		// and must state how many of each kind the loader should read.
		foreach( KeyValuePair<string, PlayerData> playerDataItem in m_playerData )
		{
			PlayerData playerData = playerDataItem.Value;
			achievementUpdateCount += playerData.m_pendingAchievements.Count;
			achievementUpdateCount += playerData.m_failedAchievements.Count;
			leaderboardUpdateCount += playerData.m_pendingLeaderboards.Count;
			leaderboardUpdateCount += playerData.m_failedLeaderboards.Count;
		}

		// delete the file if there's no information to save
		if( achievementUpdateCount == 0 && leaderboardUpdateCount == 0 )
		{
			// With nothing queued, an old file is removed so that a later load does not add stale
			// updates back.
			if( File.Exists(cachePath) )
			{
				File.Delete( cachePath );
			}
			Debug.Log( "Social: No updates to cache" );
			return;
		}

		// FileMode.Create truncates any existing cache before writing.
		using( FileStream file = new FileStream(cachePath, FileMode.Create, FileAccess.Write) )
		{
			// construct an encryption stream
			TripleDESCryptoServiceProvider cryptoProvider = new TripleDESCryptoServiceProvider();
			using( CryptoStream cryptoStream = new CryptoStream(file, cryptoProvider.CreateEncryptor(Crypto.s_key, Crypto.s_IV), CryptoStreamMode.Write) )
			{
				using( WriteSerialiser writer = new WriteSerialiser(cryptoStream) )
				{
					if( !writer.IsValid() )
					{
						Debug.Log( "Social: Unable to write file" );
						return;
					}

					try
					{
						// set the four cc
						if( !writer.FourCC(s_fourCC) )
						{
							Debug.Log( "Social: Failed to write four CC" );
							return;
						}

						// write the version
						writer.Write( c_cacheVersion );
						
						// write the header
						CacheHeader header = new CacheHeader( achievementUpdateCount, leaderboardUpdateCount );
						if( !header.Serialise(writer) )
						{
							Debug.Log( "Social: Failed to write header" );
							return;
						}
						
						// write the achievements
						foreach( KeyValuePair<string, PlayerData> playerDataItem in m_playerData )
						{
							PlayerData playerData = playerDataItem.Value;
							foreach( KeyValuePair<string, AchievementUpdate> item in playerData.m_pendingAchievements )
							{
								if( !item.Value.Serialise(writer) )
								{								
									Debug.Log( "Social: Failed to write achievement update" );
									return;
								}
							}
							foreach( KeyValuePair<string, AchievementUpdate> item in playerData.m_failedAchievements )
							{
								if( !item.Value.Serialise(writer) )
								{								
									Debug.Log( "Social: Failed to write achievement update" );
									return;
								}
							}
						}

						// write the leaderboards
						foreach( KeyValuePair<string, PlayerData> playerDataItem in m_playerData )
						{
							PlayerData playerData = playerDataItem.Value;
							foreach( KeyValuePair<string, LeaderboardUpdate> item in playerData.m_pendingLeaderboards )
							{
								if( !item.Value.Serialise(writer) )
								{								
									Debug.Log( "Social: Failed to write leaderboard update" );
									return;
								}
							}
							foreach( KeyValuePair<string, LeaderboardUpdate> item in playerData.m_failedLeaderboards )
							{
								if( !item.Value.Serialise(writer) )
								{								
									Debug.Log( "Social: Failed to write leaderboard update" );
									return;
								}
							}
						}

						// This end marker is matched by the loader's EndOfSerialise check after
						// the last leaderboard record.
						if( !writer.EndOfSerialise() )
						{
							Debug.Log( "Social: Failed to end write" );
							return;
						}

						// write final block
						cryptoStream.FlushFinalBlock();
					}
					catch( Exception ex )
					{
						Debug.LogError( ex.ToString() );
						return;
					}
				}
			}
		}

		Debug.Log( string.Format("Social: Saved update cache (A:{0} L:{1})", achievementUpdateCount, leaderboardUpdateCount) );
	}

	/// <summary>
	/// When loading, it is default-constructed with zero counts and then filled by Serialise; when
	/// saving, it is built with the real totals.
	/// </summary>
	private struct CacheHeader
	{
		public CacheHeader(
			int _numAchievementUpdates,
			int _numLeaderboardUpdates )
		{
			m_numAchievementUpdates = _numAchievementUpdates;
			m_numLeaderboardUpdates = _numLeaderboardUpdates;
		}

		public bool Serialise( ISerialiser _serialiser )
		{
			// Passing fields by ref lets a reader fill them and a writer emit them with the same
			// code. The order here is the on-disk order, and the Sentinal result is returned as
			// the success flag.
			_serialiser.Serialise( ref m_numAchievementUpdates );
			_serialiser.Serialise( ref m_numLeaderboardUpdates );
			return _serialiser.Sentinal();
		}

		// inline accessors
		public int NumAchievementUpdates { get { return m_numAchievementUpdates; } }
		public int NumLeaderboardUpdates { get { return m_numLeaderboardUpdates; } }

		private int m_numAchievementUpdates;
		private int m_numLeaderboardUpdates;
	}

	/// <summary>
	/// One achievement progress report for one player. PlayerID is empty for updates made before
	/// sign-in; ClaimUpdatesWithNoPlayerID later re-keys those to the authenticated player.
	/// </summary>
	private struct AchievementUpdate
	{
		private const string c_playerIDAttribute = "PlayerID";
		private const string c_achievementIDAttribute = "AchievementID";
		private const string c_percentAttribute = "Percent";

		public AchievementUpdate( string _playerID, string _achievementID, float _percentCompleted )
		{
			m_playerID = _playerID;
			m_achievementID = _achievementID;
			m_percentCompleted = _percentCompleted;
		}

		/// <summary>
		/// The field order must match the file layout. Changing it makes older caches misread
		/// unless c_cacheVersion also changes.
		/// </summary>
		public bool Serialise( ISerialiser _serialiser )
		{
			_serialiser.Serialise( ref m_playerID );
			_serialiser.Serialise( ref m_achievementID );
			_serialiser.Serialise( ref m_percentCompleted );
			return _serialiser.Sentinal();
		}

		// inline accessors
		public string PlayerID { get { return m_playerID; } }
		public string AchievementID { get { return m_achievementID; } }
		public float PercentCompleted { get { return m_percentCompleted; } }

		private string m_playerID;
		private string m_achievementID;
		private float m_percentCompleted;
	}

	/// <summary>
	/// One score report for one player. LowerIsBetter comes from the leaderboard's LowToHigh sort
	/// order when the update is created and is saved with the record, so merging after a reload
	/// needs no LeaderboardInfo.
	/// </summary>
	private struct LeaderboardUpdate
	{
		private const string c_playerIDAttribute = "PlayerID";
		private const string c_leaderboardIDAttribute = "LeaderboardID";
		private const string c_scoreAttribute = "Score";
		private const string c_lowerIsBetterAttribute = "LowerIsBetter";

		public LeaderboardUpdate(
			string _playerID,
			string _leaderboardID,
			long _score,
			bool _lowerIsBetter )
		{
			m_playerID = _playerID;
			m_leaderboardID = _leaderboardID;
			m_score = _score;
			m_lowerIsBetter = _lowerIsBetter;
		}

		public bool Serialise( ISerialiser _serialiser )
		{
			_serialiser.Serialise( ref m_playerID );
			_serialiser.Serialise( ref m_leaderboardID );
			_serialiser.Serialise( ref m_score );
			_serialiser.Serialise( ref m_lowerIsBetter );
			return _serialiser.Sentinal();
		}
		
		// inline accessors
		public string PlayerID { get { return m_playerID; } }
		public string LeaderboardID { get { return m_leaderboardID; } }
		public long Score { get { return m_score; } }
		public bool LowerIsBetter { get { return m_lowerIsBetter; } }
		
		private string m_playerID;
		private string m_leaderboardID;
		private long m_score;
		private bool m_lowerIsBetter;
	}
}
