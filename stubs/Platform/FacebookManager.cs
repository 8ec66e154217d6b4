// Stand-in for the Facebook plug-in's manager: the object, made by the plug-in when first used, that
// receives the service's answers a frame after the request and raises its sign-in ones as static
// events.
using System;
using UnityEngine;

public class FacebookManager : PluginManager<FacebookManager>
{
	private static GameObject s_object;

	public static event Action loginSucceeded;
	public static event Action<string> loginFailed;

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad( gameObject );
	}

	internal static void Request( Action _answer )
	{
		if( s_object == null )
		{
			s_object = new GameObject( "FacebookManager" );
			s_object.AddComponent<FacebookManager>();
		}
		Answer( _answer );
	}

	internal static void OnLoginSucceeded() { if( loginSucceeded != null ) loginSucceeded(); }
	internal static void OnLoginFailed( string _error ) { if( loginFailed != null ) loginFailed( _error ); }
}
