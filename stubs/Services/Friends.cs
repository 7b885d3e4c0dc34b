// Stand-in for Unity Friends: friendships, requests and blocks between players in the cloud store
// ("friends"); member names are the players' current names in the Authentication stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Stubs;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Friends.Exceptions;
using Unity.Services.Friends.Models;
#pragma warning disable CS1998 // async without awaits: completes on the caller's thread

namespace Unity.Services.Friends.Models
{
    public class Relationship
    {
        public Member Member { get; internal set; }
    }

    public class Member
    {
        public string Id { get; internal set; }
        public Profile Profile { get; internal set; }
    }

    public class Profile
    {
        public string Name { get; internal set; }
    }
}

namespace Unity.Services.Friends.Exceptions
{
    public class FriendsServiceException : RequestFailedException
    {
        public FriendsServiceException(int errorCode, string message) : base(errorCode, message) { }
    }
}

namespace Unity.Services.Friends
{
    public class FriendsService
    {
        const string Friend = "friend", Request = "request", Block = "block";

        // One relationship: a friendship (either way), a request From -> To, or From blocking To.
        record Link(string Type, string From, string To);

        class Links
        {
            public List<Link> All = new();
        }

        public static FriendsService Instance { get; } = new();

        static string Me() => AuthenticationService.Instance.PlayerId ?? throw new FriendsServiceException(51, "The player is not signed in.");

        static void Edit(Action<List<Link>, string> edit)
        {
            string me = Me();
            CloudStore.Change<Links>("friends", s => edit(s.All, me));
        }

        static bool Between(Link l, string a, string b) => l.From == a && l.To == b || l.From == b && l.To == a;

        // The other players of the signed-in player's links of a type (sent by it: from, received: to).
        static IReadOnlyList<Relationship> List(string type, bool from, bool to)
        {
            string me = Me();
            var players = Accounts.Read().Players;
            return CloudStore.Read<Links>("friends").All
                .Where(l => l.Type == type && (from && l.From == me || to && l.To == me))
                .Select(l => l.From == me ? l.To : l.From).Where(players.ContainsKey)
                .Select(id => new Relationship { Member = new Member { Id = id, Profile = new Profile { Name = players[id].Name } } })
                .ToList();
        }

        /// <summary>
        /// These lists are rebuilt from the store on every read, so changes made by another process
        /// show up at once. Unity Friends instead keeps its lists current through relationship
        /// events after InitializeAsync.
        /// </summary>
        public IReadOnlyList<Relationship> Friends => List(Friend, true, true);
        public IReadOnlyList<Relationship> IncomingFriendRequests => List(Request, false, true);
        public IReadOnlyList<Relationship> OutgoingFriendRequests => List(Request, true, false);

        /// <summary>
        /// This only checks that a player is signed in. Unity Friends also fetches the player's
        /// relationships and connects for notifications here.
        /// </summary>
        public async Task InitializeAsync() => Me();

        static void Known(string memberId)
        {
            if (memberId == Me()) throw new FriendsServiceException(55, "A player cannot add themselves.");
            if (!Accounts.Read().Players.ContainsKey(memberId ?? "")) throw new FriendsServiceException(54, "Player not found.");
        }

        public async Task AddFriendByNameAsync(string memberName) =>
            await AddFriendAsync(Accounts.Read().Named(memberName)?.Id ?? throw new FriendsServiceException(54, $"No player is named {memberName}."));

        // Sends a request, or accepts the member's request to this player (both become friends).
        public async Task AddFriendAsync(string memberId)
        {
            Known(memberId);
            Edit((all, me) =>
            {
                if (all.Any(l => l.Type == Block && Between(l, me, memberId))) throw new FriendsServiceException(53, "A block is in place between these players.");
                if (all.Remove(new Link(Request, memberId, me))) all.Add(new Link(Friend, me, memberId));
                else if (!all.Any(l => l.Type == Friend && Between(l, me, memberId)) && !all.Contains(new Link(Request, me, memberId)))
                    all.Add(new Link(Request, me, memberId));
            });
        }

        public async Task DeleteIncomingFriendRequestAsync(string memberId) => Edit((all, me) => all.Remove(new Link(Request, memberId, me)));

        public async Task DeleteOutgoingFriendRequestAsync(string memberId) => Edit((all, me) => all.Remove(new Link(Request, me, memberId)));

        public async Task DeleteFriendAsync(string memberId) => Edit((all, me) => all.RemoveAll(l => l.Type == Friend && Between(l, me, memberId)));

        // Blocks the member and drops any friendship or requests between the two.
        public async Task AddBlockAsync(string memberId)
        {
            Known(memberId);
            Edit((all, me) =>
            {
                all.RemoveAll(l => l.Type != Block && Between(l, me, memberId));
                if (!all.Contains(new Link(Block, me, memberId))) all.Add(new Link(Block, me, memberId));
            });
        }
    }
}
