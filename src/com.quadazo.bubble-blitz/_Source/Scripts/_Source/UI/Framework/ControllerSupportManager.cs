/*
 * Tracks how the player is giving input and sets up the InControl actions that UI and gameplay
 * read. While enabled it owns one action set with default bindings and plugs its submit, cancel
 * and navigate actions into the input module. Each frame it classifies the set's last binding
 * source as keyboard, mouse, controller or touch. A change of input type toggles the cursor,
 * re-picks the button icon mapping for the active device and fires InputTypeChanged. Whether a
 * controller is connected is re-checked at most every five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using InControl;
using UnityEngine;

public sealed class ControllerSupportManager : SingletonMono<ControllerSupportManager>
{
	/// <summary>
	/// Named actions for menus and play; the four directional actions exist to build the two-axis
	/// Navigate action, and the mouse-axis actions let mouse movement count as input to the set.
	/// </summary>
	public sealed class InputModuleActions : PlayerActionSet
	{
		public PlayerAction UISubmit;

		public PlayerAction UICancel;

		public PlayerAction Menu;

		public PlayerAction Fire;

		public PlayerAction UseFreeze;

		public PlayerAction UseCanOfBalls;

		public PlayerAction UseBomb;

		public PlayerAction OpenSpecials;

		private PlayerAction NavigateLeft;

		private PlayerAction NavigateRight;

		private PlayerAction NavigateUp;

		private PlayerAction NavigateDown;

		public PlayerTwoAxisAction Navigate;

		private PlayerAction MouseLeft;

		private PlayerAction MouseRight;

		private PlayerAction MouseUp;

		private PlayerAction MouseDown;

		public InputModuleActions()
		{
			UISubmit = CreatePlayerAction("Submit");
			UICancel = CreatePlayerAction("Cancel");
			Menu = CreatePlayerAction("Menu");
			NavigateLeft = CreatePlayerAction("Navigate Left");
			NavigateRight = CreatePlayerAction("Navigate Right");
			NavigateUp = CreatePlayerAction("Navigate Up");
			NavigateDown = CreatePlayerAction("Navigate Down");
			// Left and right form the X axis and down and up the Y axis, with up positive.
			Navigate = CreateTwoAxisPlayerAction(NavigateLeft, NavigateRight, NavigateDown, NavigateUp);
			Fire = CreatePlayerAction("Fire");
			UseFreeze = CreatePlayerAction("Use Freeze");
			UseCanOfBalls = CreatePlayerAction("Use Can Of Balls");
			UseBomb = CreatePlayerAction("Use Bomb");
			OpenSpecials = CreatePlayerAction("Open Specials");
			MouseLeft = CreatePlayerAction("Mouse Left");
			MouseRight = CreatePlayerAction("Mouse Right");
			MouseUp = CreatePlayerAction("Mouse Up");
			MouseDown = CreatePlayerAction("Mouse Down");
		}

		public static InputModuleActions CreateWithDefaultBindings()
		{
			InputModuleActions inputModuleActions = new InputModuleActions();
			inputModuleActions.UISubmit.AddDefaultBinding(InputControlType.Action1);
			inputModuleActions.UISubmit.AddDefaultBinding(Key.Space);
			inputModuleActions.UISubmit.AddDefaultBinding(Key.Return);
			inputModuleActions.UICancel.AddDefaultBinding(InputControlType.Action2);
			inputModuleActions.Menu.AddDefaultBinding(InputControlType.Start);
			inputModuleActions.Menu.AddDefaultBinding(InputControlType.Menu);
			inputModuleActions.Menu.AddDefaultBinding(InputControlType.Options);
			inputModuleActions.NavigateUp.AddDefaultBinding(InputControlType.LeftStickUp);
			inputModuleActions.NavigateUp.AddDefaultBinding(Key.UpArrow);
			inputModuleActions.NavigateDown.AddDefaultBinding(InputControlType.LeftStickDown);
			inputModuleActions.NavigateDown.AddDefaultBinding(Key.DownArrow);
			inputModuleActions.NavigateLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
			inputModuleActions.NavigateLeft.AddDefaultBinding(Key.LeftArrow);
			inputModuleActions.NavigateRight.AddDefaultBinding(InputControlType.LeftStickRight);
			inputModuleActions.NavigateRight.AddDefaultBinding(Key.RightArrow);
			inputModuleActions.Fire.AddDefaultBinding(InputControlType.Action1);
			inputModuleActions.Fire.AddDefaultBinding(Key.Space);
			inputModuleActions.Fire.AddDefaultBinding(Key.A);
			inputModuleActions.UseFreeze.AddDefaultBinding(InputControlType.Action3);
			inputModuleActions.UseFreeze.AddDefaultBinding(Key.X);
			inputModuleActions.UseCanOfBalls.AddDefaultBinding(InputControlType.Action4);
			inputModuleActions.UseCanOfBalls.AddDefaultBinding(Key.Y);
			// Action2 is bound to cancel, bomb and specials alike, and Action1 and Space to both
			// submit and fire, so which effect follows depends on which action the current screen
			// reads.
			inputModuleActions.UseBomb.AddDefaultBinding(InputControlType.Action2);
			inputModuleActions.UseBomb.AddDefaultBinding(Key.B);
			inputModuleActions.OpenSpecials.AddDefaultBinding(InputControlType.Action2);
			inputModuleActions.OpenSpecials.AddDefaultBinding(Key.O);
			inputModuleActions.MouseUp.AddDefaultBinding(Mouse.PositiveY);
			inputModuleActions.MouseDown.AddDefaultBinding(Mouse.NegativeY);
			inputModuleActions.MouseLeft.AddDefaultBinding(Mouse.NegativeX);
			inputModuleActions.MouseRight.AddDefaultBinding(Mouse.PositiveX);
			return inputModuleActions;
		}
	}

	/// <summary>
	/// One device class and style pair to match against the active device; a Keyboard class entry
	/// also matches whenever keyboard is the last input type.
	/// </summary>
	[System.Serializable]
	public sealed class InputDeviceClassStyle
	{
		public InputDeviceClass DeviceClass = InputDeviceClass.Controller;

		public InputDeviceStyle DeviceStyle = InputDeviceStyle.Generic;
	}

	/// <summary>
	/// A set of button icons and the device class and style pairs it serves; OnActiveDeviceChanged
	/// picks the first entry in the list whose pairs match.
	/// </summary>
	[System.Serializable]
	public sealed class InputDeviceSvgMapping
	{
		public string Name;

		public List<InputDeviceClassStyle> InputDeviceClassStyles;

		public SVGImporter.SVGAsset BackButtonSvg;

		public SVGImporter.SVGAsset FireButtonSvg;

		public SVGImporter.SVGAsset UseFreezeButtonSvg;

		public SVGImporter.SVGAsset UseCanOfBallsButtonSvg;

		public SVGImporter.SVGAsset UseBombButtonSvg;

		public SVGImporter.SVGAsset OpenSpecialsButtonSvg;

		public SVGImporter.SVGAsset LeftTriggerSvg;

		public SVGImporter.SVGAsset RightTriggerSvg;

		public SVGImporter.SVGAsset LeftShoulderButtonSvg;

		public SVGImporter.SVGAsset RightShoulderButtonSvg;
	}

	public delegate void InputTypeChangedDelegate(InputType inputType);

	public enum InputType
	{
		Touch,
		Mouse,
		Keyboard,
		Controller
	}

	public InputModuleActions PlayerActions { get; private set; }

	public InControlInputModule InputModule;

	public bool ControllerIsPluggedIn { get; private set; }

	public InputType LastInputType { get; private set; }

	public bool IsActiveDeviceAppleTvRemote { get; private set; }

	public List<InputDeviceSvgMapping> ControllerButtonSvgs;

	public InputDeviceSvgMapping FallbackControllerButtonSvgs;

	public InputDeviceSvgMapping CurrentInputDeviceSvgMapping { get; private set; }

	public InputTypeChangedDelegate InputTypeChanged;

	/// <summary>
	/// True for Touch and Mouse, the pointer-driven types; ControllerSelectableInScroll uses it to
	/// skip scrolling on pointer selection.
	/// </summary>
	public bool LastInputTypeIsTouchOrMouse
	{
		get
		{
			if (LastInputType != InputType.Touch)
			{
				return LastInputType == InputType.Mouse;
			}
			return true;
		}
	}

	/// <summary>
	/// Starts at negative infinity so the first plugged-in check runs at once instead of waiting
	/// five seconds.
	/// </summary>
	private float lastControllerCheckTime = float.NegativeInfinity;

	private Coroutine updateCoroutine;

	protected override void Awake()
	{
		base.Awake();
		ControllerIsPluggedIn = false;
		// Until some binding fires, the input type is assumed to be touch.
		LastInputType = InputType.Touch;
	}

	private void OnEnable()
	{
		// A fresh action set is made on every enable and destroyed in OnDisable, so any reference
		// to the old set kept elsewhere points at a destroyed set.
		PlayerActions = InputModuleActions.CreateWithDefaultBindings();
		if (InputModule != null)
		{
			InputModule.SubmitAction = PlayerActions.UISubmit;
			InputModule.CancelAction = PlayerActions.UICancel;
			InputModule.MoveAction = PlayerActions.Navigate;
		}
		InputManager.OnActiveDeviceChanged += OnActiveDeviceChanged;
		// Called once directly so the icon mapping matches the device already active before any
		// change event arrives.
		OnActiveDeviceChanged(InputManager.ActiveDevice);
		updateCoroutine = StartCoroutine(UpdateCoroutine());
	}

	private void OnDisable()
	{
		if (updateCoroutine != null)
		{
			StopCoroutine(updateCoroutine);
			updateCoroutine = null;
		}
		PlayerActions.Destroy();
		PlayerActions = null;
		if (InputModule != null)
		{
			InputModule.SubmitAction = null;
			InputModule.CancelAction = null;
			InputModule.MoveAction = null;
		}
		InputManager.OnActiveDeviceChanged -= OnActiveDeviceChanged;
	}

	private IEnumerator UpdateCoroutine()
	{
		while (true)
		{
			CheckIsControllerPluggedIn();
			InputType newInputType;
			// The set's last binding source decides the type; any source other than a key, mouse
			// or device binding, including none yet, is treated as touch.
			if (PlayerActions.LastInputType == BindingSourceType.KeyBindingSource)
			{
				newInputType = InputType.Keyboard;
			}
			else if (PlayerActions.LastInputType == BindingSourceType.MouseBindingSource)
			{
				newInputType = InputType.Mouse;
			}
			else if (PlayerActions.LastInputType == BindingSourceType.DeviceBindingSource)
			{
				newInputType = InputType.Controller;
			}
			else
			{
				newInputType = InputType.Touch;
			}
			if (LastInputType != newInputType)
			{
				// LastInputType is updated before OnActiveDeviceChanged runs because the keyboard
				// icon match reads it.
				LastInputType = newInputType;
				Cursor.visible = newInputType == InputType.Mouse;
				OnActiveDeviceChanged(InputManager.ActiveDevice);
				if (InputTypeChanged != null)
				{
					InputTypeChanged(LastInputType);
				}
			}
			yield return null;
		}
	}

	private void CheckIsControllerPluggedIn()
	{
		// Written as not-less-than so the check also runs on the first pass, when the elapsed time
		// is infinite.
		if (!(Time.realtimeSinceStartup - lastControllerCheckTime < 5f))
		{
			ReadOnlyCollection<InputDevice> devices = InputManager.Devices;
			int count = devices.Count;
			bool controllerIsPluggedIn = false;
			for (int i = 0; i < count; i++)
			{
				string deviceName = devices[i].Name.ToLower();
				// Any device whose lowercased name lacks both "keyboard" and "mouse" counts as a
				// controller, e.g. one named "Generic Gamepad" would.
				if (!deviceName.Contains("keyboard") && !deviceName.Contains("mouse"))
				{
					controllerIsPluggedIn = true;
					break;
				}
			}
			ControllerIsPluggedIn = controllerIsPluggedIn;
			lastControllerCheckTime = Time.realtimeSinceStartup;
		}
	}

	private void OnActiveDeviceChanged(InputDevice newActiveDevice)
	{
		// No active device clears the mapping, so no button icons are chosen.
		if (newActiveDevice == null || newActiveDevice == InputDevice.Null)
		{
			CurrentInputDeviceSvgMapping = null;
			return;
		}
		for (int i = 0; i < ControllerButtonSvgs.Count; i++)
		{
			for (int j = 0; j < ControllerButtonSvgs[i].InputDeviceClassStyles.Count; j++)
			{
				// Mappings are scanned in list order and the first hit wins, so a keyboard entry
				// placed early takes over whenever the last input was keyboard, whatever the
				// active device is.
				if (LastInputType == InputType.Keyboard && ControllerButtonSvgs[i].InputDeviceClassStyles[j].DeviceClass == InputDeviceClass.Keyboard)
				{
					CurrentInputDeviceSvgMapping = ControllerButtonSvgs[i];
					return;
				}
				if (newActiveDevice.DeviceClass == ControllerButtonSvgs[i].InputDeviceClassStyles[j].DeviceClass && newActiveDevice.DeviceStyle == ControllerButtonSvgs[i].InputDeviceClassStyles[j].DeviceStyle)
				{
					CurrentInputDeviceSvgMapping = ControllerButtonSvgs[i];
					return;
				}
			}
		}
		// With no matching entry, controllers get the fallback icons while keyboard, mouse and
		// touch get none.
		if (LastInputType == InputType.Controller)
		{
			CurrentInputDeviceSvgMapping = FallbackControllerButtonSvgs;
		}
		else
		{
			CurrentInputDeviceSvgMapping = null;
		}
	}
}
