// Stand-in for Netcode for GameObjects (Unity.Netcode) and its Unity Transport with relay data:
// one local NetworkManager that spawns the local player. The host's netcode scene is kept with its
// relay session in the cloud store, so a client that starts follows it there. Remote players are
// not simulated; the relay endpoint is never contacted.
using System;
using Unity.Netcode.Transports.UTP;
using Unity.Networking.Transport;
using Unity.Networking.Transport.Relay;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Networking.Transport
{
    public struct NetworkEndpoint
    {
        public string Address;
    }
}

namespace Unity.Networking.Transport.Relay
{
    public class RelayServerData
    {
        public Guid AllocationId;
        public NetworkEndpoint Endpoint;
        internal Guid Session; // the host allocation of the relay session

        /// <summary>
        /// The connectionType argument is ignored here, whereas the real constructor uses it to
        /// choose which of the allocation's relay server endpoints to use, such as "dtls" or "udp".
        /// </summary>
        public RelayServerData(Allocation allocation, string connectionType) : this(allocation.AllocationId, allocation.AllocationId) { }
        public RelayServerData(JoinAllocation allocation, string connectionType) : this(allocation.AllocationId, allocation.HostId) { }

        RelayServerData(Guid id, Guid session)
        {
            AllocationId = id;
            Session = session;
            Endpoint.Address = "127.0.0.1:7777"; // stand-in relay address
        }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        internal RelayServerData Relay;

        public void SetRelayServerData(RelayServerData serverData) { Relay = serverData; }
    }
}

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Owner }

    // Only owned objects exist locally, so the owner's writes are all there is.
    public class NetworkVariable<T>
    {
        public T Value { get; set; }

        /// <summary>
        /// Both permissions are ignored and the value is never sent to other clients, whereas
        /// Netcode checks writes against the write permission and keeps the value synchronised.
        /// </summary>
        public NetworkVariable(T value, NetworkVariableReadPermission readPerm, NetworkVariableWritePermission writePerm) { Value = value; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner { get; internal set; }

        public virtual void OnNetworkSpawn() { }
        public virtual void OnDestroy() { } // netcode's own clean-up is not simulated
    }

    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
    }

    public class NetworkSceneManager
    {
        readonly NetworkManager manager;

        internal NetworkSceneManager(NetworkManager manager) { this.manager = manager; }

        public void LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            if (!manager.IsServer)
            {
                Debug.LogWarning("[Netcode] Only the server can load a scene");
                return;
            }
            manager.Session(s => s.Scene = sceneName);
            // The loadSceneMode argument is ignored, so the scene always replaces the current one,
            // and the call returns nothing; Netcode also supports additive loads and returns a
            // SceneEventProgressStatus.
            SceneManager.LoadScene(sceneName);
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public NetworkConfig NetworkConfig = new NetworkConfig();
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }
        NetworkSceneManager scenes;
        GameObject player;

        public NetworkSceneManager SceneManager => scenes ??= new NetworkSceneManager(this);

        static NetworkManager() { Engine.Resetting += () => Singleton = null; }

        void Awake()
        {
            if (Singleton != null && Singleton != this)
            {
                Destroy(gameObject);
                return;
            }
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        void OnDestroy()
        {
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }

        public bool StartHost() => Begin(true, true);
        public bool StartServer() => Begin(true, false);
        public bool StartClient() => Begin(false, true);

        bool Begin(bool server, bool client)
        {
            if (IsListening)
            {
                Debug.LogWarning("[Netcode] Already running; call Shutdown first");
                return false;
            }
            RelaySession joined = null;
            if (!server)
            {
                // A client connects through the relay session its transport points at.
                joined = Session(s => { s.Clients++; return s; });
                if (joined == null)
                {
                    Debug.LogError("[Netcode] Client failed to connect: no relay session of a running host");
                    return false;
                }
            }
            IsServer = server;
            IsClient = client;
            IsListening = true;
            LocalClientId = joined?.Clients ?? 0;
            if (client && NetworkConfig.PlayerPrefab != null)
            {
                // Only this process's own player is spawned, and only when a PlayerPrefab is set.
                // Netcode's server spawns a player object for every client that connects.
                player = Instantiate(NetworkConfig.PlayerPrefab);
                DontDestroyOnLoad(player);
                var behaviours = player.GetComponentsInChildren<NetworkBehaviour>(true);
                foreach (var b in behaviours) b.IsOwner = true;
                foreach (var b in behaviours)
                {
                    try { b.OnNetworkSpawn(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            if (joined?.Scene != null) UnityEngine.SceneManagement.SceneManager.LoadScene(joined.Scene);
            return true;
        }

        public void Shutdown()
        {
            if (!IsListening) return;
            if (player != null) Destroy(player);
            // The host's end closes its relay session: its join code no longer joins.
            RelayServerData relay = Relay();
            if (IsServer && relay != null) RelayData.Change(d => d.Sessions.Remove(relay.Session));
            IsServer = IsClient = IsListening = false;
            LocalClientId = 0;
        }

        RelayServerData Relay()
        {
            var transport = GetComponent<UnityTransport>();
            return transport != null ? transport.Relay : null;
        }

        // Runs change on this manager's relay session in the store; default when there is none.
        internal T Session<T>(Func<RelaySession, T> change)
        {
            RelayServerData relay = Relay();
            if (relay == null) return default;
            return RelayData.Change(d => d.Sessions.TryGetValue(relay.Session, out RelaySession s) ? change(s) : default);
        }
    }
}
