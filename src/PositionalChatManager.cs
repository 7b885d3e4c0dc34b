/*
 * Copies the owner's position into an owner-writable network variable every frame. While Vivox is
 * transmitting into any channel, it also sends the object's 3D position for the "MainChat"
 * channel, at most about once every 0.3 seconds. Channel join and leave handlers are subscribed in
 * Start and removed in OnDestroy.
 */
using Unity.Services.Vivox;
using Unity.Netcode;
using UnityEngine;

public class PositionalChatManager : NetworkBehaviour
{

    float nextPosUpdate;
    bool connected;

    /// <summary>
    /// Every client can read this value, but only the owning client can write it.
    /// </summary>
    private NetworkVariable<Vector3> playPos = new NetworkVariable<Vector3>(Vector3.zero, NetworkVariableReadPermission.Everyone , NetworkVariableWritePermission.Owner);
    void Start()
    {
        // Runs on every copy, owned or not, so every copy must also unsubscribe in OnDestroy.
        OnLoggedIn();
        nextPosUpdate = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        if(!(IsOwner)) return;
        playPos.Value = this.gameObject.transform.position;
        if (VivoxService.Instance.TransmittingChannels.Count > 0 && Time.time > nextPosUpdate)
        {

            VivoxService.Instance.Set3DPosition(this.gameObject, "MainChat", true);
            // Counted from now, so a time without channels does not make the next updates run
            // every frame.
            nextPosUpdate = Time.time + 0.3f; // seconds
        }
    }

    void OnLoggedIn()
    {
        VivoxService.Instance.ChannelJoined += OnChannelJoined;
        VivoxService.Instance.ChannelLeft += OnChannelLeft;
    }

    public override void OnDestroy()
    {
        VivoxService.Instance.ChannelJoined -= OnChannelJoined;
        VivoxService.Instance.ChannelLeft -= OnChannelLeft;
        base.OnDestroy();
    }

    private void OnChannelJoined(string channelName)
    {
        print("joined");
    }
    
    private void OnChannelLeft(string channelName)
    {
        
    }
}
