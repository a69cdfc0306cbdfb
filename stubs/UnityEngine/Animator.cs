// Stand-in for UnityEngine.Animator and Font (Unity is not on this machine): plain, they keep what is set and record what is played; no clip plays, but
// the clip events that a view gives an Animator (state or trigger, time, method) are sent to its object after that state is played or triggered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();

        public string currentState { get; private set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized { get { return owner != null && owner.activeInHierarchy; } }
        [SerializeField] List<string> m_Layers = new List<string> { "Base Layer" };
        [SerializeField] List<AnimatorClipEvent> m_ClipEvents = new List<AnimatorClipEvent>();
        int enteredCount;

        public int layerCount { get { return m_Layers.Count; } }
        public int GetLayerIndex(string layerName) { return m_Layers.IndexOf(layerName); }


        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        /// <summary>
        /// The layer and normalizedTime are ignored here, and the state is only recorded as
        /// current, unlike Unity, which plays the state on the given layer from that point in its
        /// clip.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { enter(stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { enter(stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { enter(stateName); }
        public void SetTrigger(string name) { triggers.Add(name); sendClipEvents(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
        public bool isTriggerSet(string name) { return triggers.Contains(name); }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) ? (float)v : 0f; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) ? (int)v : 0; }
        /// <summary>
        /// This stub ignores the weight, unlike Unity, which stores it and blends that layer by it.
        /// </summary>
        public void SetLayerWeight(int layerIndex, float weight) { }
        public void StopPlayback() { }
        public void Update(float deltaTime) { }

        void enter(string stateName)
        {
            currentState = stateName;
            sendClipEvents(stateName);
        }

        void sendClipEvents(string stateOrTrigger)
        {
            int entered = ++enteredCount;
            foreach (AnimatorClipEvent e in m_ClipEvents)
            {
                if (e.state != stateOrTrigger)
                {
                    continue;
                }
                AnimatorClipEvent clipEvent = e;
                FrameLoop.after(clipEvent.time / (speed > 0f ? speed : 1f), () =>
                {
                    if (entered == enteredCount && !destroyed && isActiveAndEnabled)
                    {
                        owner.SendMessage(clipEvent.method, clipEvent.argument);
                    }
                });
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(currentState); }
    }

    [Serializable]
    public class AnimatorClipEvent
    {
        public string state;
        public float time;
        public string method;
        public string argument;
    }

    public partial struct AnimatorStateInfo
    {
        readonly string stateName;

        internal AnimatorStateInfo(string stateName)
        {
            this.stateName = stateName;
        }

        public bool IsName(string name) { return stateName == name; }
        /// <summary>
        /// A fixed 1 here, whatever has been played, unlike Unity, which reports how far the
        /// current state has run; length is likewise a fixed 0 rather than the clip's length.
        /// </summary>
        public float normalizedTime { get { return 1f; } }
        public float length { get { return 0f; } }
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public partial class Font : Object
    {
        public readonly List<(string characters, int size, FontStyle style)> requestedCharacters = new List<(string, int, FontStyle)>();

        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
            requestedCharacters.Add((characters, size, style));
        }

        public void RequestCharactersInTexture(string characters, int size)
        {
            RequestCharactersInTexture(characters, size, FontStyle.Normal);
        }
    }
}
