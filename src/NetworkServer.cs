/*
 * Tracks which player indices are in use on the host. A bit mask marks the taken indices, and a
 * list ties each index to its owner and client view ID. This lets a disconnect free the index and
 * remove that client's buffered RPCs and objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class NetworkServer : MonoBehaviour
{
    private struct Player
    {
        public NetworkPlayer            player;
        public NetworkViewID            clientViewID;
        public int                      index;
    }

    /// <summary>
    /// Bit n set means player index n is taken; e.g. with 0b101, index 1 is handed out next.
    /// </summary>
    private int                         m_playerMask                = 0;
    private List< Player >              m_players                   = new List<Player>();

    public int AllocatePlayer(NetworkViewID clientViewID)
    {
        int playerIndex;

        // Takes the lowest free slot, so indices freed by disconnects are reused.
        playerIndex                     = BitUtils.LowestZeroBitIndex(m_playerMask);
        m_playerMask                   |= (1 << playerIndex);

        Player player;

        player.player                   = clientViewID.owner;
        player.index                    = playerIndex;
        player.clientViewID             = clientViewID;

        m_players.Add(player);

        return playerIndex;
    }

    public void OnPlayerDisconnected(NetworkPlayer player) 
    {
        Debug.Log("Player disconnected from " + player.ipAddress + ":" + player.port);

        int count                   = m_players.Count;

        // Walks the list backwards so RemoveAt does not skip entries.
        while(count-- > 0)
        {
            if (m_players[count].player == player)
            {
                // Removes buffered RPCs sent through that client's view, including
                // ClientSpawnVehicle, so later joiners do not spawn this player's vehicle.
                Network.RemoveRPCs(m_players[count].clientViewID);

                m_playerMask       &= ~(1 << m_players[count].index);

                m_players.RemoveAt(count);
            }           
        }

        Network.RemoveRPCs(player);
        Network.DestroyPlayerObjects(player);
    }
}
