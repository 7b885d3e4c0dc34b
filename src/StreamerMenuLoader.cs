/*
 * Fills the streamer menu from the joined lobby. LoadMenu fetches and shows the streamer name,
 * stream title, game and profile picture once. A background loop refreshes the viewer count every
 * ViewerCountSyncRate seconds until its token is cancelled or the lobby is left.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class StreamerMenuLoader : MonoBehaviour
{
    [SerializeField] private Image streamerProfileImage;
    [SerializeField] private TextMeshProUGUI streamerNameText;
    [SerializeField] private TextMeshProUGUI streamNameText;
    [SerializeField] private TextMeshProUGUI gameNameText;
    [SerializeField] private TextMeshProUGUI viewerCountText;

    /// <summary>
    /// Seconds between viewer count requests; the default of 60 waits 60000 ms.
    /// </summary>
    public float ViewerCountSyncRate = 60;

    private CancellationTokenSource _cancellationTokenSource;

    void Start()
    {
        LoadMenu();
        _cancellationTokenSource = new CancellationTokenSource();
        StartSyncingViewers(_cancellationTokenSource.Token);
    }


    public async void LoadMenu()
    {
        var info = await LobbyManager.Instance.FetchLobbyInfoAsync(LobbyManager.Instance.JoinedLobby);

        streamerNameText.text = LobbyManager.Instance.JoinedLobby.Data[LobbyManager.KEY_STREAMER_NAME].Value;

        // A missing title or game is shown as empty text instead of null.
        streamNameText.text = info.StreamTitle ?? "";
        gameNameText.text = info.GameName ?? "";

        if (info.ProfilePictureURL != null)
        {
            // When the image load returns null, the image keeps its current sprite.
            var sprite = await NetworkTools.LoadImageAsync(info.ProfilePictureURL);
            if (sprite != null)
            {
                streamerProfileImage.sprite = sprite;
            }
        }
    }

    private async void StartSyncingViewers(CancellationToken cancellationToken)
    {
        try
        {
            // The lobby is checked once per pass, so leaving the lobby ends the loop only after
            // the current wait.
            while (!cancellationToken.IsCancellationRequested && LobbyManager.Instance.JoinedLobby != null)
            {
                var info = await NetworkTools.LoadStreamInfo(LobbyManager.Instance.GetStreamerName());
                if (info.TryGetValue(LobbyManager.KEY_VIEWER_COUNT, out string viewers))
                {
                    viewerCountText.text = "Viewers: " + FormatViewerCount(viewers);
                }
                else
                {
                    viewerCountText.text = "";
                }

                // Cancelling during the wait throws TaskCanceledException, which the first catch
                // only logs.
                await Task.Delay((int)(ViewerCountSyncRate * 1000), cancellationToken);
            }
        }
        catch (TaskCanceledException)
        {
            Debug.Log("Viewer sync operation canceled.");
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    private string FormatViewerCount(string count)
    {
        if (int.TryParse(count, out int numericCount))
        {
            // From 999950 on, the k format would round up to "1000k".
            if (numericCount >= 999950)
            {
                // For example, 1234567 gives 1.2M and 999950 gives 1M, because the 0.# format
                // drops a zero decimal.
                return (numericCount / 1000000.0).ToString("0.#") + "M";
            }
            else if (numericCount >= 1000)
            {
                // For example, 1500 gives 1.5k and 12345 gives 12.3k.
                return (numericCount / 1000.0).ToString("0.#") + "k";
            }
            return numericCount.ToString();
        }
        // Text that does not parse as an integer is shown unchanged.
        return count;
    }
}
