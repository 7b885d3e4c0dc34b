/*
 * Disables the camera on every spawned copy that another client owns.
 */
using Unity.Netcode;
using UnityEngine;

public class CameraManager : NetworkBehaviour
{
    public Camera cam;
    public override void OnNetworkSpawn()
    {
        if (!IsOwner)
        {
            cam.enabled = false;
        }
        
    }
}
