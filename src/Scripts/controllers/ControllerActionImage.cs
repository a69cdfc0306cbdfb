/*
 * Shows the controller glyph for one action on an SVG image and keeps it current. On enable, it
 * draws the glyph and subscribes to InControl's active-device change and the
 * ControllerSupportManager's input-type change. Both events redraw the image on the next frame
 * from the manager's current device mapping, and a null mapping clears the image. Unsubscribing is
 * skipped while the application quits.
 */
using UnityEngine;
using InControl;
using SVGImporter;

public sealed class ControllerActionImage : MonoBehaviour
{
    public SVGImage ControllerButtonImage;
    public ControllerActionButton.ControllerAction ControllerAction;
    /// <summary>
    /// Set by Application.quitting so that OnDisable skips unsubscribing during shutdown.
    /// </summary>
    private bool applicationIsQuitting;

    /// <summary>
    /// The quit hook is added in Awake and removed in OnDestroy, so it covers the object's whole
    /// life regardless of enabled state.
    /// </summary>
    private void Awake()
    {
		Application.quitting += ApplicationQuitting;
    }

    private void OnEnable()
    {
        // Without the manager, nothing is drawn or subscribed; the next enable tries again.
        if (ControllerSupportManager.instance == null)
        {
            return;
        }
        OnActiveDeviceChanged(null);
        InputManager.OnActiveDeviceChanged += OnActiveDeviceChanged;
        ControllerSupportManager.instance.InputTypeChanged += InputTypeChanged;
    }

    private void OnDisable()
    {
        if (!applicationIsQuitting)
        {
            if (ControllerSupportManager.instance != null)
            {
                ControllerSupportManager.instance.InputTypeChanged -= InputTypeChanged;
            }
			InputManager.OnActiveDeviceChanged -= OnActiveDeviceChanged;
        }
    }

    private void OnDestroy()
    {
        Application.quitting -= ApplicationQuitting;
    }

    #region Callbacks

	private void ApplicationQuitting()
	{
		applicationIsQuitting = true;
	}

    private void InputTypeChanged(ControllerSupportManager.InputType inputType)
    {
        OnActiveDeviceChanged(null);
    }

    private void OnActiveDeviceChanged(InputDevice newActiveDevice)
    {
        // The device argument is ignored; the manager's mapping decides the glyph, and it is read
        // one frame after the event.
        AnimationHelper.playOnNextFrame(this, () =>
        {
            var currentInputDevice = ControllerSupportManager.instance.CurrentInputDeviceSvgMapping;
            if(currentInputDevice == null)
            {
                ControllerButtonImage.vectorGraphics = null;
            }
            else
            {
                switch (ControllerAction)
                {
                    case ControllerActionButton.ControllerAction.Fire:
                        ControllerButtonImage.vectorGraphics = currentInputDevice.FireButtonSvg;
                        break;
                    case ControllerActionButton.ControllerAction.Magnet:
                        ControllerButtonImage.vectorGraphics = currentInputDevice.FireButtonSvg;
                        break;
                    case ControllerActionButton.ControllerAction.UseFreeze:
                        ControllerButtonImage.vectorGraphics = currentInputDevice.UseFreezeButtonSvg;
                        break;
                    case ControllerActionButton.ControllerAction.UseCanOfBalls:
                        ControllerButtonImage.vectorGraphics = currentInputDevice.UseCanOfBallsButtonSvg;
                        break;
                    case ControllerActionButton.ControllerAction.UseBomb:
                        ControllerButtonImage.vectorGraphics = currentInputDevice.UseBombButtonSvg;
                        break;
                    case ControllerActionButton.ControllerAction.OpenSpecials:
                        ControllerButtonImage.vectorGraphics = currentInputDevice.OpenSpecialsButtonSvg;
                        break;
                    case ControllerActionButton.ControllerAction.Back:
                        ControllerButtonImage.vectorGraphics = currentInputDevice.BackButtonSvg;
                        break;
                    // AnyButton has no glyph and ends up here, leaving the previous image in
                    // place.
                    default:
                        MDebug.LogError("[ControllerActionImage] OnActiveDeviceChanged - Unsupported ControllerAction: " + ControllerAction.ToString());
                        break;
                }
            }
        });
    }

    #endregion
}
