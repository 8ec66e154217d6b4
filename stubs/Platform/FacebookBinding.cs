// Stand-in for the Facebook plug-in's static binding: the signed-in state, sign-in (answered through
// FacebookManager's events) and posting a message with an image (answered to the completion handler
// with an error, or null and the post's id). Answers come a frame later; sign-in succeeds while the
// device has an account (PlatformHost.FacebookAccount); a post is logged with its text and image
// path, and nothing is sent.
using System;
using System.IO;
using UnityEngine;

public static class FacebookBinding
{
	internal static bool s_loggedIn;
	internal static int s_posts;

	public static bool isLoggedIn()
	{
		return s_loggedIn && PlatformHost.FacebookAccount;
	}

	public static void login()
	{
		FacebookManager.Request( () =>
		{
			s_loggedIn = PlatformHost.FacebookAccount;
			if( s_loggedIn )
			{
				Debug.Log( "[Facebook] signed in" );
				FacebookManager.OnLoginSucceeded();
			}
			else
			{
				FacebookManager.OnLoginFailed( "No Facebook account is signed in on this device" );
			}
		} );
	}

	// fails when not signed in by then or when the image cannot be read
	public static void post( string _text, string _imagePath, Action<string, object> _completionHandler )
	{
		FacebookManager.Request( () =>
		{
			if( !isLoggedIn() )
			{
				_completionHandler( "Not signed in to Facebook", null );
			}
			else if( !File.Exists(_imagePath) )
			{
				_completionHandler( "No image at " + _imagePath, null );
			}
			else
			{
				Debug.Log( string.Format("[Facebook] posted \"{0}\" with {1}", _text, _imagePath) );
				_completionHandler( null, "post" + (++s_posts) );
			}
		} );
	}
}
