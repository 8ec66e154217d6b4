// Not a platform API: the host's handle on the platform stand-ins. The example and the tests set
// the device's game-service and cloud accounts, sign the player in or out, mark a product as owned
// by the store account, press an open dialog's button, restart the app, and reset everything.
using System.Collections.Generic;

public static class PlatformHost
{
	// the device has a game-service account signed in: authenticating succeeds only then
	public static bool GameCenterAccount = true;
	public static string PlayerID = "G:0000000001";
	public static string PlayerAlias = "Player";
	// the device is signed in to the cloud-documents service
	public static bool CloudAccount = true;
	// the device has Twitter and Facebook accounts: signing in to them succeeds only then (the host
	// signs one out by clearing it)
	public static bool TwitterAccount = true;
	public static bool FacebookAccount = true;
	// the folder of the cloud account's container, shared by the devices signed in to it; null for
	// one of the device's own under the save folder
	public static string CloudContainer;
	// the folder of the turn-based service's matches, shared by the programs that play them; null
	// for one of the device's own under the save folder
	public static string MatchFolder;

	// products the store account owns; nothing else is ever bought
	internal static readonly HashSet<string> s_bought = new HashSet<string>();

	// the player signs in to the game service from the device; the game is told
	public static void SignIn()
	{
		GameCenterAccount = true;
		if( !GameCenterBinding.s_authenticated )
		{
			GameCenterBinding.s_authenticated = true;
			GameCenterManager.Answer( GameCenterManager.OnPlayerAuthenticated );
		}
	}

	// the player signs out of the game service from the device; the game is told
	public static void SignOut()
	{
		GameCenterAccount = false;
		if( GameCenterBinding.s_authenticated )
		{
			GameCenterBinding.s_authenticated = false;
			GameCenterManager.Answer( GameCenterManager.OnPlayerLoggedOut );
		}
	}

	public static void MarkBought( string _productID )
	{
		s_bought.Add( _productID );
	}

	// presses the open dialog's confirm (true) or cancel (false) button; false when none is open
	public static bool AnswerDialog( bool _confirm )
	{
		return Platform.Answer( _confirm );
	}

	// the app ends and starts again: its sign-in to the game service and any open dialog end; the
	// services' data and what the device keeps stay
	public static void Restart()
	{
		GameCenterBinding.s_authenticated = false;
		Platform.Reset();
	}

	public static void Reset()
	{
		Restart();
		GameCenterAccount = true;
		PlayerID = "G:0000000001";
		PlayerAlias = "Player";
		CloudAccount = true;
		TwitterAccount = true;
		FacebookAccount = true;
		TwitterBinding.s_loggedIn = false;
		FacebookBinding.s_loggedIn = false;
		CloudContainer = null;
		MatchFolder = null;
		s_bought.Clear();
		GameCenterBinding.s_achievements.Clear();
		GameCenterBinding.s_scores.Clear();
		StoreKitBinding.s_savedTransactions.Clear();
		TurnBasedHost.Reset();
		LansaTra.Profiler.Enabled = false;
	}
}

namespace UnityEngine
{
	internal static partial class EngineHooks
	{
		static partial void ResetServices()
		{
			PlatformHost.Reset();
		}
	}
}
