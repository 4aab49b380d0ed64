/*
 * Shows a movie control panel on mouse input, hides it after hideDelay seconds without input, and
 * toggles full screen on a double left click. Update runs input detection, then auto-hide, then
 * double-click detection each frame. Only an open track group suppresses the panel.
 */
using UnityEngine;

public class MovieController : MonoBehaviour
{
    [SerializeField]
    private GameObject controllerPanel;

    [SerializeField]
    private GameObject trackGroup;

    [SerializeField]
    private float hideDelay = 5f;

    private float lastMouseMoveTime;
    private bool isMouseMoving;

    // Đối tượng để xử lý click hai lần
    private float lastClickTime;
    private float doubleClickThreshold = 0.3f;

    void Start()
    {
        controllerPanel.SetActive(true);
    }

    private void Update()
    {
        HandleMouseMovement();
        HandleAutoHide();
        HandleDoubleClick();
    }

    private void HandleMouseMovement()
    {
        if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0 || Input.GetMouseButtonDown(0))
        {
            if (!trackGroup.activeSelf)
            {
                // Input shows the panel only when isMouseMoving is false, so after the track group
                // closes, the panel stays hidden until the idle timeout or CloseButton resets the
                // flag.
                if (!isMouseMoving)
                {
                    controllerPanel.SetActive(true);
                }
            }
            else
            {
                controllerPanel.SetActive(false);
            }
            isMouseMoving = true;
            lastMouseMoveTime = Time.time;
        }
    }

    private void HandleAutoHide()
    {
        // Any mouse movement or left click restarts this countdown through lastMouseMoveTime.
        if (isMouseMoving && Time.time - lastMouseMoveTime > hideDelay)
        {
            controllerPanel.SetActive(false);
            isMouseMoving = false;
        }
    }

    private void HandleDoubleClick()
    {
        if (Input.GetMouseButtonDown(0))
        {
            float timeSinceLastClick = Time.time - lastClickTime;
            lastClickTime = Time.time;

            // With clicks at 3.0 and 3.2, the gap of 0.2 is within the threshold, so full screen
            // toggles.
            if (timeSinceLastClick <= doubleClickThreshold)
            {
                ToggleFullScreen();
                lastClickTime = float.NegativeInfinity; // a third click starts a new pair
            }
        }
    }

    private void ToggleFullScreen()
    {
        Screen.fullScreen = !Screen.fullScreen;
    }

    public void CloseButton()
    {
        controllerPanel.SetActive(false);
        // Resetting the flag lets the next mouse input reopen the panel.
        isMouseMoving = false;
    }
}
