/*
 * Wires three buttons to start Netcode's NetworkManager as server, host or client; listeners
 * attach in Awake, so all three button fields must be assigned before the object wakes.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class UsumeNetworkManagerUI : MonoBehaviour
{
    [SerializeField] private Button serverButton;
    [SerializeField] private Button hostButton;
    [SerializeField] private Button clientButton;

    private void Awake()
    {
        serverButton.onClick.AddListener(()=> {
            NetworkManager.Singleton.StartServer();
        });
        hostButton.onClick.AddListener(()=> {
            NetworkManager.Singleton.StartHost();
        });
        clientButton.onClick.AddListener(()=> {
            NetworkManager.Singleton.StartClient();
        });
    }

}
