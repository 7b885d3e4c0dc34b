// Stand-in for Unity Authentication: username/password and anonymous players in the cloud store
// ("auth"), the device's session token in the device folder, the signed-in player in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Stubs;
using Unity.Services.Core;
#pragma warning disable CS1998 // async without awaits: completes on the caller's thread

namespace Unity.Services.Authentication
{
    /// <summary>
    /// Only the username is filled in here; Unity's PlayerInfo also carries the player's id,
    /// creation time and linked identities.
    /// </summary>
    public class PlayerInfo
    {
        public string Username { get; internal set; }
    }

    public class AuthenticationException : RequestFailedException
    {
        public AuthenticationException(int errorCode, string message) : base(errorCode, message) { }
    }

    public interface IAuthenticationService
    {
        bool SessionTokenExists { get; }
        bool IsAuthorized { get; }
        string PlayerId { get; }
        string PlayerName { get; }
        PlayerInfo PlayerInfo { get; }
        Task SignUpWithUsernamePasswordAsync(string username, string password);
        Task SignInWithUsernamePasswordAsync(string username, string password);
        Task SignInAnonymouslyAsync();
        Task<PlayerInfo> GetPlayerInfoAsync();
        Task<string> GetPlayerNameAsync(bool autoGenerate);
        Task<string> UpdatePlayerNameAsync(string playerName);
        void SignOut(bool clearCredentials);
        Task DeleteAccountAsync();
    }

    public static class AuthenticationService
    {
        /// <summary>
        /// Usable at once in this stub; Unity's instance throws until UnityServices.InitializeAsync
        /// has completed.
        /// </summary>
        public static IAuthenticationService Instance { get; } = new StandInAuthentication();
    }

    // All players, shared by every process (the Friends stand-in reads names here).
    internal class Accounts
    {
        public Dictionary<string, Account> Players = new();
        public Dictionary<string, string> Sessions = new(); // session token -> player id

        public static Accounts Read() => CloudStore.Read<Accounts>("auth");

        public Account Named(string name) => Players.Values.FirstOrDefault(p => p.Name == name);

        public Account Add(Account a) => Players[a.Id] = a;
    }

    internal class Account
    {
        public string Id = Guid.NewGuid().ToString("N"), Username, Salt, Hash, Name;
    }

    internal class StandInAuthentication : IAuthenticationService
    {
        static string playerId; // signed-in player of this process
        static readonly string[] Adjectives = { "Brave", "Quiet", "Lucky", "Swift" }, Animals = { "Fox", "Owl", "Otter", "Lynx" };

        static StandInAuthentication() { UnityEngine.Engine.Resetting += () => playerId = null; }

        static string TokenFile => Path.Combine(Folders.Device, "session_token");
        public bool SessionTokenExists => File.Exists(TokenFile);
        public bool IsAuthorized => playerId != null;
        public string PlayerId => playerId;
        public string PlayerName => Me()?.Name;
        public PlayerInfo PlayerInfo => Me() is Account a ? new PlayerInfo { Username = a.Username } : null;

        Account Me() => playerId == null ? null : Accounts.Read().Players.GetValueOrDefault(playerId);

        static Account Mine(Accounts s) => s.Players.GetValueOrDefault(playerId ?? "") ?? throw new AuthenticationException(10001, "The player is not signed in.");

        static string Hash(string salt, string password) =>
            Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(password ?? "", Encoding.UTF8.GetBytes(salt), 10000, HashAlgorithmName.SHA256, 32));

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        // Signs in the player find picks (given the device's old token) and gives the device a new token.
        void Start(Func<Accounts, string, Account> find)
        {
            if (playerId != null) throw new AuthenticationException(10000, "Invalid state for this operation. The player is already signed in.");
            string old = SessionTokenExists ? File.ReadAllText(TokenFile) : "", token = Guid.NewGuid().ToString("N"), id = null;
            CloudStore.Change<Accounts>("auth", s => { id = find(s, old).Id; s.Sessions.Remove(old); s.Sessions[token] = id; });
            File.WriteAllText(TokenFile, token);
            playerId = id;
        }

        public async Task SignUpWithUsernamePasswordAsync(string username, string password)
        {
            string salt = Guid.NewGuid().ToString("N");
            Start((s, old) => s.Players.Values.Any(p => Same(p.Username, username))
                ? throw new AuthenticationException(10003, "Username already exists")
                : s.Add(new Account { Username = username, Salt = salt, Hash = Hash(salt, password) }));
        }

        public async Task SignInWithUsernamePasswordAsync(string username, string password) =>
            Start((s, old) => s.Players.Values.FirstOrDefault(p => Same(p.Username, username) && p.Hash == Hash(p.Salt, password))
                ?? throw new RequestFailedException(51, "Invalid username or password"));

        public async Task SignInAnonymouslyAsync() => Start((s, old) =>
        {
            if (old == "") return s.Add(new Account());
            if (s.Sessions.TryGetValue(old, out string id) && s.Players.TryGetValue(id, out Account a)) return a;
            File.Delete(TokenFile); // the service no longer knows it
            throw new AuthenticationException(10007, "Invalid session token");
        });

        public async Task<PlayerInfo> GetPlayerInfoAsync() => new PlayerInfo { Username = Mine(Accounts.Read()).Username };

        // The project always asks with autoGenerate: a player without a name gets one.
        public async Task<string> GetPlayerNameAsync(bool autoGenerate) => Name(null);

        public async Task<string> UpdatePlayerNameAsync(string playerName) =>
            Name(string.IsNullOrEmpty(playerName) || playerName.Length > 50 || playerName.Any(char.IsWhiteSpace)
                ? throw new AuthenticationException(10002, "Invalid player name") : playerName);

        // Gives the player wanted + '#' + four digits (unique), or keeps its name (made up if none) when wanted is null.
        static string Name(string wanted)
        {
            string name = null;
            CloudStore.Change<Accounts>("auth", s =>
            {
                Account a = Mine(s);
                if (wanted == null && a.Name != null) { name = a.Name; return; }
                var r = Random.Shared;
                do name = (wanted ?? Adjectives[r.Next(4)] + Animals[r.Next(4)]) + "#" + r.Next(10000).ToString("D4");
                while (s.Named(name) != null);
                a.Name = name;
            });
            return name;
        }

        // Without clearing the credentials the device keeps its session token.
        public void SignOut(bool clearCredentials)
        {
            playerId = null;
            if (!clearCredentials || !SessionTokenExists) return;
            string token = File.ReadAllText(TokenFile);
            CloudStore.Change<Accounts>("auth", s => s.Sessions.Remove(token));
            File.Delete(TokenFile);
        }

        public async Task DeleteAccountAsync()
        {
            CloudStore.Change<Accounts>("auth", s =>
            {
                s.Players.Remove(Mine(s).Id);
                foreach (var e in s.Sessions) if (e.Value == playerId) s.Sessions.Remove(e.Key);
            });
            SignOut(true);
        }
    }
}
