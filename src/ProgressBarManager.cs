/*
 * Animates a progress bar image's width toward a fraction of its mask's width, using a cubic
 * ease-out. Each SetProgress call stops any running animation and starts a new one from the
 * image's present width, so rapid updates never fight over the bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarManager : MonoBehaviour
{
    public Mask progressBarMask; // Assign the Stencil Mask object
    public Image progressBarImage; // Assign the Progress Bar Image object

    private Coroutine currentCoroutine;

    public void SetProgress(float percentage, float duration)
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }
        currentCoroutine = StartCoroutine(AnimateProgressBar(percentage, duration));
    }

    private System.Collections.IEnumerator AnimateProgressBar(float targetPercentage, float duration)
    {
        // percentage is a fraction, not a whole percentage: 0.5 with a 400-unit mask gives a width
        // of 200.
        float targetWidth = progressBarMask.rectTransform.rect.width * targetPercentage;
        float currentWidth = progressBarImage.rectTransform.sizeDelta.x;
        float elapsedTime = 0f;

        // With a duration of zero or less the loop is skipped and the bar jumps straight to the
        // target. Time is added after each frame is drawn, so the first frame uses t = 0.
        while (elapsedTime < duration)
        {
            float t = elapsedTime / duration;
            float easedT = EaseOut(t);
            float newWidth = Mathf.Lerp(currentWidth, targetWidth, easedT);
            progressBarImage.rectTransform.sizeDelta = new Vector2(newWidth, progressBarImage.rectTransform.sizeDelta.y);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        progressBarImage.rectTransform.sizeDelta = new Vector2(targetWidth, progressBarImage.rectTransform.sizeDelta.y);
    }

    private float EaseOut(float t)
    {
        // At t = 0.5 this gives 1 - 0.5³ = 0.875, so most of the movement happens early in the
        // animation.
        return 1f - Mathf.Pow(1f - t, 3f);
    }
}
