/*
 * Shows a live TV control panel on mouse input, hides it after a period without input, and toggles
 * full screen on a double left click. Each frame, Update checks input, then the idle timeout, then
 * double clicks; the first two share isMouseMoving and lastMouseMoveTime. The panel stays hidden
 * while the EPG list or track group is open.
 */
using LibVLCSharp;
using UnityEngine;
using UnityEngine.UI;

public class LiveTvControllerHide : MonoBehaviour
{
    [SerializeField]
    private GameObject controllerPanel;
    [SerializeField]
    private GameObject contentScroll;
    [SerializeField]
    private GameObject trackGroup;
    [SerializeField]
    private GameObject epgListObj;
    [SerializeField]
    private float hideDelay = 5f;

    private float lastMouseMoveTime;
    private bool isMouseMoving;

    // Đối tượng để xử lý click hai lần
    private float lastClickTime;
    /// <summary>
    /// Two clicks at most 0.3 seconds apart count as a double click: clicks at 10.0 and 10.25
    /// toggle full screen, clicks at 10.0 and 10.4 do not.
    /// </summary>
    private float doubleClickThreshold = 0.3f;

    void Start()
    {
        controllerPanel.SetActive(true);
        contentScroll.SetActive(false);
        epgListObj.SetActive(false);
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
            if (!epgListObj.activeSelf && !trackGroup.activeSelf)
            {
                // The panel is shown only on the first input after an idle period, because
                // isMouseMoving stays true until auto-hide or a close call clears it.
                if (!isMouseMoving)
                {
                    controllerPanel.SetActive(true);
                }
            }
            else
            {
                // While the EPG list or track group is open, input hides the panel instead, but it
                // still restarts the idle timer below.
                controllerPanel.SetActive(false);
            }
            isMouseMoving = true;
            lastMouseMoveTime = Time.time;
        }
    }

    private void HandleAutoHide()
    {
        // With hideDelay 5 and the last input at 12.0, everything is hidden on the first frame
        // after 17.0.
        if (isMouseMoving && Time.time - lastMouseMoveTime > hideDelay)
        {
            controllerPanel.SetActive(false);
            contentScroll.SetActive(false);
            epgListObj.SetActive(false);
            isMouseMoving = false;
        }
    }

    private void HandleDoubleClick()
    {
        if (Input.GetMouseButtonDown(0))
        {
            float timeSinceLastClick = Time.time - lastClickTime;
            lastClickTime = Time.time;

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
        // The panel closes only when neither the content scroll nor the EPG list is open.
        if (contentScroll.activeSelf== false && epgListObj.activeSelf == false)
        {
            controllerPanel.SetActive(false);
            isMouseMoving = false;
        }
    }

    public void CloseEpgListObj()
    {
        epgListObj.SetActive(false);
        // Clearing the flag lets the next mouse input show the panel again.
        isMouseMoving = false;
    }
}
