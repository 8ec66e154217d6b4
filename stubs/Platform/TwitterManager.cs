// Stand-in for the Twitter plug-in's manager: the object that receives the service's answers and
// raises them as static events, a frame after the request, as the native side answers.
using System;
using UnityEngine;

public class TwitterManager : PluginManager<TwitterManager>
{
	public static event Action loginSucceeded;
	public static event Action<string> loginFailed;
	public static event Action postSucceeded;
	public static event Action<string> postFailed;

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad( gameObject );
	}

	internal static void OnLoginSucceeded() { if( loginSucceeded != null ) loginSucceeded(); }
	internal static void OnLoginFailed( string _error ) { if( loginFailed != null ) loginFailed( _error ); }
	internal static void OnPostSucceeded() { if( postSucceeded != null ) postSucceeded(); }
	internal static void OnPostFailed( string _error ) { if( postFailed != null ) postFailed( _error ); }
}
