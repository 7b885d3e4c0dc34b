/*
 * Fills a lobby card from a Lobby and the LobbyInfo fetched for it, then loads the streamer
 * picture and the thumbnail, and lets the player join. Init sets the player count and streamer
 * name at once, awaits the info fetch, and then awaits each image load in turn. Join reuses the
 * lobby that Init stored.
 */
using TMPro;
using Unity.Services.CloudSave;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UI;

public class TheaterCardManager : MonoBehaviour
{
    [SerializeField] private Image Thumbnail;
    [SerializeField] private TextMeshProUGUI StreamName;
    [SerializeField] private TextMeshProUGUI StreamerName;
    [SerializeField] private TextMeshProUGUI GameName;
    [SerializeField] private TextMeshProUGUI PlayerCount;
    [SerializeField] private Image icon1;
    [SerializeField] private Image icon2;
    /// <summary>
    /// Set by Init and read by Join, so Init has to run before the card can be joined.
    /// </summary>
    public Lobby SavedLobby;

    public async void Init(Lobby lobby)
    {
        SavedLobby = lobby;

        // A lobby with no free slots shows "FULL"; any other lobby shows how many players are in
        // it.
        PlayerCount.text = lobby.AvailableSlots == 0 ? "FULL" : lobby.Players.Count.ToString();

        // Without a streamer name the method returns here, so the title, game and images keep the
        // values the prefab set.
        if (!lobby.Data.ContainsKey(LobbyManager.KEY_STREAMER_NAME))
        {
            Debug.LogError("Lobby without streamer tag");
            return;
        }

        string streamerName = lobby.Data[LobbyManager.KEY_STREAMER_NAME].Value;

        StreamerName.text = streamerName;

        // Only the exact string "true" marks a custom lobby; a missing key counts as not custom.
        bool isCustom = false;
        if (lobby.Data.ContainsKey(LobbyManager.KEY_IS_CUSTOM))
            isCustom = lobby.Data[LobbyManager.KEY_IS_CUSTOM].Value == "true";

        LobbyInfo info = await LobbyManager.Instance.FetchLobbyInfoAsync(lobby);
        // A custom lobby uses its own name as the title in place of the fetched stream title.
        if (isCustom) info.StreamTitle = lobby.Name;

        StreamName.text = info.StreamTitle ?? lobby.Name;
        GameName.text = info.GameName ?? "Unknown Game";
        if (info.ProfilePictureURL != null && info.ProfilePictureURL != "")
        {
            Sprite sprite = await NetworkTools.LoadImageAsync(info.ProfilePictureURL);
            if (sprite != null)
            {
                icon1.sprite = sprite;
                icon2.sprite = sprite;
            }
        }
        else
        {
            Debug.LogWarning("Profile picture URL is missing or invalid.");
        }


        if (info.ThumbnailURL != null && info.ThumbnailURL != "")
        {
            // The {width} and {height} placeholders in the URL are replaced with 271 and 158
            // before the image is loaded.
            Sprite sprite = await NetworkTools.LoadImageAsync(info.ThumbnailURL.Replace("{width}", "271").Replace("{height}", "158"));
            if (sprite != null)
            {
                Thumbnail.sprite = sprite;
            }
        }
        else
        {
            Debug.LogWarning("Thumbnail picture URL is missing or invalid.");
        }
    }

    public async void Join()
    {
        // The overlay fades in before the join; if the join throws, it is faded back out so the
        // list stays usable.
        LoadingTransitionManager.Instance?.FadeIn();
        try
        {
            await LobbyManager.Instance.JoinLobbyById(SavedLobby);
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
            LoadingTransitionManager.Instance?.FadeOut();
        }
    }
}
