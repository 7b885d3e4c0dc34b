using UnityEngine;

/// <summary>
/// The loading music on the object tagged "Music", started, restarted and checked by the loading
/// curtain.
/// </summary>
public class LoadingMusicClass : MonoBehaviour
{
    public AudioSource _audioSource;

    public void PlayMusic()
    {
        if (!_audioSource.isPlaying)
        {
            _audioSource.Play();
        }
    }

    /// <summary>
    /// Stops the music, so the next PlayMusic starts it from the beginning.
    /// </summary>
    public void ResetMusic()
    {
        _audioSource.Stop();
    }

    public bool CheckMusic()
    {
        return _audioSource.isPlaying;
    }
}
