// Stand-in for Unity Lobby's models and options (Unity.Services.Lobbies[.Models]): plain data,
// stored as JSON in the cloud store by LobbyService.
using System;
using System.Collections.Generic;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Lobbies.Models
{
    public class Lobby
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string LobbyCode { get; set; }
        public int MaxPlayers { get; set; }
        public int AvailableSlots => MaxPlayers - Players.Count;
        public bool IsPrivate { get; set; }
        public string HostId { get; set; }
        public DateTime Created { get; set; }
        public List<Player> Players { get; set; } = new List<Player>();
        public Dictionary<string, DataObject> Data { get; set; } = new Dictionary<string, DataObject>();
    }

    public class Player
    {
        public string Id { get; set; }
    }

    public class DataObject
    {
        public enum VisibilityOptions { Public, Member }

        public DataObject(VisibilityOptions visibility, string value)
        {
            Visibility = visibility;
            Value = value;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
    }

    public class QueryOrder
    {
        public enum FieldOptions { Created }

        // The stand-in always orders newest first.
        public QueryOrder(bool asc, FieldOptions field) { }
    }

    public class QueryResponse
    {
        public List<Lobby> Results { get; set; }
    }
}

namespace Unity.Services.Lobbies
{
    public class CreateLobbyOptions
    {
        public bool? IsPrivate { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class QueryLobbiesOptions
    {
        public int Count { get; set; } = 10;
        public List<QueryOrder> Order { get; set; }
    }

    public class JoinLobbyByIdOptions { }

    public class UpdateLobbyOptions
    {
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class LobbyEventCallbacks { }

    public interface ILobbyEvents { }

    public enum LobbyExceptionReason
    {
        LobbyNotFound, LobbyFull, Forbidden,
        AlreadySubscribedToLobby, SubscriptionToLobbyLostWhileBusy, LobbyEventServiceConnectionError
    }

    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(LobbyExceptionReason reason, string message) : base(message)
        {
            Reason = reason;
        }

        public LobbyExceptionReason Reason { get; }
    }
}
