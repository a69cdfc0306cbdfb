// Stand-in for UnityEngine.Input, Touch, KeyCode and Cursor (Unity is not on this machine): no touch and no key unless the host or a test delivers one (Input.DeliverTouch, Input.DeliverKeyUp), which then holds for the next frame only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public partial struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// Only Escape and BackQuote exist here, with the same numbers Unity gives them; Unity's
    /// KeyCode has many more keys.
    /// </summary>
    public enum KeyCode
    {
        Escape = 27,
        BackQuote = 96
    }

    public static partial class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static int touchesFrame = -1;
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static int keysUpFrame = -1;

        public static bool multiTouchEnabled { get; set; } = true;

        public static int touchCount
        {
            get
            {
                if (touchesFrame != Time.frameCount)
                {
                    return 0;
                }
                return multiTouchEnabled ? touches.Count : Math.Min(touches.Count, 1);
            }
        }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return touches[index];
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return keysUpFrame == Time.frameCount && keysUp.Contains(key);
        }

        internal static void reset()
        {
            touches.Clear();
            keysUp.Clear();
            touchesFrame = keysUpFrame = -1;
        }

        public static void DeliverTouch(Touch touch)
        {
            if (touchesFrame != Time.frameCount + 1)
            {
                touches.Clear();
                touchesFrame = Time.frameCount + 1;
            }
            touches.Add(touch);
        }

        public static void DeliverKeyUp(KeyCode key)
        {
            if (keysUpFrame != Time.frameCount + 1)
            {
                keysUp.Clear();
                keysUpFrame = Time.frameCount + 1;
            }
            keysUp.Add(key);
        }
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;

        /// <summary>
        /// Empty body: the cursor image never changes, whereas Unity shows the given texture as the
        /// cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}
