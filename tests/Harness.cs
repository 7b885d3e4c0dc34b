using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's scenes on the engine stand-in's loop, unpaced, with the stand-in server on a
/// free local port and fresh cloud and device folders for each test.
/// </summary>
public abstract class Harness : IDisposable
{
    protected static readonly string Base;
    protected static readonly string DataFile = Path.Combine(Path.GetTempPath(), "theater-tests-" + Guid.NewGuid().ToString("N"), "twitch-users.json");
    private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
    private static readonly StringWriter Out = new StringWriter();
    protected readonly List<string> Logs = new List<string>();

    static Harness()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DataFile));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "twitch-users.json"), DataFile);
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        StandInServer.Start(port, DataFile);
        Base = "http://127.0.0.1:" + port;
        Scenes.Register();
        Console.SetOut(Out);
    }

    protected Harness()
    {
        Stubs.Folders.Cloud = Temp();
        Application.logMessageReceived += OnLog;
        NewProcess();
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Engine.Reset();
    }

    private void OnLog(string condition, string stackTrace, LogType type) => Logs.Add(condition);

    private static string Temp() => Path.Combine(Path.GetTempPath(), "theater-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>As a new start of the program, on a new device unless told otherwise.</summary>
    protected void NewProcess(bool newDevice = true)
    {
        Engine.Reset();
        Logs.Clear();
        if (newDevice) Stubs.Folders.Device = Temp();
        SettingsManager.IsGuest = false;
        TwitchChatConnect.accountName = null;
        NetworkTools.TwitchToken = null;
        SettingsManager.SaveSetting("TWITCH_API_URL", Base + "/helix");
        SettingsManager.SaveSetting("TWITCH_AUTH_URL", Base + "/oauth2");
        SettingsManager.SaveSetting("UNITY_SERVICES_URL", Base);
        SettingsManager.SaveSetting("UNITY_LOBBY_URL", Base);
    }

    protected static string Scene => SceneManager.GetActiveScene().name;

    protected static bool Until(Func<bool> done, float seconds = 10) => Engine.RunUntil(done, seconds);

    protected static T Get<T>(string name = null) where T : Component =>
        name == null ? UnityEngine.Object.FindObjectOfType<T>() : GameObject.Find(name).GetComponent<T>();

    /// <summary>Types a value into a field and confirms it, as a player does.</summary>
    protected static void Type(string field, string text)
    {
        var input = Get<TMP_InputField>(field);
        input.text = text;
        input.onEndEdit.Invoke(text);
    }

    protected void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Assert.True(Until(() => Scene == scene));
    }

    /// <summary>Starts at LoginScene and waits for the login screen.</summary>
    protected void StartLogin()
    {
        Load("LoginScene");
        Assert.True(Until(() => Logs.Contains("[SettingsManager] Applying All Settings")));
    }

    protected void FillSignUp(string username, string password = "Secret#123", string verify = null,
        string email = "neo@example.com", string day = "3", string month = "4", string year = "1990")
    {
        Type("username", username);
        Type("password", password);
        Type("passwordVerify", verify ?? password);
        Type("email", email);
        Type("dobDay", day);
        Type("dobMonth", month);
        Type("dobYear", year);
    }

    /// <summary>Signs up a new account and waits for the setup's greeting.</summary>
    protected void SignUp(string username)
    {
        StartLogin();
        FillSignUp(username);
        Get<LoginSceneManager>().SignUp();
        Assert.True(Until(() => Get<TextMeshProUGUI>("titleText").text.StartsWith("Nice to meet you")));
    }

    protected void SignInGuest()
    {
        StartLogin();
        Get<LoginSceneManager>().Login(true);
        Assert.True(Until(() => Scene == "StartupScene"));
        Engine.Run(0.2f);
    }

    protected void SignIn(string username, string password = "Secret#123")
    {
        StartLogin();
        Type("username", username);
        Type("password", password);
        Get<LoginSceneManager>().Login(false);
        Assert.True(Until(() => Scene == "StartupScene"));
        Engine.Run(0.2f);
    }

    /// <summary>Plays the browser's part: the printed authorize address, then the redirect.</summary>
    protected void Authorize(string login)
    {
        string url = Out.ToString().Split('\n').Last(l => l.StartsWith("[OpenURL] ")).Substring(10).Trim();
        var redirect = Http.GetAsync(url + "&login=" + login).Result.Headers.Location.ToString();
        // The redirect is answered on the loop's thread, so frames run meanwhile.
        var answer = Http.GetAsync(redirect.Replace('#', '?'));
        Assert.True(Until(() => answer.IsCompleted));
    }

    /// <summary>Signs up, links Twitch in settings and creates a theater for the streamer.</summary>
    protected void CreateTheater(string username, string streamer = "pixelharbor")
    {
        SignUp(username);
        Load("StartupScene");
        Get<SettingsSceneManager>().OnTwitchPressed();
        Authorize(streamer);
        Assert.True(Until(() => TwitchChatConnect.accountName == streamer));
        Type("streamerNameInput", streamer);
        Type("theaterNameInput", username + " Theater");
        Get<TheaterMenuManager>().CreateTheater();
        Assert.True(Until(() => Scene == "GameScene" && Get<ChatManager>().IsConnected));
    }
}
