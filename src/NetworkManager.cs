/*
 * Connects to a game or hosts one through a small on-screen panel, then starts the spawn flow.
 * Once connected, or once a server is initialised, it network-instantiates a NetworkClient prefab.
 * On the host it adds a NetworkServer and registers it as NetworkClient.s_server. It then asks the
 * client to spawn a vehicle with a fresh view ID. Disconnecting reloads the current scene and
 * clears the server reference.
 */
using UnityEngine;

public class NetworkManager : MonoBehaviour 
{
    public GameObject       m_networkClientPrefab;
    public TextAsset        m_ghostRecording;

    public string           m_remoteIP          = "127.0.0.1";
    public int              m_remotePort        = 25000;
    public int              m_listenPort        = 25000;

    void Awake()
    {
        // State updates are sent 30 times per second.
        Network.sendRate    = 30f;
    }

    void OnGUI()
    {
        GUILayout.Space(10);
        GUILayout.BeginHorizontal();

        GUILayout.Space(10);

        // Begin and End calls must stay paired; each branch closes the first row and opens a
        // second, which leaves one group for the final EndHorizontal.
        if (Network.peerType == NetworkPeerType.Disconnected)
        {
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Space(10);

            GUILayout.BeginVertical();
            if (GUILayout.Button("Connect"))
            {
                Network.Connect(m_remoteIP, m_remotePort);
            }
            if (GUILayout.Button("Start Server"))
            {
                // Allows up to 32 connections on m_listenPort, without NAT punchthrough.
                Network.InitializeServer(32, m_listenPort, false);
            }
            GUILayout.EndVertical();

            m_remoteIP      = GUILayout.TextField(m_remoteIP, GUILayout.MinWidth(100f));

            int remotePort;
            // The port field is parsed every GUI pass; text that is not a number leaves the last
            // valid port in place.
            if (int.TryParse(GUILayout.TextField(m_remotePort.ToString()), out remotePort))
            {
                m_remotePort = remotePort;
            }
        }
        else
        {
            GUILayout.Label("Local IP/port: " + Network.player.ipAddress + "/" + Network.player.port);
            GUILayout.Label(" - External IP/port: " + Network.player.externalIP + "/" + Network.player.externalPort);

            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();

            if (GUILayout.Button("Disconnect"))
            {
                // 200 is the disconnect timeout in milliseconds.
                Network.Disconnect(200);
            }
        }

        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();
    }

    void OnServerInitialized()
    {
        Debug.Log("==> Local IP/port is " + Network.player.ipAddress + "/" + Network.player.port + ". Use this on clients to connect directly.");

        // The host spawns its own vehicle through the same path as a connecting client.
        OnConnectedToServer();
    }

    void OnPlayerConnected(NetworkPlayer player)
    {
        Debug.Log("Player connected from " + player.ipAddress +":" + player.port);
    }

    void OnPlayerDisconnected(NetworkPlayer player)
    {
        Debug.Log ("Player disconnected from " + player.ipAddress + ":" + player.port);
    }
    
    void OnConnectedToServer()
    {
        Debug.Log("OnConnectedToServer");

        GameObject networkClientObject              = (GameObject)Network.Instantiate(m_networkClientPrefab, Vector3.zero, Quaternion.identity, 0);
        NetworkClient networkClient                 = networkClientObject.GetComponent<NetworkClient>();

        if (Network.isServer)
        {
            // Set before SpawnVehicle, so the host's call allocates the index directly instead of
            // sending an RPC to the server.
            NetworkClient.s_server                  = networkClientObject.AddComponent<NetworkServer>();
        }
        
        networkClient.SpawnVehicle(Network.AllocateViewID());
    }

    void OnDisconnectedFromServer()
    {
        Debug.Log("OnDisconnectedFromServer");

        Application.LoadLevel(Application.loadedLevel);

        NetworkClient.s_server                      = null;
    }
}
