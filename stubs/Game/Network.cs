// Stand-in for the Mirror and kcp2k builds inside Big Walk's Assembly-CSharp: only the members that Direct Connect
// reads by name, and the KCP queue it flushes. See README.
using System.Collections.Generic;
using kcp2k;
using UnityEngine;

namespace Mirror
{
    /// <summary>The server side of a session.</summary>
    public static class NetworkServer
    {
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new();
        public static bool active;
        public static int tickRate = 30;
    }

    /// <summary>A player connected to this server.</summary>
    public sealed class NetworkConnectionToClient
    {
        /// <summary>"localhost" for the host's own player, else an IP address or an Epic id.</summary>
        public string address;

        public NetworkConnectionToClient(string address)
        {
            this.address = address;
        }
    }

    /// <summary>The client side of a session.</summary>
    public static class NetworkClient
    {
        public static bool isConnected;
        public static int sendRate = 30;

        public static void Disconnect()
        {
            isConnected = false;
            if (Transport.active is KcpTransport transport)
            {
                transport.client = null;
            }
        }
    }

    /// <summary>The scene's network manager, with its own copies of the rates.</summary>
    public sealed class NetworkManager : MonoBehaviour
    {
        public static NetworkManager? singleton;

        public int sendRate = 30;
        public int serverTickRate = 30;
    }

    /// <summary>A transport; each frame's late update runs the active one's client and server updates.</summary>
    public abstract class Transport : MonoBehaviour
    {
        public static Transport? active;

        public abstract void ClientLateUpdate();

        public abstract void ServerLateUpdate();

        private void LateUpdate()
        {
            if (active != this)
            {
                return;
            }

            if (NetworkClient.isConnected)
            {
                ClientLateUpdate();
            }

            if (NetworkServer.active)
            {
                ServerLateUpdate();
            }
        }
    }
}

namespace kcp2k
{
    /// <summary>The KCP transport, with its server's and its client's connections.</summary>
    public sealed class KcpTransport : Mirror.Transport
    {
        public KcpServer server = new();
        public KcpClient? client;

        /// <summary>Incoming data and kcp's own interval flush are not modelled.</summary>
        public override void ClientLateUpdate()
        {
        }

        /// <summary>Incoming data and kcp's own interval flush are not modelled.</summary>
        public override void ServerLateUpdate()
        {
        }
    }

    /// <summary>The server's connections.</summary>
    public sealed class KcpServer
    {
        public readonly Dictionary<int, KcpPeer> connections = new();
    }

    /// <summary>The client's connection to a server.</summary>
    public sealed class KcpClient
    {
        public readonly KcpPeer peer = new();
    }

    /// <summary>One end of a connection.</summary>
    public sealed class KcpPeer
    {
        public readonly Kcp kcp = new();
    }

    /// <summary>KCP's send queue: Send queues a message, Flush puts what is queued on the wire.</summary>
    public sealed class Kcp
    {
        private readonly Queue<byte[]> _queue = new();

        public readonly List<byte[]> wire = new();

        public void Send(byte[] data) => _queue.Enqueue(data);

        public void Flush()
        {
            while (_queue.Count > 0)
            {
                wire.Add(_queue.Dequeue());
            }
        }
    }
}
