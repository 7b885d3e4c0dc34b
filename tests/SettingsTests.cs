/*
 * Checks the settings scene reached after signing in: category fades, account edits, Twitch
 * linking, video, audio and mouse options, and logging out or deleting the account. Each fact
 * changes a control the way a player would, by setting a dropdown, slider or toggle value or by
 * raising end edit through Edit. It then asserts on Screen, Vivox, Cloud Save or the saved
 * settings. Persistence is checked with Restart, which loads LoginScene in a new process, after
 * which the facts read the controls back.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using Xunit;

public class SettingsTests : Flows
{
    [Fact]
    public void CategoriesSwitchWithFade()
    {
        SignInGuest();
        var account = Get<CanvasGroup>("AccountCanvas");
        var video = Get<CanvasGroup>("VideoCanvas");
        Get<Toggle>("VideoToggle").isOn = true;
        Engine.Run(0.25f);
        Assert.InRange(video.alpha, 0.3f, 0.7f);
        Assert.InRange(account.alpha, 0.3f, 0.7f);
        Assert.True(video.interactable && !account.interactable);
        Engine.Run(0.3f);
        Assert.Equal((1f, 0f), (video.alpha, account.alpha));
    }

    [Fact]
    public void AccountShowsRenamesAndKeepsUsername()
    {
        SignUp("neo@home");
        Load("StartupScene");
        Assert.True(Until(() => Field("AccountEmail") == "neo@example.com"));
        Assert.Equal((Auth.PlayerName, "neo@home"), (Field("AccountName"), Field("AccountUsername")));
        Edit("AccountName", "Big Fan");
        // A rename drops the space and gains a # followed by four digits, and the auth service
        // reports the same suffixed name.
        Assert.True(Until(() => Regex.IsMatch(Field("AccountName"), @"^BigFan#\d{4}$")));
        Assert.Equal(Field("AccountName"), Auth.PlayerName);
        Edit("AccountEmail", "trinity@example.com");
        Assert.True(Until(() => Cloud("email") == "trinity@example.com"));
        // Username changes are refused: only a log line is written, and the service keeps
        // neo@home.
        Edit("AccountUsername", "morpheus");
        Assert.Contains("[SettingsSceneManager] Impossible to change username", Logs);
        Assert.Equal("neo@home", Auth.PlayerInfo.Username);
    }

    [Fact]
    public void TwitchRefusalStopErrorAndLink()
    {
        SignInGuest();
        var settings = Get<SettingsSceneManager>();
        var linker = Get<TwitchAccountLink>("SettingsSceneManager");
        settings.OnTwitchPressed();
        Authorize("nobody");
        Assert.True(Until(() => !linker.IsLinking));
        Assert.Equal("Not Linked", Text("TwitchUsername"));
        settings.OnTwitchPressed();
        Assert.True(linker.IsLinking && Is("TwitchConnectAnimator", "down"));
        settings.OnStopLinkingPressed();
        Assert.False(linker.IsLinking);
        Assert.True(Is("TwitchConnectAnimator", "up"));
        settings.OnTwitchPressed();
        // Pointing the auth URL at /helix makes the exchange fail, and the HTTP 401 status line is
        // shown in place of a username with no account name stored.
        SettingsManager.SaveSetting("TWITCH_AUTH_URL", Base + "/helix");
        Authorize("pixelharbor");
        Assert.True(Until(() => Text("TwitchUsername").StartsWith("HTTP/1.1 401")));
        Assert.Null(TwitchChatConnect.accountName);
        SettingsManager.SaveSetting("TWITCH_AUTH_URL", Base + "/oauth2");
        settings.OnTwitchPressed();
        Authorize("pixelharbor");
        Assert.True(Until(() => Text("TwitchUsername") == "@pixelharbor"));
        // Pressing Twitch while already linked does not start a new link.
        settings.OnTwitchPressed();
        Assert.False(linker.IsLinking);
    }

    [Fact]
    public void VideoSavedAndApplied()
    {
        SignInGuest();
        // Index 1 in both dropdowns applies 1366x768 windowed at once. Restart then shows that
        // both the screen mode and the dropdown indices were saved.
        C<TMP_Dropdown>("ResolutionDropdown").value = 1;
        C<TMP_Dropdown>("WindowmodeDropdown").value = 1;
        Assert.Equal((1366, 768, false), (Screen.width, Screen.height, Screen.fullScreen));
        Restart();
        Assert.Equal((1366, 768, false), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal((1, 1), (C<TMP_Dropdown>("ResolutionDropdown").value, C<TMP_Dropdown>("WindowmodeDropdown").value));
    }

    [Fact]
    public void AudioSavedAndApplied()
    {
        SignInGuest();
        foreach (var (slider, value) in new[] { ("MasterVolumeSlider", 50), ("StreamerVolumeSlider", 80), ("VoiceVolumeSlider", 60), ("MicrophoneVolumeSlider", 40) })
            C<Slider>(slider).value = value;
        Assert.Equal((-20, -30), (V.OutputDeviceVolume, V.InputDeviceVolume));
        var screen = new GameObject("screen").AddComponent<CanvasWebViewPrefab>();
        Engine.Frame();
        // ApplyVolume must run exactly one script on the web view, because Single throws on zero
        // or several.
        SettingsManager.ApplyVolume(screen);
        Assert.Contains("updateDesiredVolume(0.4)", screen.WebView.ExecutedScripts.Single());
        Assert.Equal((3, 3), (C<TMP_Dropdown>("InputDeviceDropdown").options.Count, C<TMP_Dropdown>("OutputDeviceDropdown").options.Count));
        // The device choices take effect in Vivox at once but leave input muted until the voice
        // mode is set to Auto.
        C<TMP_Dropdown>("InputDeviceDropdown").value = 2;
        C<TMP_Dropdown>("OutputDeviceDropdown").value = 1;
        Assert.Equal(("mic-2", "out-1"), (V.ActiveInputDevice.DeviceID, V.ActiveOutputDevice.DeviceID));
        Assert.True(V.IsInputDeviceMuted);
        C<TMP_Dropdown>("VoiceModeDropdown").value = (int)VoiceMode.Auto;
        Assert.False(V.IsInputDeviceMuted);
        Restart();
        Assert.Equal((-20, -30, "mic-2", "out-1", false), (V.OutputDeviceVolume, V.InputDeviceVolume, V.ActiveInputDevice.DeviceID, V.ActiveOutputDevice.DeviceID, V.IsInputDeviceMuted));
        Assert.Equal((2, 1, 1), (C<TMP_Dropdown>("InputDeviceDropdown").value, C<TMP_Dropdown>("OutputDeviceDropdown").value, C<TMP_Dropdown>("VoiceModeDropdown").value));
        Assert.Equal(new[] { 50f, 80, 60, 40 }, new[] { "Master", "Streamer", "Voice", "Microphone" }.Select(s => C<Slider>(s + "VolumeSlider").value));
        // Saving Shout as the voice mode and applying it mutes input again.
        SettingsManager.SaveSetting(SettingsManager.VOICE_MODE, "Shout");
        SettingsManager.ApplyVoiceMode();
        Assert.True(V.IsInputDeviceMuted);
    }

    [Fact]
    public void MouseSensitivitySavedRoundedUp()
    {
        SignInGuest();
        // 42.3 is saved as 43, rounded up rather than to the nearest whole number.
        C<Slider>("MouseSensetivity").value = 42.3f;
        Assert.Equal(43, SettingsManager.LoadMouseSens());
    }

    [Fact]
    public void LogOutAndDeleteAccount()
    {
        SignUp("neo@home");
        Load("StartupScene");
        Get<SettingsSceneManager>().OnTwitchPressed();
        Authorize("pixelharbor");
        Assert.True(Until(() => TwitchChatConnect.accountName == "pixelharbor"));
        LogOut();
        Assert.False(Auth.SessionTokenExists);
        Get<LoginSceneManager>().Login(true);
        Assert.True(Until(() => Scene == "StartupScene" && Text("TwitchUsername") == "Not Linked"));
        Assert.Null(NetworkTools.TwitchToken);
        LogOut();
        SignInAgain();
        Assert.True(Until(() => Scene == "StartupScene"));
        Assert.True(Until(() => Field("AccountUsername") == "neo@home"));
        Get<SettingsSceneManager>().OnDeleteAccount();
        Assert.True(Until(() => Scene == "LoginScene"));
        Assert.False(Auth.SessionTokenExists);
        SignInAgain();
        Assert.True(Until(() => Text("responseText") == "Invalid username or password"));
    }

    private void LogOut()
    {
        Engine.Run(0.2f);
        Get<SettingsSceneManager>().OnLogOutPressed();
        Assert.True(Until(() => Scene == "LoginScene"));
    }

    /// <summary>
    /// Re-enters the neo@home credentials used at sign-up; callers assert on the outcome.
    /// </summary>
    private static void SignInAgain()
    {
        Engine.Run(0.1f);
        Type("username", "neo@home");
        Type("password", "Secret#123");
        Get<LoginSceneManager>().Login(false);
    }
}
