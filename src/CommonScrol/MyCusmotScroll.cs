/*
 * Each frame, held arrow keys move the assigned ScrollRect's normalized position along the axes it
 * has enabled, scaled by frame time so the speed does not depend on frame rate.
 */
using UnityEngine;
using UnityEngine.UI;

public class MyCusmotScroll : MonoBehaviour
{
    [SerializeField] ScrollRect scrollRect;
    /// <summary>
    /// Normalized units per second: at 0.05, a key must be held for 20 seconds to cross the whole
    /// range from 0 to 1.
    /// </summary>
    [SerializeField] float scrollSpeed = 0.05f;

    void Update()
    {
        if (scrollRect == null)
            return;

        // Vertical
        if (scrollRect.vertical && Input.GetKey(KeyCode.UpArrow))
        {
            // Up raises the value because 1 is the top in vertical normalized position, and the
            // else branch means Up wins when both keys are held.
            scrollRect.verticalNormalizedPosition += scrollSpeed * Time.deltaTime;
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
        }
        else if (scrollRect.vertical && Input.GetKey(KeyCode.DownArrow))
        {
            scrollRect.verticalNormalizedPosition -= scrollSpeed * Time.deltaTime;
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
        }

        // Horizontal
        if (scrollRect.horizontal && Input.GetKey(KeyCode.RightArrow))
        {
            scrollRect.horizontalNormalizedPosition += scrollSpeed * Time.deltaTime;
            scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition);
        }
        else if (scrollRect.horizontal && Input.GetKey(KeyCode.LeftArrow))
        {
            scrollRect.horizontalNormalizedPosition -= scrollSpeed * Time.deltaTime;
            scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition);
        }
    }
}
