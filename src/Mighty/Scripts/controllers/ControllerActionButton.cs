/*
 * Lets a gamepad or keyboard press trigger a Unity UI button. Each frame, Update checks the
 * configured action against InControl input or the ControllerSupportManager's player actions. On a
 * press this frame, it invokes the button's onClick listeners directly, just as a click would.
 * Nothing fires while the button is missing, disabled or not interactable.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;

public sealed class ControllerActionButton : MonoBehaviour
{
    public ControllerAction ActionToPressButtonOn;
    public Button ButtonToActivate;

    /// <summary>
    /// Selects which input presses the button. ControllerActionImage reuses this enum to pick the
    /// matching glyph.
    /// </summary>
    public enum ControllerAction
    {
        AnyButton,
        Fire,
        Magnet,
        UseFreeze,
        UseCanOfBalls,
        UseBomb,
        OpenSpecials,
        Back
    }

    private void Update()
    {
        // A missing button is reported on every frame it stays unassigned, not just once.
        if (ButtonToActivate == null)
        {
            MDebug.LogError("[ControllerActionButton] No button assigned on controller action button script at " + this.name);
            return;
        }
        // Skipping disabled or non-interactable buttons means a controller press can only produce
        // a click that a pointer could also make.
        if (!ButtonToActivate.enabled || !ButtonToActivate.interactable)
        {
            return;
        }
        // AnyButton accepts any device button or any keyboard key. WasPressed is true only on the
        // frame of the press, so holding the button does not repeat the click.
        if (ActionToPressButtonOn == ControllerAction.AnyButton &&
            (InputManager.ActiveDevice.AnyButton.WasPressed || InputManager.AnyKeyIsPressed))
        {
            ButtonToActivate.onClick.Invoke();
        }
        else if (ActionToPressButtonOn == ControllerAction.Fire && 
            ControllerSupportManager.instance.PlayerActions.Fire.WasPressed)
        {
            ButtonToActivate.onClick.Invoke();
        }
        else if (ActionToPressButtonOn == ControllerAction.Magnet &&
            ControllerSupportManager.instance.PlayerActions.Fire.WasPressed)
        {
            ButtonToActivate.onClick.Invoke();
        }
        else if (ActionToPressButtonOn == ControllerAction.UseFreeze &&
            ControllerSupportManager.instance.PlayerActions.UseFreeze.WasPressed)
        {
            ButtonToActivate.onClick.Invoke();
        }
        else if (ActionToPressButtonOn == ControllerAction.UseCanOfBalls &&
            ControllerSupportManager.instance.PlayerActions.UseCanOfBalls.WasPressed)
        {
            ButtonToActivate.onClick.Invoke();
        }
        else if (ActionToPressButtonOn == ControllerAction.UseBomb &&
            ControllerSupportManager.instance.PlayerActions.UseBomb.WasPressed &&
            !ControllerSupportManager.instance.IsActiveDeviceAppleTvRemote)
        {
            ButtonToActivate.onClick.Invoke();
        }
        else if (ActionToPressButtonOn == ControllerAction.OpenSpecials &&
            ControllerSupportManager.instance.PlayerActions.OpenSpecials.WasPressed)
        {
            ButtonToActivate.onClick.Invoke();
        }
        else if (ActionToPressButtonOn == ControllerAction.Back &&
            ControllerSupportManager.instance.PlayerActions.Menu.WasPressed)
        {
            ButtonToActivate.onClick.Invoke();
        }
    }
}
