// Stand-in for Unity's built-in components and assets: Animator (records the state it plays), AudioSource,
// AudioClip, Rigidbody (moved by the loop, no collisions), Camera, CanvasGroup, Sprite, Texture2D (PNG size).
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state == name;
    }

    public sealed class Animator : Behaviour
    {
        [SerializeField] string state;
        public void Play(string stateName) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public float volume = 1;
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (!isActiveAndEnabled) Debug.LogWarning("Can not play a disabled audio source");
            else isPlaying = clip != null;
        }

        public void Stop() => isPlaying = false;
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    // Width and height of downloaded data come from a PNG header (0 for other data), or a blank
    // texture is made at a size.
    public sealed class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        internal Texture2D(byte[] data)
        {
            if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
        }
    }
}
