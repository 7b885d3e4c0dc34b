/*
 * Pages a horizontal scroll view left and right with two buttons and hides each button at its end
 * of the list. Each click sets a normalized target one viewport away from the current position. A
 * coroutine then eases toward that target, and Update checks every frame which buttons should
 * show.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TheaterListUI : MonoBehaviour
{
    public ScrollRect scrollView;
    public Button leftButton;
    public Button rightButton;
    public float scrollSpeed = 10f;
    /// <summary>
    /// A position within 0.05 of either end counts as that end, and the button for that side is
    /// hidden.
    /// </summary>
    private float edgeThreshold = 0.05f;

    /// <summary>
    /// The target is a horizontalNormalizedPosition, clamped to the range 0 to 1.
    /// </summary>
    private float targetScroll;
    private RectTransform contentRect;
    private RectTransform viewportRect;

    void Start()
    {
        contentRect = scrollView.content;
        viewportRect = scrollView.viewport;
        targetScroll = scrollView.horizontalNormalizedPosition;
        leftButton.onClick.AddListener(() => ScrollLeft());
        rightButton.onClick.AddListener(() => ScrollRight());
    }

    void Update()
    {
        UpdateButtonVisibility();
    }

    public void ScrollLeft()
    {
        float contentWidth = contentRect.rect.width;
        float viewportWidth = viewportRect.rect.width;
        // Step is one viewport over the scrollable width, e.g. a 400 wide viewport over 1600 of
        // content moves a third.
        float scrollStep = viewportWidth / (contentWidth - viewportWidth);
        // The step is taken from where the view is now, not from the previous target, so a click
        // during a scroll moves on from the view's current position.
        targetScroll = Mathf.Clamp(scrollView.horizontalNormalizedPosition - scrollStep, 0f, 1f);

        // StopAllCoroutines ends any scroll still running, so only one coroutine moves the view.
        StopAllCoroutines();
        StartCoroutine(SmoothScroll());
    }

    public void ScrollRight()
    {
        float contentWidth = contentRect.rect.width;
        float viewportWidth = viewportRect.rect.width;
        float scrollStep = viewportWidth / (contentWidth - viewportWidth);
        Debug.Log($"{scrollStep} {targetScroll}");
        // Mirrors ScrollLeft, but the step is added to the current position.
        targetScroll = Mathf.Clamp(scrollView.horizontalNormalizedPosition + scrollStep, 0f, 1f);
        Debug.Log($"{scrollStep} {targetScroll}");

        StopAllCoroutines();
        StartCoroutine(SmoothScroll());
    }

    /// <summary>
    /// Each frame closes a deltaTime * scrollSpeed share of the remaining distance; at 60 frames
    /// per second and a speed of 10, that is about a sixth of the gap. Once within 0.001 of the
    /// target, the view is set exactly to it.
    /// </summary>
    IEnumerator SmoothScroll()
    {
        while (Mathf.Abs(scrollView.horizontalNormalizedPosition - targetScroll) > 0.001f)
        {
            scrollView.horizontalNormalizedPosition = Mathf.Lerp(scrollView.horizontalNormalizedPosition, targetScroll, Time.deltaTime * scrollSpeed);
            yield return null;
        }
        scrollView.horizontalNormalizedPosition = targetScroll;
    }

    private void UpdateButtonVisibility()
    {
        // With no cards in the content, both buttons are hidden whatever the scroll position.
        if (contentRect.childCount == 0)
        {
            leftButton.gameObject.SetActive(false);
            rightButton.gameObject.SetActive(false);
            return;
        }

        if (scrollView.horizontalNormalizedPosition <= edgeThreshold)
        {
            leftButton.gameObject.SetActive(false);
        }
        else
        {
            leftButton.gameObject.SetActive(true);
        }

        if (scrollView.horizontalNormalizedPosition >= 1f - edgeThreshold)
        {
            rightButton.gameObject.SetActive(false);
        }
        else
        {
            rightButton.gameObject.SetActive(true);
        }
    }
}
