/*
 * Spawns one vehicle per connected peer. The owner's SpawnVehicle call reaches the server, which
 * allocates a player index and broadcasts ClientSpawnVehicle, buffered, to all peers. Every peer
 * then builds a controllable vehicle for its own view ID or a ghost for any other. It attaches a
 * NetworkView observed by LocalNetworkGhost or RemoteNetworkGhost respectively. s_server is set
 * only on the host.
 */
using UnityEngine;

public class NetworkClient : MonoBehaviour 
{
    public static NetworkServer     s_server;

    private NetworkView             m_netView;

	void Awake () 
    {
        m_netView           = GetComponent<NetworkView>();
        enabled             = false;
	}

    [RPC]
    public void SpawnVehicle(NetworkViewID viewID)
    {
        // On the host this allocates an index and broadcasts. On a client it forwards the request
        // to the server, where this same method takes the host branch.
        if (s_server != null)
        {
            int playerIndex;

            playerIndex     = s_server.AllocatePlayer(m_netView.viewID);

            // AllBuffered keeps the call for peers that join later; NetworkServer removes it when
            // the player disconnects.
            m_netView.RPC("ClientSpawnVehicle", RPCMode.AllBuffered, viewID, playerIndex);
        }
        else
        {
            m_netView.RPC("SpawnVehicle", RPCMode.Server, viewID);
        }
    }

    [RPC]
    public void ClientSpawnVehicle(NetworkViewID viewID, int playerIndex)
    {
        FinishLine  finishLine              = FinishLine.Get();

        Vector3     spawnPosition           = finishLine.transform.position;
        Quaternion  spawnRotation           = finishLine.transform.rotation;

        GameObject  vehicle;

        // Only the peer owning this view ID gets a full vehicle and a camera that follows it.
        if (viewID.isMine)
        {            
            Vehicle newVehicle              = VehicleFactory.Create(VehicleFactory.Type.Default, playerIndex, playerIndex, spawnPosition, spawnRotation);

            vehicle                         = newVehicle.gameObject;

            GameObject finishLineCamera     = (GameObject)Instantiate(FinishLine.Get().DynamicCamera);
            DynamicCamera dynamicCamera     = finishLineCamera.GetComponent<DynamicCamera>();

            // Destroy the old camera.
            Destroy(GameObject.FindWithTag("MainCamera"));

            dynamicCamera.TrackObject(newVehicle, true);
        }
        else
        {
            vehicle                         = VehicleFactory.CreateGhost(playerIndex, playerIndex, spawnPosition, spawnRotation).gameObject;
        }

        NetworkView networkView             = vehicle.AddComponent<NetworkView>();
        // The allocated view ID is the same on every peer, linking each peer's copy of this
        // vehicle.
        networkView.viewID                  = viewID;
        // Unreliable state sync; the observed ghost component handles serialisation.
        networkView.stateSynchronization    = NetworkStateSynchronization.Unreliable;

        if (viewID.isMine)
        {
            Vehicle newVehicle              = vehicle.GetComponent<Vehicle>();

            // If we're the host, control the player's vehicle.
            if (Network.isServer)
            {
                VehicleFactory.AddAIController(newVehicle, AIDifficulty.Hard, false);
            }
            else
            {
                VehicleController vc    = vehicle.AddComponent<VehicleController>();
                vc.buttonName           = "Grapple0";
            }

            // The owner's vehicle sends its state, and every other peer's ghost receives it.
            networkView.observed        = vehicle.AddComponent<LocalNetworkGhost>();
        }
        else
        {
            networkView.observed        = vehicle.AddComponent<RemoteNetworkGhost>();
        }
    }
}
