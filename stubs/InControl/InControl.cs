// Stand-in for InControl (controller input for Unity): no controller or keyboard is attached here, so the active device is InputDevice.Null, no device is listed and no action or button was pressed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.EventSystems;

namespace InControl
{
    public enum BindingSourceType
    {
        None,
        DeviceBindingSource,
        KeyBindingSource,
        MouseBindingSource
    }

    public enum InputControlType
    {
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        Action1,
        Action2,
        Action3,
        Action4,
        Start,
        Menu,
        Options
    }

    public enum Key
    {
        A,
        B,
        O,
        X,
        Y,
        Space,
        Return,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow
    }

    public enum Mouse
    {
        NegativeX,
        PositiveX,
        NegativeY,
        PositiveY
    }

    public enum InputDeviceClass
    {
        Controller,
        Keyboard
    }

    public enum InputDeviceStyle
    {
        Generic
    }

    public class InputControl
    {
        public bool WasPressed
        {
            get { return false; }
        }
    }

    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice("None");

        internal InputDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public InputDeviceClass DeviceClass { get; }
        public InputDeviceStyle DeviceStyle { get; }
        public InputControl AnyButton { get; } = new InputControl();
        public InputControl LeftTrigger { get; } = new InputControl();
        public InputControl RightTrigger { get; } = new InputControl();
    }

    public static class InputManager
    {
        static readonly ReadOnlyCollection<InputDevice> devices = new List<InputDevice>().AsReadOnly();
        static Action<InputDevice> activeDeviceChanged;

        /// <summary>
        /// Handlers are stored but never invoked here, since ActiveDevice never changes; InControl
        /// raises this event whenever another device becomes active.
        /// </summary>
        public static event Action<InputDevice> OnActiveDeviceChanged
        {
            add { activeDeviceChanged += value; }
            remove { activeDeviceChanged -= value; }
        }

        public static InputDevice ActiveDevice
        {
            get { return InputDevice.Null; }
        }

        public static ReadOnlyCollection<InputDevice> Devices
        {
            get { return devices; }
        }

        public static bool AnyKeyIsPressed
        {
            get { return false; }
        }
    }

    public class PlayerAction
    {
        readonly List<object> defaultBindings = new List<object>();

        internal PlayerAction()
        {
        }

        public bool WasPressed
        {
            get { return false; }
        }

        public void AddDefaultBinding(InputControlType control)
        {
            defaultBindings.Add(control);
        }

        public void AddDefaultBinding(Key key)
        {
            defaultBindings.Add(key);
        }

        public void AddDefaultBinding(Mouse control)
        {
            defaultBindings.Add(control);
        }
    }

    public class PlayerTwoAxisAction
    {
        internal PlayerTwoAxisAction()
        {
        }

        public float X
        {
            get { return 0f; }
        }

        public float Y
        {
            get { return 0f; }
        }
    }

    public abstract class PlayerActionSet
    {
        readonly List<PlayerAction> actions = new List<PlayerAction>();

        public BindingSourceType LastInputType
        {
            get { return BindingSourceType.None; }
        }

        /// <summary>
        /// The name is ignored here, whereas InControl gives the action that name.
        /// </summary>
        protected PlayerAction CreatePlayerAction(string name)
        {
            PlayerAction action = new PlayerAction();
            actions.Add(action);
            return action;
        }

        /// <summary>
        /// The four actions are ignored, and X and Y of the result always read 0; InControl derives
        /// both axes from these actions.
        /// </summary>
        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            return new PlayerTwoAxisAction();
        }

        public void Destroy()
        {
            actions.Clear();
        }
    }

    public class InControlInputModule : UIBehaviour
    {
        public float analogMoveThreshold = 0.5f;

        public PlayerAction SubmitAction { get; set; }
        public PlayerAction CancelAction { get; set; }
        public PlayerTwoAxisAction MoveAction { get; set; }
    }
}
