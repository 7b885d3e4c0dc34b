/*
 * Joins the theater's positional voice channel when the object starts, logging in first only if
 * the service has no session, and marks the manager connected once the join completes; LeaveChat
 * clears the flag before leaving.
 */
using Unity.Services.Vivox;
using UnityEngine;

/// <summary>
/// Theater voice chat: logs in to Vivox when needed and joins the positional channel "MainChat".
/// </summary>
public class ChatManager : MonoBehaviour
{
    private const string CHANNEL_NAME = "MainChat";

    public static ChatManager Instance { get; private set; }
    public bool IsConnected { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private async void Start()
    {
        if (!VivoxService.Instance.IsLoggedIn)
        {
            await VivoxService.Instance.LoginAsync();
        }
        await VivoxService.Instance.JoinPositionalChannelAsync(CHANNEL_NAME, ChatCapability.AudioOnly,
            new Channel3DProperties(32, 1, 1f, AudioFadeModel.InverseByDistance));
        // The flag turns true only after the join finishes; a failed login or join throws out of
        // this async void method and leaves it false.
        IsConnected = true;
        Debug.Log("[ChatManager] Joined " + CHANNEL_NAME);
    }

    public void LeaveChat()
    {
        IsConnected = false;
        VivoxService.Instance.LeaveChannelAsync(CHANNEL_NAME);
    }
}
