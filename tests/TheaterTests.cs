/*
 * Covers the theater list, lobby creation and joining, playing inside a theater, lobby upkeep, and
 * the relay and netcode entry points. Play supplies the shared steps. Viewer signs up in a new
 * process and opens the list, Wait blocks on a task and rethrows its fault, and Part finds named
 * children, including inactive ones. Store reads lobbies.json from the cloud folder, so facts can
 * compare what the client holds with what was stored. Facts that rewrite DataFile keep its old
 * text and restore it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TMPro;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using Xunit;
using LM = LobbyManager;

public abstract class Play : Harness
{
    protected static NetworkManager Net => NetworkManager.Singleton;

    /// <summary>A player without a Twitch link, at the theater list.</summary>
    protected void Viewer(string user)
    {
        NewProcess();
        SignUp(user);
        Load("StartupScene");
    }

    /// <summary>
    /// Waits through the non-generic overload first, so a fault is rethrown there; Result is then
    /// read only from a completed task.
    /// </summary>
    protected static T Wait<T>(Task<T> t) { Wait((Task)t); return t.Result; }
    /// <summary>
    /// GetAwaiter().GetResult() rethrows the task's own exception rather than an
    /// AggregateException, so facts can match its message.
    /// </summary>
    protected static void Wait(Task t) { Assert.True(Until(() => t.IsCompleted)); t.GetAwaiter().GetResult(); }

    /// <summary>
    /// Passing true includes inactive children, so hidden parts can still be found; First throws
    /// when no child has the name.
    /// </summary>
    protected static T Part<T>(Component c, string name) where T : Component =>
        c.gameObject.GetComponentsInChildren<T>(true).First(x => x.name == name);

    protected static string Text(Component c, string name) => Part<TextMeshProUGUI>(c, name).text;

    protected static bool Curtain(string state) =>
        Part<Animator>(LoadingTransitionManager.Instance, "anim").GetCurrentAnimatorStateInfo(0).IsName(state);

    /// <summary>
    /// A missing id under an existing key yields null, which HostLeavesTheater relies on after
    /// deletion.
    /// </summary>
    protected static JToken Store(string key, string id) =>
        JObject.Parse(File.ReadAllText(Path.Combine(Stubs.Folders.Cloud, "lobbies.json")))[key][id];

    protected static string Code(string id) => (string)Store("Lobbies", id)["Data"][LM.KEY_RELAY_JOIN_CODE]["Value"];

    /// <summary>
    /// Only checks that the join has not already faulted, so a failure that arrives later still
    /// reads as joinable.
    /// </summary>
    protected static bool Joinable(string code) => !RelayService.Instance.JoinAllocationAsync(code).IsFaulted;

    protected static TheaterCardManager Card()
    {
        // The lookup is assigned inside the condition so the card found by the successful check is
        // the one returned.
        TheaterCardManager card = null;
        Assert.True(Until(() => (card = Get<TheaterCardManager>()) != null));
        return card;
    }

    /// <summary>
    /// The null-conditional compared with true makes a missing ChatManager count as not in the
    /// theater.
    /// </summary>
    protected static bool InTheater() => Scene == "GameScene" && Get<ChatManager>()?.IsConnected == true;

    protected static void Leave()
    {
        Get<TheaterManager>().Leave();
        Assert.True(Until(() => Scene == "StartupScene"));
    }

    /// <summary>
    /// A null value stores a null DataObject under the key, which KeepsLobbyUpToDate uses to take
    /// the streamer name out of the lobby.
    /// </summary>
    protected static Task<Lobby> SetData(string id, string key, string value) => LobbyService.Instance.UpdateLobbyAsync(id,
        new UpdateLobbyOptions { Data = new() { [key] = value == null ? null : new DataObject(DataObject.VisibilityOptions.Public, value) } });
}

public class TheaterTests : Play
{
    [Fact]
    public void ListsCardsAndScrolls()
    {
        // Two lobbies are listed: ann's theater and a one-slot lobby named Quiet that carries only
        // a streamer name, which its card shows as FULL.
        CreateTheater("ann");
        Wait(LobbyService.Instance.CreateLobbyAsync("Quiet", 1, new CreateLobbyOptions
            { Data = new() { [LM.KEY_STREAMER_NAME] = new DataObject(DataObject.VisibilityOptions.Public, "quietcomet") } }));
        string file = File.ReadAllText(DataFile);
        try
        {
            // Ann's card still shows Block Builder after this rename, so card text comes from
            // lobby data and not from the rewritten file.
            File.WriteAllText(DataFile, file.Replace("Block Builder", "Retro Racer"));
            Viewer("bob");
            var list = Get<TheaterListUI>();
            TheaterCardManager[] cards = null;
            // Image checks are part of the wait, so the text assertions run only after both cards
            // have their pictures.
            Assert.True(Until(() => (cards = list.scrollView.content.gameObject.GetComponentsInChildren<TheaterCardManager>()).Length == 2
                && Part<Image>(cards[0], "icon1").sprite != null && Part<Image>(cards[1], "Thumbnail").sprite != null));
            Assert.Equal(new[] { "FULL", "quietcomet", "Charting the outer belt", "Star Drift" },
                new[] { "PlayerCount", "StreamerName", "StreamName", "GameName" }.Select(n => Text(cards[0], n)));
            Assert.Equal(new[] { "1", "pixelharbor", "ann Theater", "Block Builder" },
                new[] { "PlayerCount", "StreamerName", "StreamName", "GameName" }.Select(n => Text(cards[1], n)));
            Sprite icon = Part<Image>(cards[0], "icon1").sprite, thumb = Part<Image>(cards[1], "Thumbnail").sprite;
            Assert.Equal(300, icon.texture.width);
            // icon1 and icon2 share one sprite instance, and a lobby without a thumbnail URL
            // leaves its Thumbnail sprite null.
            Assert.Same(icon, Part<Image>(cards[0], "icon2").sprite);
            Assert.Null(Part<Image>(cards[0], "Thumbnail").sprite);
            Assert.Equal((271, 158), (thumb.texture.width, thumb.texture.height));

            bool Shown(Button b) => b.gameObject.activeSelf;
            Assert.True(!Shown(list.leftButton) && Shown(list.rightButton));
            bool At(float at) => Mathf.Abs(list.scrollView.horizontalNormalizedPosition - at) < 1e-4f;
            // Steps of 1/3 mean three right clicks reach 1, where only the right button hides; one
            // left click returns to 2/3. Positions are compared within 1e-4 to absorb float error.
            foreach (float at in new[] { 1 / 3f, 2 / 3f, 1f })
            {
                list.rightButton.onClick.Invoke();
                Assert.True(Until(() => At(at) && Shown(list.leftButton) && Shown(list.rightButton) == at < 1));
            }
            list.leftButton.onClick.Invoke();
            Assert.True(Until(() => At(2 / 3f) && Shown(list.rightButton)));
        }
        finally { File.WriteAllText(DataFile, file); }
    }

    [Fact]
    public void CreatesTheaterAsHost()
    {
        CreateTheater("neo@home");
        Dictionary<string, DataObject> data = LM.Instance.JoinedLobby.Data;
        // The thumbnail URL keeps its {width}x{height} placeholders, and the join code must be
        // accepted by relay, with this player as host.
        Assert.Equal(new[] { "pixelharbor", "Building a lighthouse, block by block", "Block Builder", Base + "/images/pixelharbor.png", Base + "/images/previews/pixelharbor-{width}x{height}.png" },
            new[] { LM.KEY_STREAMER_NAME, LM.KEY_STREAM_TITLE, LM.KEY_GAME_TITLE, LM.KEY_PROFILE_IMAGE, LM.KEY_THUMBNAIL_IMAGE }.Select(k => data[k].Value));
        Assert.True(Joinable(data[LM.KEY_RELAY_JOIN_CODE].Value));
        Assert.Equal(AuthenticationService.Instance.PlayerId, LM.Instance.JoinedLobby.HostId);
        Assert.True(Net.IsHost);
        // A second CreateLobby while already in a lobby faults with the matched message.
        Task again = LM.Instance.CreateLobby(new LobbyConfig(false, "pixelharbor", "Again", 4));
        Assert.Equal("Trying to create lobby, while in the lobby", Assert.Throws<Exception>(() => again.GetAwaiter().GetResult()).Message);
    }

    [Fact]
    public void JoinsFromCardThreeWays()
    {
        CreateTheater("ann");
        string id = LM.Instance.JoinedLobby.Id, host = AuthenticationService.Instance.PlayerId, code = Code(id);
        string[] Players() => Store("Lobbies", id)["Players"].Select(p => (string)p["Id"]).ToArray();
        Viewer("bob");
        Card().Join();
        Assert.Equal((2, code), (LM.Instance.JoinedLobby.Players.Count, LM.Instance.JoinedLobby.Data[LM.KEY_RELAY_JOIN_CODE].Value));
        Assert.True(Until(InTheater));
        Assert.True(Net.IsClient && !Net.IsServer);
        Leave();
        Assert.Equal(new[] { host }, Players());
        Assert.Equal(code, Code(id));

        // With a stale join code, the card's join fails: the curtain fades back out, the stored
        // code is cleared to empty, bob is dropped from the players and netcode stops.
        LobbyStore.UpdateData(id, LM.KEY_RELAY_JOIN_CODE, "NOPE42", "member");
        Engine.Run(3.5f);
        Card().Join();
        Assert.True(Curtain("FadeIn"));
        Assert.True(Until(() => Curtain("FadeOut") && Code(id) == "" && Players().Length == 1));
        Assert.Equal("StartupScene", Scene);
        Assert.False(Net.IsListening);

        // An unreachable lobby URL makes the join fail before bob enters, so JoinedLobby stays
        // null; the URL is set back to Base afterwards.
        SettingsManager.SaveSetting("UNITY_LOBBY_URL", Base + "/nowhere");
        Card().Join();
        Assert.True(Until(() => Curtain("FadeOut") && LM.Instance.JoinedLobby == null && Players().Length == 1));
        Assert.False(Net.IsListening || Scene != "StartupScene");
        SettingsManager.SaveSetting("UNITY_LOBBY_URL", Base);

        // With the code empty, joining makes bob the relay host under a new code written to the
        // lobby. Leaving clears the code again, while ann stays host and the only player.
        Card().Join();
        Assert.True(Until(InTheater));
        string taken = Code(id);
        Assert.True(Net.IsHost && Joinable(taken));
        Assert.Equal(taken, LM.Instance.JoinedLobby.Data[LM.KEY_RELAY_JOIN_CODE].Value);
        Leave();
        Assert.Equal(("", host), (Code(id), (string)Store("Lobbies", id)["HostId"]));
        Assert.Equal(new[] { host }, Players());
    }

    [Fact]
    public void WatchesInTheater()
    {
        CreateTheater("ann");
        Viewer("bob");
        string file = File.ReadAllText(DataFile);
        try
        {
            SettingsManager.SaveStreamerVolume(40);
            Card().Join();
            Assert.True(Until(() => Scene == "GameScene"));
            var menu = Get<StreamerMenuLoader>();
            // Speeds up viewer-count polling so each rewrite of the data file shows within the
            // wait.
            menu.ViewerCountSyncRate = 0.05f;
            Assert.True(Until(() => InTheater() && Text(menu, "viewerCountText") == "Viewers: 1.2k" && Part<Image>(menu, "streamerProfileImage").sprite != null));
            Assert.Equal(new[] { "pixelharbor", "Building a lighthouse, block by block", "Block Builder" },
                new[] { "streamerNameText", "streamNameText", "gameNameText" }.Select(n => Text(menu, n)));
            // Counts below 1000 show unchanged, thousands with one decimal and k, and millions
            // with one decimal and M: 1500 gives 1.5k, 2340000 gives 2.3M, and 1234 gave 1.2k
            // earlier.
            foreach (var (count, shown) in new[] { ("999", "999"), ("1500", "1.5k"), ("2340000", "2.3M") })
            {
                File.WriteAllText(DataFile, file.Replace("\"viewer_count\": 1234", "\"viewer_count\": " + count));
                Assert.True(Until(() => Text(menu, "viewerCountText") == "Viewers: " + shown));
            }

            IWebView web = Part<CanvasWebViewPrefab>(Get<TheaterManager>(), "screen").WebView;
            // The streamer volume of 40 saved before joining becomes volume=0.4 in the URL, and
            // moving the slider to 70 sends 0.7 through a script.
            Assert.EndsWith("/stream.html?channel=pixelharbor&volume=0.4", web.Url);
            GameObject.Find("StreamerVolumeSlider").GetComponentsInChildren<Slider>()[0].value = 70;
            Assert.Contains("window.updateDesiredVolume(0.7)", web.ExecutedScripts.Last());

            Transform player = GameObject.Find("Player(Clone)").transform;
            var cam = Part<FollowCam>(player, "cam");
            Assert.True(cam.GetComponent<Camera>().enabled);
            cam.camXPos = 1;
            cam.camZPos = 2;
            Input.SetAxis("Vertical", 1);
            Engine.Run(1);
            Assert.True(player.position.z > 5);
            // After a second of forward input, the camera must sit at a fixed offset from the
            // player built from camXPos and camZPos, within 1e-4.
            Assert.True((cam.transform.position - player.position - new Vector3(1, 9.86f, 2 - 9.86f)).magnitude < 1e-4f);
            Assert.Contains("MainChat", VivoxService.Instance.TransmittingChannels);
            Assert.True(VivoxService.Instance.Position3D.z > 3);

            foreach (var (label, muted) in new[] { ("Unmute", false), ("Mute", true) })
            {
                // Engine.Frame after each click lets the GUI handle it before mute is checked.
                GUILayout.Click(label);
                Engine.Frame();
                Assert.Equal(muted, VivoxService.Instance.IsInputDeviceMuted);
            }
        }
        finally { File.WriteAllText(DataFile, file); }
    }

    [Fact]
    public void HostLeavesTheater()
    {
        CreateTheater("neo");
        string id = LM.Instance.JoinedLobby.Id, code = Code(id);
        var player = GameObject.Find("Player(Clone)");
        var chat = Get<ChatManager>();
        Leave();
        Assert.Null(Store("Lobbies", id));
        // Using player as a bool relies on Unity's object test, which is false once the object has
        // been destroyed.
        Assert.False(Joinable(code) || Net.IsListening || player || chat.IsConnected || VivoxService.Instance.IsLoggedIn);
        Assert.Empty(VivoxService.Instance.TransmittingChannels);
        Assert.Null(LM.Instance.JoinedLobby);
    }

    [Fact]
    public void KeepsLobbyUpToDate()
    {
        // A title changed by another client is not picked up after 1 s, and no heartbeat is sent
        // by then. After LobbyUpdateTimerMax more seconds, both the heartbeat time and the cached
        // title have advanced.
        CreateTheater("neo");
        var lobby = LM.Instance;
        string id = lobby.JoinedLobby.Id;
        DateTime Beat() => (DateTime)Store("Heartbeats", id);
        DateTime beat = Beat();
        Wait(SetData(id, LM.KEY_STREAM_TITLE, "Polled"));
        string Title() => lobby.JoinedLobby.Data[LM.KEY_STREAM_TITLE].Value;
        Engine.Run(1);
        Assert.Equal(beat, Beat());
        Assert.NotEqual("Polled", Title());
        Engine.Run(lobby.LobbyUpdateTimerMax);
        Assert.True(Beat() > beat);
        Assert.Equal("Polled", Title());

        // Removing the streamer name does not affect GetStreamerName until the cache is refreshed,
        // after which it throws; once the player has left the lobby it throws a different message.
        Wait(SetData(id, LM.KEY_STREAMER_NAME, null));
        Assert.Equal("pixelharbor", lobby.GetStreamerName());
        Wait(lobby.UpdateCachedLobby());
        Assert.Equal("StreamerName not found in lobby data", Assert.Throws<Exception>(() => lobby.GetStreamerName()).Message);
        Leave();
        Assert.Equal("Can't retrieve streamer name. Player not in the Lobby", Assert.Throws<Exception>(() => lobby.GetStreamerName()).Message);
    }

    [Fact]
    public void RelayCalls()
    {
        SignInGuest();
        // CreateRelay starts hosting and loads GameScene, and its code is joinable.
        string code = Wait(RelayManager.CreateRelay(4));
        Assert.True(Until(() => Scene == "GameScene") && Net.IsHost && Joinable(code));

        NewProcess();
        SignInGuest();
        // A bad code is returned as a relay exception with JoinCodeNotFound from the client join,
        // and the host join completes without starting netcode.
        Assert.Equal(RelayExceptionReason.JoinCodeNotFound, Wait(RelayManager.JoinRelayAsClient("NOPE42")).Reason);
        Wait(RelayManager.JoinRelayAsHost("NOPE42"));
        // CreateRelayAllocation only reserves a code: netcode stays stopped and the scene stays
        // StartupScene until JoinRelayAsHost uses it.
        string own = Wait(RelayManager.CreateRelayAllocation(2));
        Engine.Run(0.1f);
        Assert.True(Joinable(own) && !Net.IsListening && Scene == "StartupScene");
        Wait(RelayManager.JoinRelayAsHost(own));
        Assert.True(Until(() => Scene == "GameScene") && Net.IsHost);
        Net.Shutdown();
        // Joining the first process's code returns null on success and connects as a client with
        // id 1.
        Assert.Null(Wait(RelayManager.JoinRelay(code)));
        Assert.True(Net.IsClient && !Net.IsServer && Net.LocalClientId == 1);
    }

    [Fact]
    public void NetworkButtonsStartNetcode()
    {
        SignInGuest();
        Wait(RelayManager.CreateRelayAllocation(2));
        // Each button starts netcode in its own mode, and Shutdown after each pass lets the next
        // button start from a stopped state.
        foreach (var (button, server, client) in new[] { ("clientButton", false, true), ("serverButton", true, false), ("hostButton", true, true) })
        {
            Get<Button>(button).onClick.Invoke();
            Assert.Equal((true, server, client), (Net.IsListening, Net.IsServer, Net.IsClient));
            Net.Shutdown();
        }
    }
}
