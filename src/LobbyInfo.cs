/// <summary>
/// Holds the settings used to create a lobby (privacy, streamer, lobby name, player cap) and the
/// stream details shown for one.
/// </summary>
public class LobbyConfig
{
    public bool IsPrivate;
    public string StreamerName = "SampleStreamer";
    public string LobbyName = "SampleStreamer Theater";
    public int MaxPlayers = 4;

    public LobbyConfig(bool isPrivate, string streamerName, string lobbyName, int maxPlayers)
    {
        IsPrivate = isPrivate;
        StreamerName = streamerName;
        LobbyName = lobbyName;
        MaxPlayers = maxPlayers;
    }


}
/// <summary>
/// Stream title, game name and image URLs, filled either from lobby data or from a streamer lookup.
/// </summary>
public class LobbyInfo
{
    public string StreamTitle { get; set; }
    public string GameName { get; set; }
    public string ProfilePictureURL { get; set; }
    public string ThumbnailURL { get; set; }
}
