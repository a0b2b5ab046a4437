/*
 * Keeps a static table of live clients by id and, when the first client is added, creates one
 * updater object whose Update drains each client's received queue on the main thread;
 * killConnection takes a client out of the table and closes it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace taurus.client
{
    /// <summary>
    /// Keeps the open clients and, on the main thread in its Update, hands on what their threads
    /// received.
    /// </summary>
    public class NetManager : MonoBehaviour
    {
        private static readonly Dictionary<int, TaurusClient> connections = new Dictionary<int, TaurusClient>();
        private static NetManager updater;

        internal static void addConnection(TaurusClient client)
        {
            connections[client.getId()] = client;
            if (updater == null)
            {
                updater = new GameObject("NetManager").AddComponent<NetManager>();
            }
        }

        public static void killConnection(int id)
        {
            if (connections.Remove(id, out TaurusClient client))
            {
                client.close();
            }
        }

        void Update()
        {
            // A copy is iterated because a callback run by handOn may call killConnection and
            // change the dictionary mid-loop.
            foreach (TaurusClient client in connections.Values.ToList())
            {
                client.handOn();
            }
        }
    }
}
