// Stand-in for the Twitter plug-in's static binding: only initialising it is used; nothing is sent.
using UnityEngine;

public static class TwitterBinding
{
	public static void init( string _consumerKey, string _consumerSecret )
	{
		Debug.Log( "[Twitter] initialised" );
	}
}
