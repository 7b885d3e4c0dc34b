using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Unity.Services.CloudSave;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Twitch lookups (stream info, images) with the linked account's token, else an app token, and
/// the player's registration data in Cloud Save.
/// </summary>
public static class NetworkTools
{
    public const string CLIENT_ID = "YOUR_TWITCH_CLIENT_ID";
    public const string CLIENT_SECRET = "YOUR_TWITCH_CLIENT_SECRET";
    private const string EMAIL_KEY = "email";
    private const string BIRTH_DATE_KEY = "dateOfBirth";

    /// <summary>
    /// The linked account's access token, set by TwitchAccountLink; Twitch calls carry it.
    /// </summary>
    public static string TwitchToken;
    private static string appToken;

    public static string TwitchAuthUrl => SettingsManager.GetSetting("TWITCH_AUTH_URL") ?? "https://id.twitch.tv/oauth2";
    private static string TwitchApiUrl => SettingsManager.GetSetting("TWITCH_API_URL") ?? "https://api.twitch.tv/helix";

    public static async Task<LobbyInfo> CollectStreamerInfo(string streamerName)
    {
        Dictionary<string, string> info = await LoadStreamInfo(streamerName);
        return new LobbyInfo
        {
            StreamTitle = info[LobbyManager.KEY_STREAM_TITLE],
            GameName = info[LobbyManager.KEY_GAME_TITLE],
            ProfilePictureURL = info[LobbyManager.KEY_PROFILE_IMAGE],
            ThumbnailURL = info[LobbyManager.KEY_THUMBNAIL_IMAGE]
        };
    }

    /// <summary>
    /// A live stream gives its title, game, preview and viewer count; offline, the channel's title
    /// and game and the user's offline image are used.
    /// </summary>
    public static async Task<Dictionary<string, string>> LoadStreamInfo(string streamerName)
    {
        string login = Uri.EscapeDataString(streamerName);
        JToken user = await GetTwitchData("users?login=" + login)
            ?? throw new Exception($"[NetworkTools] No Twitch user named {streamerName}");
        JToken stream = await GetTwitchData("streams?user_login=" + login);
        JToken channel = stream ?? await GetTwitchData("channels?broadcaster_id=" + (string)user["id"]);

        var info = new Dictionary<string, string>
        {
            { LobbyManager.KEY_STREAM_TITLE, (string)channel?["title"] },
            { LobbyManager.KEY_GAME_TITLE, (string)channel?["game_name"] },
            { LobbyManager.KEY_THUMBNAIL_IMAGE, (string)(stream?["thumbnail_url"] ?? user["offline_image_url"]) },
            { LobbyManager.KEY_PROFILE_IMAGE, (string)user["profile_image_url"] },
            { LobbyManager.KEY_IS_MATURE, stream != null && (bool)stream["is_mature"] ? "true" : "false" }
        };
        if (stream != null)
        {
            info[LobbyManager.KEY_VIEWER_COUNT] = (string)stream["viewer_count"];
        }
        return info;
    }

    /// <summary>
    /// Returns null when the image cannot be loaded.
    /// </summary>
    public static async Task<Sprite> LoadImageAsync(string url)
    {
        try
        {
            using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
            {
                await Send(request);
                if (request.result != UnityWebRequest.Result.Success)
                {
                    throw new Exception(request.error);
                }
                Texture2D texture = DownloadHandlerTexture.GetContent(request);
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[NetworkTools] Image {url} not loaded: {e.Message}");
            return null;
        }
    }

    public static async Task SaveRegistrationData(string email, string month, string day, string year)
    {
        // The inputs were validated as numbers; the birth date is kept as YYYY-MM-DD.
        await CloudSaveService.Instance.Data.Player.SaveAsync(new Dictionary<string, object>
        {
            { EMAIL_KEY, email.Trim() },
            { BIRTH_DATE_KEY, $"{int.Parse(year):0000}-{int.Parse(month):00}-{int.Parse(day):00}" }
        });
    }

    public static Task<string> LoadRegisteredEmail()
    {
        return LoadCloudString(EMAIL_KEY);
    }

    public static async Task<string> SaveEmail(string email)
    {
        await SaveCloudString(EMAIL_KEY, email);
        return email;
    }

    /// <summary>
    /// The player's string under key, or null when none is saved.
    /// </summary>
    public static async Task<string> LoadCloudString(string key)
    {
        var items = await CloudSaveService.Instance.Data.Player.LoadAsync(new HashSet<string> { key });
        return items.TryGetValue(key, out var item) ? item.Value.GetAsString() : null;
    }

    public static async Task SaveCloudString(string key, string value)
    {
        await CloudSaveService.Instance.Data.Player.SaveAsync(new Dictionary<string, object> { { key, value } });
    }

    /// <summary>
    /// Sends the request and parses its JSON answer; a failed request throws with its error and
    /// the answer's body.
    /// </summary>
    public static async Task<JObject> GetJson(UnityWebRequest request)
    {
        using (request)
        {
            await Send(request);
            if (request.result != UnityWebRequest.Result.Success)
            {
                throw new Exception($"{request.error} {request.downloadHandler.text}");
            }
            return JObject.Parse(request.downloadHandler.text);
        }
    }

    /// <summary>
    /// The first entry of a Helix answer's data, or null when it has none.
    /// </summary>
    private static async Task<JToken> GetTwitchData(string query)
    {
        UnityWebRequest request = UnityWebRequest.Get($"{TwitchApiUrl}/{query}");
        request.SetRequestHeader("Authorization", "Bearer " + (TwitchToken ?? await AppToken()));
        request.SetRequestHeader("Client-Id", CLIENT_ID);
        return (await GetJson(request))["data"].FirstOrDefault();
    }

    /// <summary>
    /// Twitch's client-credentials grant, asked once: public data for players without a linked account.
    /// </summary>
    private static async Task<string> AppToken()
    {
        return appToken ??= (string)(await GetJson(new UnityWebRequest($"{TwitchAuthUrl}/token?client_id={CLIENT_ID}" +
            $"&client_secret={CLIENT_SECRET}&grant_type=client_credentials", "POST") { downloadHandler = new DownloadHandlerBuffer() }))["access_token"];
    }

    /// <summary>
    /// The operation is not awaitable in this Unity, so its completed event ends the task (on the
    /// main thread).
    /// </summary>
    private static Task Send(UnityWebRequest request)
    {
        var done = new TaskCompletionSource<bool>();
        request.SendWebRequest().completed += _ => done.SetResult(true);
        return done.Task;
    }
}
