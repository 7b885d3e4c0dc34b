/*
 * Drives the loading curtain: an animator plays the fade clips, and the music object tagged
 * "Music" is looked up on every call to start, restart or fade its audio. Start keeps the first
 * instance as the static Instance and, when transitionOnEnable is set, lifts the curtain after
 * three seconds. FadeIn and FadeOut run an optional callback after a fixed 0.4 s wait, so work
 * such as a scene load starts once the clip has had that long to play.
 */
using UnityEngine;
using System.Collections;

public class LoadingTransitionManager : MonoBehaviour
{
    [SerializeField] private Animator anim;
    /// <summary>
    /// This wait is not read from the clips, so it must be kept in step with their length.
    /// </summary>
    private float animationDuration = 0.4f;
    [SerializeField] private AudioSource TheaterLoadingSoundSource;
    [SerializeField] private AudioClip TheaterLoadingSound;
    public static LoadingTransitionManager Instance;

    public bool transitionOnEnable = true;

    private void Start() 
    {
        // Any later copy destroys its own GameObject and stops before it touches Instance or the
        // music.
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
        
        if (transitionOnEnable)
        {
            DelayedFadeOut(3f);
        }
    }

    public void DelayedFadeOut(float delay)
    {
        FOLoadingTheaterSound();
        StartCoroutine(DelayedFadeOutCoroutine(delay));
    }

    /// <summary>
    /// With delay 3, the curtain fades out after 3 s and the music then ramps down over a further 3
    /// s, so the whole sequence takes about 6 s.
    /// </summary>
    private IEnumerator DelayedFadeOutCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        FadeOut();
        StartCoroutine(AudioFadeout(delay));
    }

    public void FadeIn(System.Action onComplete = null)
    {
        anim.Play("FadeIn");
        FILoadingTheaterSound();
        StartCoroutine(ExecuteAfterAnimation(animationDuration, onComplete));
    }

    public void FadeOut(System.Action onComplete = null)
    {
        anim.Play("FadeOut");
        GameObject.FindGameObjectWithTag("Music").GetComponent<LoadingMusicClass>().PlayMusic();
        StartCoroutine(ExecuteAfterAnimation(animationDuration, onComplete));
    }

    private IEnumerator AudioFadeout(float delay)
    {
        GameObject musicObject = GameObject.FindGameObjectWithTag("Music");
        LoadingMusicClass loadingMusic = musicObject.GetComponent<LoadingMusicClass>();
        float OriginalVolume = 1;
        float timer = 0;


        // Volume falls linearly from 1 to 0: with delay 3, at 1.5 s it is Lerp(1, 0, 0.5) = 0.5.
        while(timer < delay)
        {
            timer += Time.deltaTime;
            loadingMusic._audioSource.volume = Mathf.Lerp(OriginalVolume, 0f, timer / delay);
            yield return null;
        }
        // If delay is zero or less, the loop is skipped and only this assignment runs.
        loadingMusic._audioSource.volume = 0f;
        GameObject.FindGameObjectWithTag("Music").GetComponent<LoadingMusicClass>().PlayMusic();
    }

    private IEnumerator ExecuteAfterAnimation(float delay, System.Action onComplete)
    {
        yield return new WaitForSeconds(delay);
        onComplete?.Invoke();
    }

    public void FILoadingTheaterSound()
    {
        LoadingMusicClass loadingMusicInstance = GameObject.FindGameObjectWithTag("Music").GetComponent<LoadingMusicClass>();
        // ResetMusic is called and the volume is set back to 1 before CheckMusic decides whether
        // PlayMusic is also needed.
        GameObject.FindGameObjectWithTag("Music").GetComponent<LoadingMusicClass>().ResetMusic();
        loadingMusicInstance._audioSource.volume = 1f;
        if (loadingMusicInstance._audioSource == null)
            Debug.Log("Either the TheaterLoadingSoundSource is not found and need to be set.");
        if(!loadingMusicInstance.CheckMusic())
        {
            GameObject.FindGameObjectWithTag("Music").GetComponent<LoadingMusicClass>().PlayMusic();
        }
    }
    public void FOLoadingTheaterSound()
    {
        // Unlike the fade-in path, this neither resets the music nor changes its volume; it only
        // calls PlayMusic when CheckMusic reports false.
        LoadingMusicClass loadingMusicInstance = GameObject.FindGameObjectWithTag("Music").GetComponent<LoadingMusicClass>();
        if (loadingMusicInstance._audioSource == null)
            Debug.Log("Either the TheaterLoadingSoundSource or the TheaterLoadingSound are not found and need to be set.");
        if (!loadingMusicInstance.CheckMusic())
        {
            GameObject.FindGameObjectWithTag("Music").GetComponent<LoadingMusicClass>().PlayMusic();
        }
    }
}
