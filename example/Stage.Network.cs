// The network part of the stage: the local-network test track, the debug menu's "Track 1
// Blockout". It is the small track with no racers of its own, a playable area, a main camera, a
// label of where each networked car is, and the NetworkManager whose GUI hosts ("Start Server")
// or joins ("Connect", to the address and port on its fields, 127.0.0.1:25000); each peer then
// network-instantiates the network client prefab (a NetworkView and a NetworkClient) and spawns
// its car.
using UnityEngine;

namespace Example
{
	public static partial class Stage
	{
		public const string c_networkScene = "Track_1_Blockout";
		public const string c_networkClientPrefab = "Prefabs/NetworkClient";
		public const string c_networkCameraPrefab = "Prefabs/Network/DynamicCamera";

		static partial void RegisterNetwork()
		{
			GameObject client = EngineHost.NewPrefab( c_networkClientPrefab );
			client.AddComponent<NetworkView>().stateSynchronization = NetworkStateSynchronization.Off;
			client.AddComponent<NetworkClient>();

			GameObject camera = EngineHost.NewPrefab( c_networkCameraPrefab );
			camera.AddComponent<Camera>();
			camera.AddComponent<DynamicCamera>();

			EngineHost.RegisterScene( c_networkScene, BuildNetworkTrack );
		}

		static void BuildNetworkTrack()
		{
			BuildTrack();

			GameObject area = new GameObject( "PlayableArea" );
			area.tag = "PlayableArea";
			area.transform.localScale = new Vector3( 120.0f, 1.0f, 100.0f );
			area.AddComponent<PlayableArea>();

			GameObject camera = new GameObject( "Main Camera" );
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<MainCamera>();
			new GameObject( "NetworkCars" ).AddComponent<NetworkCarsLabel>();
			NewRenderSettings();

			FinishLine finish = GameObject.Find( "FinishLine" ).GetComponent<FinishLine>();
			finish.m_spawnVehicles = false;
			finish.DynamicCamera = (GameObject)Resources.Load( c_networkCameraPrefab );

			NetworkManager manager = new GameObject( "NetworkManager" ).AddComponent<NetworkManager>();
			manager.m_networkClientPrefab = (GameObject)Resources.Load( c_networkClientPrefab );
			// the port a host listens on, as the scene would set it: $GAME_LISTEN_PORT if set
			int.TryParse( System.Environment.GetEnvironmentVariable( "GAME_LISTEN_PORT" ) ?? "25000", out manager.m_listenPort );
		}

		// Not the game's: shows where each networked car is, so that `show` tells that the other
		// peer's car moves
		public sealed class NetworkCarsLabel : MonoBehaviour
		{
			void OnGUI()
			{
				foreach ( NetworkView view in FindObjectsOfType( typeof( NetworkView ) ) )
				{
					if ( view.observed != null )
					{
						GUILayout.Label( ( view.isMine ? "own car" : "car of player " + view.owner ) + " at " + view.transform.position );
					}
				}
			}
		}
	}
}
