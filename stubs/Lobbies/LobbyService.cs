// Stand-in for Unity Lobby's service (LobbyService.Instance / Lobbies.Instance): lobbies are kept
// in the cloud store ("lobbies"), read fresh on every call; the caller is the signed-in player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Stubs;
using Unity.Services.Authentication;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Lobbies
{
    public interface ILobbyService
    {
        Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options);
        Task<QueryResponse> QueryLobbiesAsync(QueryLobbiesOptions options);
        Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options);
        Task<Lobby> GetLobbyAsync(string lobbyId);
        Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options);
        Task RemovePlayerAsync(string lobbyId, string playerId);
        Task SendHeartbeatPingAsync(string lobbyId);
        Task<ILobbyEvents> SubscribeToLobbyEventsAsync(string lobbyId, LobbyEventCallbacks callbacks);
    }

    public static class LobbyService
    {
        public static ILobbyService Instance { get; } = new StandInLobbyService();
    }

    public static class Lobbies
    {
        public static ILobbyService Instance => LobbyService.Instance;
    }

    // The store, shared with the stand-in server (which writes data as the service account).
    public static class LobbyStore
    {
        internal class Table
        {
            public Dictionary<string, Lobby> Lobbies = new Dictionary<string, Lobby>();
            public Dictionary<string, DateTime> Heartbeats = new Dictionary<string, DateTime>();
        }

        // Unity's REST shape: camelCase names, visibility as "public"/"member".
        private static readonly JsonSerializerSettings RestJson = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()) }
        };

        internal static Table Read() => CloudStore.Read<Table>("lobbies");

        // Runs edit (if any) on the stored lobby under the store's lock; unknown id throws LobbyNotFound.
        internal static Lobby Edit(string lobbyId, Action<Lobby, Table> edit)
        {
            Lobby lobby = null;
            CloudStore.Change<Table>("lobbies", table =>
            {
                if (lobbyId == null || !table.Lobbies.TryGetValue(lobbyId, out lobby))
                    throw new LobbyServiceException(LobbyExceptionReason.LobbyNotFound, "Lobby not found: " + lobbyId);
                edit?.Invoke(lobby, table);
            });
            return lobby;
        }

        public static string UpdateData(string lobbyId, string key, string value, string visibility)
        {
            var options = Enum.Parse<DataObject.VisibilityOptions>(visibility, true);
            try
            {
                return JsonConvert.SerializeObject(Edit(lobbyId, (lobby, table) => lobby.Data[key] = new DataObject(options, value)), RestJson);
            }
            catch (LobbyServiceException)
            {
                return null;
            }
        }
    }

    internal class StandInLobbyService : ILobbyService
    {
        private static readonly HashSet<string> subscribed = new HashSet<string>();

        private static string Me => AuthenticationService.Instance.PlayerId;

        private static Task<T> Run<T>(Func<T> call)
        {
            try { return Task.FromResult(call()); }
            catch (Exception e) { return Task.FromException<T>(e); }
        }

        // A copy of the lobby as the caller may see it.
        private static Lobby Seen(Lobby lobby)
        {
            lobby = JsonConvert.DeserializeObject<Lobby>(JsonConvert.SerializeObject(lobby));
            bool member = lobby.Players.Exists(p => p.Id == Me);
            foreach (string key in lobby.Data.Keys.ToList())
                if (lobby.Data[key].Visibility == DataObject.VisibilityOptions.Member && !member)
                    lobby.Data.Remove(key);
            return lobby;
        }

        /// <summary>
        /// options.Player is ignored, so the host joins with no player data, unlike Unity.
        /// </summary>
        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options) => Run(() =>
        {
            var lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = lobbyName,
                LobbyCode = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant(),
                MaxPlayers = maxPlayers,
                IsPrivate = options.IsPrivate ?? false,
                HostId = Me,
                Created = DateTime.UtcNow,
                Players = { new Player { Id = Me } },
                Data = options.Data
            };
            CloudStore.Change<LobbyStore.Table>("lobbies", table => { table.Lobbies[lobby.Id] = lobby; });
            return Seen(lobby);
        });

        // Newest first, the order the project asks for.
        public Task<QueryResponse> QueryLobbiesAsync(QueryLobbiesOptions options) => Run(() => new QueryResponse
        {
            Results = LobbyStore.Read().Lobbies.Values.Where(l => !l.IsPrivate).OrderByDescending(l => l.Created).Take(options.Count).Select(Seen).ToList()
        });

        /// <summary>
        /// options is ignored; Unity takes the joining player's data from it.
        /// </summary>
        public Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options) => Run(() => Seen(LobbyStore.Edit(lobbyId, (lobby, table) =>
        {
            if (lobby.Players.Exists(p => p.Id == Me)) return;
            if (lobby.AvailableSlots <= 0) throw new LobbyServiceException(LobbyExceptionReason.LobbyFull, "Lobby is full");
            lobby.Players.Add(new Player { Id = Me });
        })));

        public Task<Lobby> GetLobbyAsync(string lobbyId) => Run(() => Seen(LobbyStore.Edit(lobbyId, null)));

        /// <summary>
        /// Only Data is applied; Unity also updates name, size, privacy and host from the options.
        /// </summary>
        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options) => Run(() => Seen(LobbyStore.Edit(lobbyId, (lobby, table) =>
        {
            if (lobby.HostId != Me) throw new LobbyServiceException(LobbyExceptionReason.Forbidden, "Only the host can update the lobby");
            foreach (var entry in options.Data)
            {
                if (entry.Value == null) lobby.Data.Remove(entry.Key);
                else lobby.Data[entry.Key] = entry.Value;
            }
        })));

        public Task RemovePlayerAsync(string lobbyId, string playerId) => Run(() =>
        {
            LobbyStore.Edit(lobbyId, (lobby, table) =>
            {
                if (playerId != Me && lobby.HostId != Me) throw new LobbyServiceException(LobbyExceptionReason.Forbidden, "Only the host can remove other players");
                lobby.Players.RemoveAll(p => p.Id == playerId);
                if (lobby.Players.Count == 0)
                {
                    table.Lobbies.Remove(lobbyId);
                    table.Heartbeats.Remove(lobbyId);
                }
                else if (lobby.HostId == playerId) lobby.HostId = lobby.Players[0].Id;
            });
            if (playerId == Me) subscribed.Remove(lobbyId); // a removed player's subscription ends
            return true;
        });

        /// <summary>
        /// Any caller may ping here; Unity accepts heartbeats only from the host.
        /// </summary>
        public Task SendHeartbeatPingAsync(string lobbyId) =>
            Run(() => LobbyStore.Edit(lobbyId, (lobby, table) => table.Heartbeats[lobbyId] = DateTime.UtcNow));

        public Task<ILobbyEvents> SubscribeToLobbyEventsAsync(string lobbyId, LobbyEventCallbacks callbacks) => Run<ILobbyEvents>(() =>
        {
            LobbyStore.Edit(lobbyId, null);
            if (!subscribed.Add(lobbyId))
                throw new LobbyServiceException(LobbyExceptionReason.AlreadySubscribedToLobby, "Already subscribed to lobby " + lobbyId);
            return new LobbyEvents();
        });

        // Events are not raised by the stand-in.
        private class LobbyEvents : ILobbyEvents { }
    }
}
