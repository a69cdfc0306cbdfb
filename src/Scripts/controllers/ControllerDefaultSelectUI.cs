using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/**
 * ensures a UI object has a specific selecting UI object while a controller is being used for input
 * and blocks selection if we are using a tapper.
 * 
 * Please ensure these things for the best available experience:
 * 
 * - place this script on your Tap Blocker and provide the first default selection item.
 * - Telegraph Button sets a selectee override if the tapper said he was controller selected.
 * - Controller Action Input enables a button only when needed
 * - Spin Wheel takes priority over the selectee override.
 */
public sealed class ControllerDefaultSelectUI : MonoBehaviour
{
    public Selectable DefaultSelectedGameObject;

    public bool FallBackToCloseButton;

    Selectable lastSelectedGameObject;

    Coroutine updateCoroutine;

    /// <summary>
    /// Clears any selection and starts polling every frame until panelWillMoveOut.
    /// </summary>
    public void panelDidMoveIn()
    {
        EventSystem.current.SetSelectedGameObject(null);

        updateCoroutine = StartCoroutine(UpdateCoroutine());
    }

    public void panelWillMoveOut()
    {
        if (updateCoroutine != null)
        {
            StopCoroutine(updateCoroutine);
            updateCoroutine = null;
        }
    }

    /// <summary>
    /// The first check runs a frame after the selection is cleared in panelDidMoveIn.
    /// </summary>
    private IEnumerator UpdateCoroutine()
    {
        yield return null;

        while (true)
        {
            CheckIfNeedToSelect();
            yield return null;
        }
    }

    private void CheckIfNeedToSelect()
    {
        EventSystem currentEventSystem = EventSystem.current;
        if (currentEventSystem == null)
        {
            return;
        }
        // A missing manager is treated the same as touch or mouse input, so the selection stays
        // cleared.
        if (ControllerSupportManager.instance == null || ControllerSupportManager.instance.LastInputTypeIsTouchOrMouse)
        {
            // Block selection since it will close the popup on touch devices
            if (currentEventSystem.currentSelectedGameObject != null)
            {
                currentEventSystem.SetSelectedGameObject(null);
            }
            return;
        }

        // Restores a selection in this order: the last remembered selectable, then
        // DefaultSelectedGameObject, then a "CloseButton" if FallBackToCloseButton is set.
        if (currentEventSystem.currentSelectedGameObject == null || !currentEventSystem.currentSelectedGameObject.activeInHierarchy)
        {
            if (lastSelectedGameObject == null || !lastSelectedGameObject.gameObject.activeInHierarchy)
            {
                if (DefaultSelectedGameObject != null && DefaultSelectedGameObject.gameObject.activeInHierarchy)
                {
                    DefaultSelectedGameObject.Select();
                    lastSelectedGameObject = DefaultSelectedGameObject;
                }
                else if (FallBackToCloseButton)
                {
                    // GameObject.Find searches the whole scene by name among active objects, so it
                    // can match a CloseButton outside this panel.
                    GameObject closeButtonGameObject = GameObject.Find("CloseButton");
                    if (closeButtonGameObject != null && closeButtonGameObject.activeInHierarchy)
                    {
                        Button closeButton = closeButtonGameObject.GetComponent<Button>();
                        if (closeButton != null)
                        {
                            closeButton.Select();
                            lastSelectedGameObject = closeButton;
                        }
                    }
                }
            }
            else
            { 
                lastSelectedGameObject.Select();
            }
        }
        else
        {
            // Remembers where the user moved to. This becomes null when the selected object has no
            // Selectable.
            lastSelectedGameObject = currentEventSystem.currentSelectedGameObject?.GetComponent<Selectable>();
        }
    }
}
