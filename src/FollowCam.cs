/*
 * Each LateUpdate, after other scripts have moved, the camera is placed at a fixed offset from
 * player. The Z offset is camZPos minus 9.86, and fieldOfView is applied on enable.
 */
using UnityEngine;

public class FollowCam : MonoBehaviour
{
    public Transform player;
    public float camXPos, camZPos;

    public float camYPos = 9.86f, fov = 70.5f;

    private void OnEnable()
    {
        gameObject.GetComponent<Camera>().fieldOfView = fov;
    }

    void LateUpdate()
    {
        CheckForPlayer();
    }

    void CheckForPlayer()
    {
        if (player != null)
        {
            Vector3 newPos = new Vector3(camXPos, camYPos, (camZPos - 9.86f));
            transform.position = player.transform.position + newPos;
        }

    }
}
