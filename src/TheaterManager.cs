/*
 * Once the screen's web view is ready, loads the bundled stream.html page with the joined lobby's
 * streamer name and the saved browser volume as query parameters. Afterwards it re-applies volume
 * to the screen whenever SettingsManager reports a streamer or master volume change, and
 * unsubscribes on destroy.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Vuplex.WebView;

/// <summary>
/// GameScene's theater: plays the joined lobby's stream on the screen at the set volume, follows
/// volume changes, and leaves the theater.
/// </summary>
public class TheaterManager : MonoBehaviour
{
    [SerializeField] private CanvasWebViewPrefab screen;

    private async void Start()
    {
        SettingsManager.OnStreamerVolumeChanged += OnVolumeChanged;
        SettingsManager.OnMasterVolumeChanged += OnVolumeChanged;

        await screen.WaitUntilInitialized();
        string page = new Uri(Path.Combine(Application.streamingAssetsPath, "stream.html")).AbsoluteUri;
        // InvariantCulture keeps the decimal point a dot in any locale, so a volume of 0.5 is sent
        // as "0.5" and not "0,5"; the streamer name is escaped.
        screen.WebView.LoadUrl($"{page}?channel={Uri.EscapeDataString(LobbyManager.Instance.GetStreamerName())}" +
            $"&volume={SettingsManager.LoadBrowserVolume().ToString(CultureInfo.InvariantCulture)}");
    }

    private void OnDestroy()
    {
        SettingsManager.OnStreamerVolumeChanged -= OnVolumeChanged;
        SettingsManager.OnMasterVolumeChanged -= OnVolumeChanged;
    }

    private void OnVolumeChanged(int volume)
    {
        SettingsManager.ApplyVolume(screen);
    }

    public async void Leave()
    {
        await LobbyManager.Instance.LeaveLobby();
        SceneManager.LoadScene("StartupScene");
    }
}
