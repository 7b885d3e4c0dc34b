// Stand-in for Unity Cloud Save: each player's data, key -> JSON text of the value, in the cloud
// store ("cloudsave"), for the player signed in through the Authentication stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Stubs;
using Unity.Services.Authentication;
using Unity.Services.CloudSave.Models;
using Unity.Services.Core;
#pragma warning disable CS1998 // async without awaits: completes on the caller's thread

namespace Unity.Services.CloudSave.Models
{
    /// <summary>
    /// Only the value is kept; Unity's Item also carries the key and the write lock.
    /// </summary>
    public class Item
    {
        public Item(string json) { Value = new JsonObject(json); }

        public JsonObject Value { get; }
    }

    public class JsonObject
    {
        readonly string json;

        public JsonObject(string json) { this.json = json; }

        // The string itself for a JSON string, else the JSON text.
        public string GetAsString() => json.StartsWith('"') ? JsonConvert.DeserializeObject<string>(json) : json;
    }
}

namespace Unity.Services.CloudSave
{
    public class CloudSaveService
    {
        public static CloudSaveService Instance { get; } = new();
        public DataService Data { get; } = new();
    }

    public class DataService
    {
        public PlayerDataService Player { get; } = new();
    }

    public class PlayerDataService
    {
        class Saves
        {
            public Dictionary<string, Dictionary<string, string>> Players = new();
        }

        static string Me() => AuthenticationService.Instance.PlayerId
            ?? throw new RequestFailedException(51, "Access token is missing - ensure you are signed in through the Authentication SDK and try again.");

        static void Change(Action<Dictionary<string, string>> change)
        {
            string me = Me();
            CloudStore.Change<Saves>("cloudsave", s =>
            {
                if (!s.Players.TryGetValue(me, out var data)) s.Players[me] = data = new();
                change(data);
                if (data.Count == 0) s.Players.Remove(me);
            });
        }

        public async Task SaveAsync(IDictionary<string, object> data) =>
            Change(d => { foreach (var e in data) d[e.Key] = JsonConvert.SerializeObject(e.Value); });

        public async Task<Dictionary<string, Item>> LoadAsync(ISet<string> keys)
        {
            string me = Me();
            var data = CloudStore.Read<Saves>("cloudsave").Players.GetValueOrDefault(me) ?? new();
            return keys.Where(data.ContainsKey).ToDictionary(k => k, k => new Item(data[k]));
        }

        public async Task DeleteAsync(string key) => Change(d => d.Remove(key));

        public async Task DeleteAllAsync() => Change(d => d.Clear());
    }
}
