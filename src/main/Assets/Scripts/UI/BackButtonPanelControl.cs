/*
 * Lets the back button trigger this object's Button: if the Button is active, enabled and
 * interactable, a synthetic pointer click is sent to it and true is returned; otherwise false.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public sealed class BackButtonPanelControl : MonoBehaviour
{

    public bool handleBackButton()
    {
        Button btn = this.GetComponent<Button> ();
        if (btn != null && btn.isActiveAndEnabled && btn.interactable)
        {
          PointerEventData fakeEvent = new PointerEventData(EventSystem.current);
              ExecuteEvents.Execute(btn.gameObject, fakeEvent, ExecuteEvents.pointerClickHandler);
              return true;
        }

        return false;
    }
}
