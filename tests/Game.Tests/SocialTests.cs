// The game service, the store and the social cache, through SocialManager and InAppPurchaseManager
// as the program joins them to the platform stand-ins.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class SocialTests : GameTest
{
	readonly List<string> m_scoreReports = new List<string>();
	readonly List<string> m_achievementReports = new List<string>();

	public SocialTests()
	{
		// the engine's persistent data folder exists on a device
		Directory.CreateDirectory( m_dataPath );
		PlatformHost.Reset();
		GameCenterManager.reportScoreFinished += OnScoreReported;
		GameCenterManager.reportAchievementFinished += OnAchievementReported;
	}

	public override void Dispose()
	{
		GameCenterManager.reportScoreFinished -= OnScoreReported;
		GameCenterManager.reportAchievementFinished -= OnAchievementReported;
		base.Dispose();
		PlatformHost.Reset();
	}

	void OnScoreReported( string _id )
	{
		m_scoreReports.Add( _id );
	}

	void OnAchievementReported( string _id )
	{
		m_achievementReports.Add( _id );
	}

	static SocialManager NewSocialManager()
	{
		return new GameObject( "RaceControl" ).AddComponent<SocialManager>();
	}

	static LeaderboardInfo Board( string _id, LeaderboardInfo.SortOrder _order )
	{
		LeaderboardInfo board = ScriptableObject.CreateInstance<LeaderboardInfo>();
		board.m_id = _id;
		board.m_sortOrder = _order;
		return board;
	}

	static AchievementInfo Achievement( string _id )
	{
		AchievementInfo achievement = ScriptableObject.CreateInstance<AchievementInfo>();
		achievement.m_id = _id;
		return achievement;
	}

	// the scores the service holds for the board, fetched through the game
	static List<long> Scores( SocialManager _social, LeaderboardInfo _board )
	{
		List<long> values = null;
		Assert.True( _social.RetreiveScores( ( _scores, _info, _success ) =>
		{
			Assert.True( _success );
			values = new List<long>();
			foreach ( GameCenterScore score in _scores )
			{
				values.Add( score.value );
			}
		}, _board, 1, 100 ) );
		Frames( 2 );
		Assert.NotNull( values );
		return values;
	}

	string CachePath
	{
		get { return Path.Combine( m_dataPath, "Social.cache" ); }
	}

	[Fact]
	public void UpdatesMadeSignedOutAreSentOnceSignedInKeepingTheBestScore()
	{
		PlatformHost.GameCenterAccount = false;
		SocialManager social = NewSocialManager();
		Frames( 2 );
		LeaderboardInfo time = Board( "board.time", LeaderboardInfo.SortOrder.LowToHigh );
		LeaderboardInfo nuts = Board( "board.nuts", LeaderboardInfo.SortOrder.HighToLow );
		Assert.True( social.UpdateScore( time, 5000 ) );
		Assert.True( social.UpdateScore( time, 4000 ) );
		Assert.True( social.UpdateScore( time, 4500 ) );
		Assert.True( social.UpdateScore( nuts, 30 ) );
		Assert.True( social.UpdateScore( nuts, 20 ) );
		Assert.True( social.UnlockAchievement( Achievement( "ach.tour" ) ) );
		Frames( 3 );
		Assert.Empty( m_scoreReports );
		Assert.Empty( m_achievementReports );

		PlatformHost.SignIn();
		Frames( 4 );

		Assert.Equal( new[] { "ach.tour" }, m_achievementReports );
		Assert.Equal( 2, m_scoreReports.Count );
		Assert.Equal( new long[] { 4000 }, Scores( social, time ) );
		Assert.Equal( new long[] { 30 }, Scores( social, nuts ) );
	}

	[Fact]
	public void AFailedScoreOrAchievementIsSentAgainAfterSigningInAgain()
	{
		SocialManager social = NewSocialManager();
		Frames( 3 );
		LeaderboardInfo time = Board( "board.time", LeaderboardInfo.SortOrder.LowToHigh );
		social.UpdateScore( time, 1234 );
		social.UnlockAchievement( Achievement( "ach.tour" ) );
		// the player signs out before the service answers: both reports fail
		PlatformHost.SignOut();
		Frames( 3 );
		Assert.Empty( m_scoreReports );
		Assert.Empty( m_achievementReports );

		PlatformHost.SignIn();
		Frames( 4 );

		Assert.Equal( new[] { "ach.tour" }, m_achievementReports );
		Assert.Equal( new long[] { 1234 }, Scores( social, time ) );
	}

	[Fact]
	public void UnsentUpdatesSurviveARestartThroughTheSocialCache()
	{
		PlatformHost.GameCenterAccount = false;
		SocialManager social = NewSocialManager();
		Frames( 2 );
		LeaderboardInfo time = Board( "board.time", LeaderboardInfo.SortOrder.LowToHigh );
		social.UpdateScore( time, 2500 );
		social.UnlockAchievement( Achievement( "ach.tour" ) );
		EngineHost.Shutdown();
		EngineHost.Reset();
		PlatformHost.Restart();
		Assert.True( File.Exists( CachePath ) );
		Assert.DoesNotContain( "board.time", System.Text.Encoding.UTF8.GetString( File.ReadAllBytes( CachePath ) ) );

		social = NewSocialManager();
		Frames( 2 );
		PlatformHost.SignIn();
		Frames( 4 );

		Assert.Equal( new[] { "ach.tour" }, m_achievementReports );
		Assert.Equal( new long[] { 2500 }, Scores( social, time ) );
		// nothing is left unsent, so the next shutdown removes the cache
		EngineHost.Shutdown();
		Assert.False( File.Exists( CachePath ) );
	}

	[Fact]
	public void QuittingWithAReportInFlightKeepsEveryUnsentScore()
	{
		SocialManager social = NewSocialManager();
		Frames( 3 );
		LeaderboardInfo time = Board( "board.time", LeaderboardInfo.SortOrder.LowToHigh );
		LeaderboardInfo nuts = Board( "board.nuts", LeaderboardInfo.SortOrder.HighToLow );
		social.UpdateScore( time, 3000, false );
		social.UpdateScore( nuts, 12, false );
		// one report at a time: the first is in flight when the app quits
		Assert.True( social.FlushUpdates() );
		EngineHost.Shutdown();
		EngineHost.Reset();
		PlatformHost.Restart();

		social = NewSocialManager();
		Frames( 4 );

		Assert.Equal( new long[] { 3000 }, Scores( social, time ) );
		Assert.Equal( new long[] { 12 }, Scores( social, nuts ) );
	}

	static ProductInfo Product( string _id )
	{
		ProductInfo product = ScriptableObject.CreateInstance<ProductInfo>();
		product.m_id = _id;
		product.m_handlerMethod = "AccessAllAreas";
		return product;
	}

	static InAppPurchaseManager NewStore( ProductInfo _product )
	{
		GameObject go = new GameObject( "IAP" );
		InAppPurchaseManager iap = go.AddComponent<InAppPurchaseManager>();
		iap.m_products = new[] { _product };
		return iap;
	}

	[Fact]
	public void APurchaseOnTheUnpaidStoreFailsAndBuysNothing()
	{
		ProductInfo product = Product( "product.allraces" );
		InAppPurchaseManager iap = NewStore( product );
		Frames( 2 );
		Assert.Same( iap, InAppPurchaseManager.Get );
		Assert.True( iap.IsProductAvailable( product ) );

		InAppPurchaseManager.PurchaseStatus? status = null;
		Assert.True( iap.Purchase( product, _status => status = _status ) );
		// one purchase at a time
		Assert.False( iap.Purchase( product, null ) );
		Run( 1.1f );

		Assert.Equal( InAppPurchaseManager.PurchaseStatus.Failed, status );
		Assert.False( iap.IsPurchased( product ) );
	}

	[Fact]
	public void RestoreBringsBackOnlyWhatTheAccountOwns()
	{
		ProductInfo product = Product( "product.allraces" );
		InAppPurchaseManager iap = NewStore( product );
		Frames( 2 );
		bool? restored = null;
		iap.RestoreCompletedTransactions( _success => restored = _success );
		Frames( 2 );
		Assert.True( restored );
		Assert.False( iap.IsPurchased( product ) );

		PlatformHost.MarkBought( "product.allraces" );
		iap.RestoreCompletedTransactions( null );
		Frames( 2 );
		Assert.True( iap.IsPurchased( product ) );
	}

	static PipeGUI_InstructorRateApp NewRatePrompt( PipeGUI_InstructorSpeech _speech )
	{
		PipeGUI_InstructorRateApp rateApp = new GameObject( "RateApp" ).AddComponent<PipeGUI_InstructorRateApp>();
		rateApp.m_speech = _speech;
		return rateApp;
	}

	[Fact]
	public void RatingNowOpensTheReviewPageWithTheAppIDAndIsNotAskedAgain()
	{
		Settings.PlayedCount = 40;
		Settings.Rated = 0;
		PipeGUI_InstructorSpeech speech = new GameObject( "Speech" ).AddComponent<PipeGUI_InstructorSpeech>();
		PipeGUI_InstructorRateApp rateApp = NewRatePrompt( speech );
		Run( 9.0f );
		Assert.True( speech.gameObject.active );

		rateApp.SendMessage( "OnRateNowSelected" );
		Run( 1.0f );
		Assert.Contains( EngineHost.Log, _line => _line.Contains( "[Application.OpenURL] " ) && _line.EndsWith( "&id=" + Singletonhood.AppSettings.AppID ) );
		Assert.False( speech.gameObject.active );

		// later plays: the prompt is not shown again
		Settings.PlayedCount = 41;
		Object.Destroy( rateApp.gameObject );
		NewRatePrompt( speech );
		Run( 9.0f );
		Assert.False( speech.gameObject.active );
	}
}
