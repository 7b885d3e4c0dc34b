using UnityEngine;

/// <summary>
/// The Twitch connection's account: accountName is the linked login, null when none is linked.
/// </summary>
public class TwitchChatConnect : MonoBehaviour
{
    public static string accountName;
}
