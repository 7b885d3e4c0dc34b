using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Switches scenes by name: through netcode's scene manager while a session runs, so clients
/// follow the host, else with SceneManager.
/// </summary>
public class SceneTransitionManager : MonoBehaviour
{
    public enum Scene { LoginScene, StartupScene, GameScene }

    public static SceneTransitionManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void SwitchScene(Scene scene)
    {
        string sceneName = scene.ToString();
        Debug.Log("[SceneTransitionManager] Loading " + sceneName);
        if (NetworkManager.Singleton.IsListening)
        {
            NetworkManager.Singleton.SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        }
        else
        {
            SceneManager.LoadScene(sceneName);
        }
    }
}
