/*
 * Keeps one persistent manager that creates, joins, polls and leaves a Unity Lobby and ties it to
 * a Relay session whose join code is stored in the lobby's data. A host creates the lobby with
 * streamer details, subscribes to its events, allocates a relay and writes the code; a joiner
 * reads that code to connect as a client or, if none is usable, allocates a relay and becomes host
 * itself. Each frame Update drives a heartbeat and a poll that refresh the cached lobby, which the
 * other methods read. Relay-code rewrites outside CreateLobby go over HTTP with a service-account
 * token instead of the Lobbies SDK.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core.Environments;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.Networking;
using Vuplex.WebView;

public class LobbyManager : MonoBehaviour
{
    /// <summary>
    /// Seconds between heartbeat pings and between full lobby refreshes; both are counted down by
    /// Update only while a lobby is joined.
    /// </summary>
    [Header("Sync Timers")] public float HeartbeatTimerMax = 15f;
    public float LobbyUpdateTimerMax = 30f;
    /// <summary>
    /// Keys into the lobby's Data dictionary; CreateLobby writes them and FetchLobbyInfoAsync,
    /// JoinLobbyById and GetStreamerName read them, so a change here must match lobbies already
    /// created. The relay key's text also equals the RelayJoinCode field name that UpdateLobbyAsync
    /// serializes.
    /// </summary>
    public static string KEY_RELAY_JOIN_CODE = "RelayJoinCode";
    public static string KEY_STREAMER_NAME = "streamerName";
    public static string KEY_STREAM_TITLE = "streamTitle";
    public static string KEY_GAME_TITLE = "gameTitle";
    public static string KEY_PROFILE_IMAGE = "profileImageUrl";
    public static string KEY_THUMBNAIL_IMAGE = "thumbnailUrl";
    public static string KEY_VIEWER_COUNT = "viewerCount";
    public static string KEY_IS_CUSTOM = "isCustom";
    public static string KEY_IS_MATURE= "is_mature";


    /// <summary>
    /// Local copy of the lobby this player is in, or null when in none; CreateLobby, JoinLobbyById,
    /// the poll and UpdateCachedLobby replace it, and null makes the timers and most actions return
    /// early.
    /// </summary>
    private Lobby _joinedLobby;
    public Lobby JoinedLobby => _joinedLobby;

    public static LobbyManager Instance { get; private set; }
    /// <summary>
    /// Handlers passed to SubscribeToLobbyEventsAsync in CreateLobby; they are created in Start, so
    /// they exist only once the component has started.
    /// </summary>
    public LobbyEventCallbacks callbacks;
    // Start is called before the first frame update
    void Start()
    {
        // The newest LobbyManager wins: an older instance's whole GameObject is destroyed, taking
        // any lobby it had cached with it.
        if (Instance != null)
        {
            Debug.Log("[LobbyManager] Destroying old lobby manager...");
            Destroy(Instance.gameObject);
        }

        Instance = this;
        DontDestroyOnLoad(Instance);
        callbacks = new LobbyEventCallbacks();
    }

    private float heartbeatTimer;
    private float lobbyUpdateTimer;

    /// <summary>
    /// Runs every frame as async void; the heartbeat is awaited before the poll, and each makes a
    /// service call only once its own countdown drops below zero.
    /// </summary>
    public async void Update()
    {
        await HandleLobbyHeartbeat();
        await HandleLobbyPollForUpdates();
    }

    /// <summary>
    /// Throws rather than returning null both when no lobby is joined and when the cached data
    /// lacks the streamer key.
    /// </summary>
    public string GetStreamerName()
    {
        if (_joinedLobby == null)
        {
            throw new Exception("Can't retrieve streamer name. Player not in the Lobby");
        }
        if (JoinedLobby.Data.ContainsKey(KEY_STREAMER_NAME))
        {
            return JoinedLobby.Data[KEY_STREAMER_NAME].Value;
        }
        throw new Exception("StreamerName not found in lobby data");
    }
    /// <summary>
    /// True only when the key exists and its value is neither null nor empty, so a key written with
    /// an empty string counts as missing.
    /// </summary>
    private bool HasKeyAndValue(Dictionary<string, DataObject> data, string key)
    {
        return data.ContainsKey(key) && !string.IsNullOrEmpty(data[key].Value);
    }

    /// <summary>
    /// Builds display info for any lobby, joined or not; the streamer name key is required and its
    /// absence throws before any lookup.
    /// </summary>
    public async Task<LobbyInfo> FetchLobbyInfoAsync(Lobby lobby)
    {
        if (!lobby.Data.ContainsKey(LobbyManager.KEY_STREAMER_NAME))
        {
            throw new Exception("Lobby without streamer tag");
        }
        string streamerName = lobby.Data[LobbyManager.KEY_STREAMER_NAME].Value;

        LobbyInfo lobbyInfo = new LobbyInfo();
        // If even one of the four stream fields is missing or empty, all four come from
        // NetworkTools.CollectStreamerInfo by streamer name and none from the lobby; with all four
        // present no network lookup is made.
        if (!HasKeyAndValue(lobby.Data, LobbyManager.KEY_STREAM_TITLE) ||
            !HasKeyAndValue(lobby.Data, LobbyManager.KEY_GAME_TITLE) ||
            !HasKeyAndValue(lobby.Data, LobbyManager.KEY_PROFILE_IMAGE) ||
            !HasKeyAndValue(lobby.Data, LobbyManager.KEY_THUMBNAIL_IMAGE))
        {
            Debug.LogWarning("[LobbyManager] Missing stream info keys. Fetching via NetworkTools...");
            lobbyInfo = await NetworkTools.CollectStreamerInfo(streamerName);
        }
        else
        {
            lobbyInfo.StreamTitle = lobby.Data[LobbyManager.KEY_STREAM_TITLE].Value;
            lobbyInfo.GameName = lobby.Data[LobbyManager.KEY_GAME_TITLE].Value;
            lobbyInfo.ThumbnailURL = lobby.Data[LobbyManager.KEY_THUMBNAIL_IMAGE].Value;
            lobbyInfo.ProfilePictureURL = lobby.Data[LobbyManager.KEY_PROFILE_IMAGE].Value;
        }

        return lobbyInfo;
    }
    public async Task<List<Lobby>> QueryLobbies()
    {
        try
        {
            // Asks for at most 25 lobbies ordered by creation time with ascending set to false, so
            // the newest come first.
            QueryLobbiesOptions queryLobbiesOption = new QueryLobbiesOptions()
            {
                Count = 25,
                Order = new List<QueryOrder>()
                {
                    new QueryOrder(false, QueryOrder.FieldOptions.Created)
                },
            };

            QueryResponse response = await Lobbies.Instance.QueryLobbiesAsync(queryLobbiesOption);
            Debug.Log("[LobbyManager] Lobbies found: " + response.Results.Count);
            return response.Results;
        }
        catch (LobbyServiceException e)
        {
            throw e;
        }
    }

    public async Task CreateLobby(LobbyConfig lobbyConfig)
    {
        // Only one lobby at a time: creating while the cache is set throws before any service
        // call.
        if (_joinedLobby != null)
        {
            throw new Exception("Trying to create lobby, while in the lobby");
        }
        try
        {
            // Stream details are looked up before the lobby exists so they can be written into its
            // data at creation.
            LobbyInfo lobbyInfo = await NetworkTools.CollectStreamerInfo(lobbyConfig.StreamerName);
            Debug.Log(lobbyInfo);
            // The relay code starts as "0" with member visibility, so only players inside the
            // lobby can read it; the streamer name, flags and stream details are public so lobby
            // queries can show them.
            CreateLobbyOptions options = new CreateLobbyOptions()
            {
                IsPrivate = lobbyConfig.IsPrivate,
                Data = new Dictionary<string, DataObject>
                {
                    {
                        KEY_RELAY_JOIN_CODE,
                        new DataObject(DataObject.VisibilityOptions.Member, "0")
                    },
                    {
                        KEY_STREAMER_NAME,
                        new DataObject(DataObject.VisibilityOptions.Public, lobbyConfig.StreamerName)
                    },
                    {
                        KEY_IS_CUSTOM, new DataObject(DataObject.VisibilityOptions.Public, "true")
                    },
                    {
                        KEY_IS_MATURE, new DataObject(DataObject.VisibilityOptions.Public, "true")
                    },
                    {
                        KEY_GAME_TITLE,  new DataObject(DataObject.VisibilityOptions.Public, lobbyInfo.GameName)
                    },
                    {
                        KEY_PROFILE_IMAGE,  new DataObject(DataObject.VisibilityOptions.Public, lobbyInfo.ProfilePictureURL)
                    }
                    
                    ,
                    {
                        KEY_STREAM_TITLE,  new DataObject(DataObject.VisibilityOptions.Public, lobbyInfo.StreamTitle)
                    },
                    {
                        KEY_THUMBNAIL_IMAGE,  new DataObject(DataObject.VisibilityOptions.Public, lobbyInfo.ThumbnailURL)
                    }
                }
            }; 
            Lobby lobby = await LobbyService.Instance.CreateLobbyAsync(lobbyConfig.LobbyName, lobbyConfig.MaxPlayers, options);
            // The cache is set as soon as the lobby exists, so the heartbeat starts keeping it
            // alive while the subscription and relay steps below are still awaited.
            _joinedLobby = lobby;
            Debug.Log("[LobbyManager] Created Lobby!");
            PrintLobbyInfo(_joinedLobby);

            //Subscribe to lobby callbacks
            try
            {
                await Lobbies.Instance.SubscribeToLobbyEventsAsync(_joinedLobby.Id, callbacks);
            }
            catch (LobbyServiceException ex)
            {
                // An existing subscription is only logged and creation continues; every other
                // subscription error is rethrown and reaches the outer handler.
                switch (ex.Reason)
                {
                    case LobbyExceptionReason.AlreadySubscribedToLobby:
                        Debug.LogWarning(
                            $"Already subscribed to lobby[{_joinedLobby.Id}]. We did not need to try and subscribe again. Exception Message: {ex.Message}");
                        break;
                    case LobbyExceptionReason.SubscriptionToLobbyLostWhileBusy:
                        Debug.LogError($"Subscription to lobby events was lost while it was busy trying to subscribe. Exception Message: {ex.Message}");
                        throw;
                    case LobbyExceptionReason.LobbyEventServiceConnectionError:
                        Debug.LogError($"Failed to connect to lobby events. Exception Message: {ex.Message}");
                        throw;
                    default: throw;
                }
            }


            Debug.Log("[LobbyManager] Starting Game");
            // The relay is sized by the lobby's MaxPlayers as the service returned it, and its
            // join code then replaces the placeholder through the Lobbies SDK.
            string relayJoinCode = await RelayManager.CreateRelay(_joinedLobby.MaxPlayers);

            lobby = await Lobbies.Instance.UpdateLobbyAsync(
                _joinedLobby.Id,
                new UpdateLobbyOptions
                {
                    Data = new Dictionary<string, DataObject>
                    {
                        {
                            KEY_RELAY_JOIN_CODE,
                            new DataObject(DataObject.VisibilityOptions.Member, relayJoinCode)
                        }
                    }
                });

            Debug.Log($"[LobbyManager] Lobby {KEY_RELAY_JOIN_CODE} updated to: {lobby.Data[LobbyManager.KEY_RELAY_JOIN_CODE].Value}!");
            // The lobby returned by the update, which carries the new code, becomes the cache.
            _joinedLobby = lobby;
        }
        catch (LobbyServiceException ex)
        {
            // On a lobby service error the cache is cleared, so a later create or join is not
            // blocked by the guard above; the error is rethrown.
            _joinedLobby = null;
            throw ex;
        }
    }

    public async Task JoinLobbyById(Lobby lobby)
    {
        try
        {
            // Already being in a lobby makes the call return silently instead of throwing as
            // CreateLobby does.
            if (_joinedLobby != null) return;

            _joinedLobby = await LobbyService.Instance.JoinLobbyByIdAsync(lobby.Id, null);
            PrintLobbyInfo(_joinedLobby);

            // A code counts as usable only if the key exists and its value is neither empty nor
            // the literal "joinCodeVal"; otherwise this player takes over hosting.
            if (_joinedLobby.Data.ContainsKey(KEY_RELAY_JOIN_CODE) &&
                _joinedLobby.Data[KEY_RELAY_JOIN_CODE].Value != "" && _joinedLobby.Data[KEY_RELAY_JOIN_CODE].Value != "joinCodeVal")
            {
                Debug.Log("[LobbyManager] Joining Relay with joinCode: " + _joinedLobby.Data[KEY_RELAY_JOIN_CODE].Value);
               

                // A non-null result from JoinRelayAsClient is handled as failure: with exactly two
                // players in the lobby the stored code is cleared so the next joiner recreates the
                // relay, then this player leaves, the loading fade-out runs and the method returns
                // without refreshing the cache.
                if (await RelayManager.JoinRelayAsClient(_joinedLobby.Data[KEY_RELAY_JOIN_CODE].Value) != null)
                {
                    //skip rest && handle invalid relayCode
                    if (_joinedLobby.Players.Count == 2)
                    {
                        Debug.Log("[LobbyManager] Resetting lobby's invalid join code");
                        await UpdateLobbyRelayCodeAsync(""); //remove Code
                    }
                    Debug.Log("[LobbyManager] Leaving Lobby due to invalid relay code");
                    await LeaveLobby();
                    LoadingTransitionManager.Instance.FadeOut();
                    return;
                }
            }
            else
            {
                Debug.LogWarning("[LobbyManager] Lobby does not have relay data.");
                // With no usable code the joining player allocates a relay, writes its code and
                // starts as host through RecreateRelayAsync.
                await RecreateRelayAsync();
            }

            // Reloads the lobby after the relay step so the cache shows any code written
            // meanwhile, including by UpdateLobbyRelayCodeAsync, which does not touch the cache
            // itself.
            await UpdateCachedLobby();
            Debug.Log("[LobbyManager] Joined lobby by ID " + _joinedLobby.Id + " " + _joinedLobby.Name);
        }
        catch (LobbyServiceException ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Replaces the cache with a fresh copy from the service; does nothing when no lobby is joined.
    /// </summary>
    public async Task UpdateCachedLobby()
    {
        if (_joinedLobby == null) return;
        Debug.Log("[LobbyManager] Updating Cached Lobby");
        _joinedLobby = await LobbyService.Instance.GetLobbyAsync(_joinedLobby.Id);
    }

    public async Task LeaveLobby()
    {
        if (_joinedLobby == null)
        {
            Debug.LogWarning("[LobbyManager] No lobby to leave.");
            return;
        }

        try
        {
            Debug.Log("[LobbyManager] Leaving lobby " + _joinedLobby.Id);

            // Teardown order: chat, the host's relay code, Vivox, the web view's browser process,
            // then removal from the lobby; the cache is cleared and networking shut down only
            // after all of these succeed, so a thrown error leaves the lobby cached.
            if (ChatManager.Instance?.IsConnected ?? false)
                ChatManager.Instance.LeaveChat();

            // Netcode gives the host's local client the id 0, so only the host clears the stored
            // code, leaving the lobby to be rehosted by the next joiner.
            if (NetworkManager.Singleton.LocalClientId == 0)
            {
                Debug.Log("[LobbyManager] Clearing lobby join code");
                await UpdateLobbyRelayCodeAsync("");

            }
            await VivoxService.Instance.LogoutAsync();
            await StandaloneWebView.TerminateBrowserProcess();
            await Lobbies.Instance.RemovePlayerAsync(_joinedLobby.Id,
                AuthenticationService.Instance.PlayerId);

            _joinedLobby = null;
            NetworkManager.Singleton.Shutdown();
        }
        catch (LobbyServiceException ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Pings when the countdown goes negative, then resets it; the timer starts at 0, so the first
    /// ping goes out on the first frame after a lobby is cached. With the default 15 at 60 frames
    /// per second, a ping follows about every 900 frames.
    /// </summary>
    public async Task HandleLobbyHeartbeat()
    {
        if (_joinedLobby == null) return;

        heartbeatTimer -= Time.deltaTime;
        if (heartbeatTimer < 0f)
        {
            heartbeatTimer = HeartbeatTimerMax;
            await LobbyService.Instance.SendHeartbeatPingAsync(_joinedLobby.Id);
        }
    }

    /// <summary>
    /// Same countdown pattern as the heartbeat, but replaces the cache with the lobby fetched from
    /// the service, every 30 seconds by default, so changes by other players show up here no
    /// sooner.
    /// </summary>
    async Task HandleLobbyPollForUpdates()
    {
        if (_joinedLobby == null) return;
        lobbyUpdateTimer -= Time.deltaTime;
        if (lobbyUpdateTimer < 0f)
        {
            lobbyUpdateTimer = LobbyUpdateTimerMax;
            _joinedLobby = await LobbyService.Instance.GetLobbyAsync(_joinedLobby.Id);
        }
    }

    /// <summary>
    /// Used when a joined lobby has no usable relay code: allocates a relay sized to MaxPlayers,
    /// stores its code through the service-account path, then starts this player as host and loads
    /// the game scene.
    /// </summary>
    public async Task RecreateRelayAsync()
    {
        if (_joinedLobby == null)
        {
            Debug.LogWarning("Can't recreate relay. Not connected to lobby");
            return;
        }
        try
        {
            Debug.Log("[LobbyManager] Creating A New Relay");
            string relayCode = await RelayManager.CreateRelayAllocation(_joinedLobby.MaxPlayers);
            Debug.Log("[LobbyManager] Update The Lobby Data w/ Relay Code : " + relayCode);
            if (!await UpdateLobbyRelayCodeAsync(relayCode))
            {
                // Nobody could join a host whose relay code the lobby does not hold.
                await LeaveLobby();
                throw new Exception("Lobby relay code update failed");
            }
            Debug.Log("[LobbyManager] Lobby Relay Updated. Starting as Host...");
            NetworkManager.Singleton.StartHost();
            SceneTransitionManager.Instance.SwitchScene(SceneTransitionManager.Scene.GameScene);
        }
        catch ( LobbyServiceException ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Returns false when the lobby was not updated.
    /// </summary>
    private async Task<bool> UpdateLobbyRelayCodeAsync(string relayCode)
    {
        // Project variables; the service account comes from the settings, not from the build.
        Debug.Log("[WebRequest] Started");
        // Key id and secret come from SettingsManager, each falling back to a fixed default when
        // the setting is absent, and are joined as id:secret, UTF-8 encoded and Base64 encoded for
        // the Basic Authorization header of the token exchange.
        string keyID = SettingsManager.GetSetting("SERVICE_ACCOUNT_KEY_ID") ?? "YOUR_SERVICE_ACCOUNT_KEY_ID";
        string keySecret = SettingsManager.GetSetting("SERVICE_ACCOUNT_SECRET") ?? "YOUR_SERVICE_ACCOUNT_SECRET";
        string keyBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(keyID + ":" + keySecret));
        string projectId = "YOUR_PROJECT_ID"; //Project ID
        string environmentId = "YOUR_ENVIRONMENT_ID"; //Environment ID

        Debug.Log("[UpdateLobbyDataAsync] keyBase64 prepared");
        try
        {
            // Two requests in sequence: the token exchange turns the credentials into an access
            // token, and the lobby update uses it with the key id as service-id. Any exception
            // from either is caught, logged and turned into false, which RecreateRelayAsync uses
            // to abandon the lobby and JoinLobbyById and LeaveLobby ignore.
            TokenExchangeResponse token = await TokenExchangeAsync(keyBase64, projectId, environmentId);
            Debug.Log("[UpdateLobbyDataAsync] Token Exchange Successful");

            // The lobby returned by the update is discarded, so the cache keeps the old code until
            // the next poll or UpdateCachedLobby.
            await UpdateLobbyAsync(_joinedLobby.Id, relayCode, token, keyID);
            Debug.Log($"[UpdateLobbyDataAsync] Lobby Updated");
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"Token Exchange Failed: {e.Message}");
            return false;
        }
    }

    private async Task<TokenExchangeResponse> TokenExchangeAsync(string keyBase64, string projectId, string environmentId)
    {
        // The base URL is the UNITY_SERVICES_URL setting or, when absent, the public Unity
        // Services endpoint; project and environment ids travel as query parameters.
        string url = $"{SettingsManager.GetSetting("UNITY_SERVICES_URL") ?? "https://services.api.unity.com"}/auth/v1/token-exchange?projectId={projectId}&environmentId={environmentId}";
        Debug.Log($"[TokenExchangeAsync] {url}");  

        // The request body sets no scopes.
        var payload = new TokenExchangeRequest()
        {

        };
        string jsonData = JsonUtility.ToJson(payload);
        // WebRequests.PostJson reports through callbacks, so a TaskCompletionSource turns it into
        // an awaitable task: the error callback faults the task and the success callback completes
        // it with the parsed token.
        var tcs = new TaskCompletionSource<TokenExchangeResponse>();
        WebRequests.PostJson(
            url,
            unityWebRequest =>
            {
                Debug.Log($"[TokenExchangeAsync] SetHeader");
                unityWebRequest.SetRequestHeader("Authorization", $"Basic {keyBase64}");
                Debug.Log("[TokenExchangeAsync] SetHeader Done");
            },
            jsonData,
            error =>
            {
                Debug.LogError($"[TokenExchangeAsync] Token Response Error: {error}");
                tcs.SetException(new Exception(error));
            },
            response =>
            {
                Debug.Log("[TokenExchangeAsync] Token Response Success");
            
                // JsonUtility fills only fields whose names match the JSON, so a reply without
                // accessToken yields a token whose accessToken is null.
                TokenExchangeResponse result = JsonUtility.FromJson<TokenExchangeResponse>(response);
                tcs.SetResult(result);
            }
        );

        return await tcs.Task;
    }

    /// <summary>
    /// Sends only the relay code entry, with member visibility, so no other key of the lobby's data
    /// is part of the request.
    /// </summary>
    private async Task<Lobby> UpdateLobbyAsync(string lobbyId, string relayCode, TokenExchangeResponse Token, string serviceId)
    {
        string url = $"{SettingsManager.GetSetting("UNITY_LOBBY_URL") ?? "https://lobby.services.api.unity.com"}/v1/{lobbyId}";
        // Construct JSON data

        JoinCodeData joincodeData = new JoinCodeData()
        {
            value = relayCode,
            visibility = "member"
        };
        // Serializes to {"data":{"RelayJoinCode":{"value":...,"visibility":"member"}}};
        // JsonUtility uses field names as JSON keys, so the RelayJoinCode field name is what
        // selects the data key.
        LobbyData lobbyData = new LobbyData()
        {
            RelayJoinCode = joincodeData
        };
        LobbyJson lobbyJson = new LobbyJson()
        {
            data = lobbyData
        };

        string jsonData = JsonUtility.ToJson(lobbyJson);
        Debug.Log($"[UpdateLobbyAsync] Sending request to: {url}\n Data:{jsonData}");
        var tcs= new TaskCompletionSource<Lobby>();
        WebRequests.PostJson(
            url,
            unityWebRequest =>
            {
                // The bearer token from the exchange and the service account key id as service-id
                // authorize the call.
                unityWebRequest.SetRequestHeader("Authorization", $"Bearer {Token.accessToken}");
                unityWebRequest.SetRequestHeader("service-id", serviceId);
                unityWebRequest.SetRequestHeader("Content-Type", "application/json");
                Debug.Log($"[UpdateLobbyAsync] SetHeader Done:- \nservice-id:{unityWebRequest.GetRequestHeader("service-id")}");
            },
            jsonData,
            error =>
            {
                Debug.Log($"[LobbyManager] Lobby Update Error: {error}");
                tcs.SetException(new Exception(error));
            },
            json =>
            {
                Debug.Log($"[LobbyManager] Lobby Update Success: {json}");
                var result = JsonUtility.FromJson<Lobby>(json);
                tcs.SetResult(result);
            });
        return await tcs.Task;
    }

    /// <summary>
    /// Serializable shapes for JsonUtility; their field names are the JSON keys sent to or read
    /// from the web APIs, so renaming a field changes the wire format.
    /// </summary>
    [System.Serializable]
    public class TokenExchangeResponse
    {
        public string accessToken;
    }

    [System.Serializable]
    public class TokenExchangeRequest
    {
        public string[] scopes;
    }

    [System.Serializable]
    public class JoinCodeData
    {
        public string value;
        public string visibility;
    }
    [System.Serializable]
    public class LobbyData
    {
       public JoinCodeData RelayJoinCode;
    }
    [System.Serializable]
    public class LobbyJson
    {
        public LobbyData data;
    }

    /// <summary>
    /// Logs every data key with its value plus the lobby's main properties in one message; called
    /// after creating and after joining.
    /// </summary>
    public static void PrintLobbyInfo(Lobby lobby)
    {
        Debug.Log("[LobbyManager] Printing Lobby Information");
        var sb = new StringBuilder();
        foreach (string key in lobby.Data.Keys)
        {
            sb.AppendLine("\t" + key + " : " + lobby.Data[key].Value);
        }
        var lobbyData = sb.ToString();
        Debug.Log($"[LobbyManager] :- " +
                  $"\nLobby Name: {lobby.Name}\n" +
                  $"Max Players: {lobby.MaxPlayers}\n" +
                  $"Players: {lobby.Players.Count}\n" +
                  $"ID: {lobby.Id}\n" +
                  $"Code: {lobby.LobbyCode}\n" +
                  $"Private: {lobby.IsPrivate}\n" +
                  $"Host: {lobby.HostId}\n" +
                  $"Created: {lobby.Created}\n" +
                  $"Data :- \n{lobbyData}");
    }
}
