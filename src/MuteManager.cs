/*
 * Draws an on-screen mute toggle for the owning player only. At spawn it reads whether the Vivox
 * input device is already muted, and each click then flips the device, the flag and the button
 * label together.
 */
using Unity.Netcode;
using UnityEngine;
using Unity.Services.Vivox;

public class MuteManager : NetworkBehaviour
{

    private string buttonName = "Mute";
    /// <summary>
    /// Taken from the input's state at spawn (voice mode may have muted it), then kept by this button.
    /// </summary>
    private bool isMuted = false;

    public override void OnNetworkSpawn()
    {
        if (!IsOwner)
        {
            // A disabled component gets no OnGUI calls, so each client draws only the button for
            // its own player.
            enabled = false;
            return;
        }
        isMuted = VivoxService.Instance.IsInputDeviceMuted;
        buttonName = isMuted ? "Unmute" : "Mute";
    }

    private void OnGUI()
    {
        GUILayout.BeginArea(new Rect(630, 485, 100, 100));
        Buttons();
        GUILayout.EndArea();
    }

    private void Buttons()
    {
        if (GUILayout.Button(buttonName))
        {
            if (!isMuted)
            {
                VivoxService.Instance.MuteInputDevice();
                isMuted = true;
                buttonName = "Unmute";
            }
            else
            {
                VivoxService.Instance.UnmuteInputDevice();
                isMuted = false;
                buttonName = "Mute";
            }
        }
    }
}
