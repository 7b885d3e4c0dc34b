// Stand-in for UnityEngine.SceneManagement: LoadScene runs at the end of the frame, destroying every object not
// kept by DontDestroyOnLoad (and not an asset) and calling the builder the host registered with Engine.RegisterScene.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.active };
    }
}
