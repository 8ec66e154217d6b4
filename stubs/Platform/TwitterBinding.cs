// Stand-in for the Twitter plug-in's static binding: initialising it, the signed-in state, sign-in
// and posting a status with an image. Requests are answered through TwitterManager's events a frame
// later; sign-in succeeds while the device has an account (PlatformHost.TwitterAccount); a post is
// logged with its text and image path, and nothing is sent.
using System.IO;
using UnityEngine;

public static class TwitterBinding
{
	internal static bool s_loggedIn;

	public static void init( string _consumerKey, string _consumerSecret )
	{
		Debug.Log( "[Twitter] initialised" );
	}

	public static bool isLoggedIn()
	{
		return s_loggedIn && PlatformHost.TwitterAccount;
	}

	public static void login()
	{
		TwitterManager.Answer( () =>
		{
			s_loggedIn = PlatformHost.TwitterAccount;
			if( s_loggedIn )
			{
				Debug.Log( "[Twitter] signed in" );
				TwitterManager.OnLoginSucceeded();
			}
			else
			{
				TwitterManager.OnLoginFailed( "No Twitter account is signed in on this device" );
			}
		} );
	}

	// fails when not signed in by then or when the image cannot be read
	public static void post( string _text, string _imagePath )
	{
		TwitterManager.Answer( () =>
		{
			if( !isLoggedIn() )
			{
				TwitterManager.OnPostFailed( "Not signed in to Twitter" );
			}
			else if( !File.Exists(_imagePath) )
			{
				TwitterManager.OnPostFailed( "No image at " + _imagePath );
			}
			else
			{
				Debug.Log( string.Format("[Twitter] posted \"{0}\" with {1}", _text, _imagePath) );
				TwitterManager.OnPostSucceeded();
			}
		} );
	}
}
