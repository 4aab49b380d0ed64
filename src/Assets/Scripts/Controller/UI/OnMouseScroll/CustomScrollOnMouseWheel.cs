using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Eases the ScrollRect toward a target driven by the mouse wheel. This only runs while the pointer
/// is over it.
/// </summary>
public class CustomScrollOnMouseWheel : MonoBehaviour
{
    [SerializeField] private ScrollRect scrollRect; // Assign in Inspector
    [SerializeField] private float scrollSpeed = 1f; // Adjust speed as needed
    [SerializeField] private float smoothTime = 0.1f; // Smoothing time
    [SerializeField] private float targetScrollPosition = 1f; // Target position (1 = top, 0 = bottom)

    private float velocity; // Used for SmoothDamp
    private bool wheelScrolling; // A wheel scroll is still easing to its target
    private RectTransform scrollRectTransform; // Cached RectTransform of ScrollRect

    void Awake()
    {
        scrollRectTransform = scrollRect.GetComponent<RectTransform>();
    }

    void Update()
    {
        // Check if the mouse is over the ScrollRect
        if (!RectTransformUtility.RectangleContainsScreenPoint(scrollRectTransform, Input.mousePosition, Camera.main))
            return; // Mouse is NOT over ScrollRect, so ignore scrolling

        // Get the scroll delta
        float scrollDelta = Input.GetAxis("Mouse ScrollWheel");

        // Wheel up gives a positive delta, which moves toward 1 (the top). Example: at 0.5 with
        // delta 0.1 and scrollSpeed 1, the target becomes 0.6.
        if (scrollDelta != 0)
        {
            // Update target position with clamping, from where the list is unless a wheel scroll is still easing
            targetScrollPosition = Mathf.Clamp01((wheelScrolling ? targetScrollPosition : scrollRect.verticalNormalizedPosition) + scrollDelta * scrollSpeed);
            wheelScrolling = true;
        }

        if (!wheelScrolling)
            return; // Leave a dragged list where the user put it

        // Apply SmoothDamp to make it smooth
        scrollRect.verticalNormalizedPosition = Mathf.SmoothDamp(scrollRect.verticalNormalizedPosition, targetScrollPosition, ref velocity, smoothTime);
        // Easing stops within 0.001 of the target, so drag input is no longer overwritten. If the
        // pointer leaves mid-ease, the ease pauses until it returns.
        wheelScrolling = System.Math.Abs(scrollRect.verticalNormalizedPosition - targetScrollPosition) > 0.001f;
    }
}
