// Stand-in for UnityEngine.UI's controls (Dropdown, Slider, InputField, ScrollRect, Navigation) (Unity is not on this machine): plain, nothing is drawn; controls keep their values and call their onValueChanged listeners when a value changes; a drag on a ScrollRect moves its content.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [Serializable]
    public partial struct Navigation
    {
        public enum Mode
        {
            None,
            Automatic
        }

        [SerializeField] Mode m_Mode;

        public Mode mode
        {
            get { return m_Mode; }
            set { m_Mode = value; }
        }
    }

    public partial class Selectable
    {
        [SerializeField] Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }
    }

    public partial class Dropdown : Selectable
    {
        [Serializable]
        public partial class OptionData
        {
            [SerializeField] string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public partial class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (m_Options.Count == 0)
                {
                    return;
                }
                int v = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (v == m_Value)
                {
                    return;
                }
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData(option));
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }
    }

    public partial class Slider : Selectable
    {
        [Serializable]
        public partial class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (v == m_Value)
                {
                    return;
                }
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }
    }

    public partial class InputField : Selectable
    {
        [SerializeField] string m_Text = "";

        /// <summary>
        /// The setter only stores the string, or "" for null. Unity's InputField also applies its
        /// character limit and content validation, and raises onValueChanged when the text changes.
        /// </summary>
        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public partial class ScrollRect : EventSystems.UIBehaviour, EventSystems.IDragHandler
    {
        [Serializable]
        public partial class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 normalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public float verticalNormalizedPosition
        {
            get { return normalizedPosition.y; }
            set
            {
                if (normalizedPosition.y == value)
                {
                    return;
                }
                normalizedPosition.y = value;
                if (m_Content != null)
                {
                    m_Content.anchoredPosition = new Vector2(m_Content.anchoredPosition.x, (1f - value) * scrollableHeight());
                }
                // Listeners are called at once here. Unity's ScrollRect moves the content in the
                // setter but raises onValueChanged later, from its LateUpdate.
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        float scrollableHeight()
        {
            return Mathf.Max(0f, m_Content.rect.height - ((RectTransform)transform).rect.height);
        }

        float scrollableWidth()
        {
            return Mathf.Max(0f, m_Content.rect.width - ((RectTransform)transform).rect.width);
        }

        /// <summary>
        /// The event's delta is added and clamped hard to the scrollable range, and inertia and
        /// elasticity are ignored. Unity's ScrollRect follows the pointer from where the drag
        /// began, lets elastic content overshoot, and reacts only to the left button while it is
        /// active.
        /// </summary>
        public void OnDrag(EventSystems.PointerEventData eventData)
        {
            if (m_Content == null)
            {
                return;
            }
            Vector2 position = m_Content.anchoredPosition;
            if (m_Horizontal)
            {
                position.x = Mathf.Clamp(position.x + eventData.delta.x, -scrollableWidth(), 0f);
                normalizedPosition.x = scrollableWidth() > 0f ? -position.x / scrollableWidth() : 0f;
            }
            if (m_Vertical)
            {
                position.y = Mathf.Clamp(position.y + eventData.delta.y, 0f, scrollableHeight());
                normalizedPosition.y = scrollableHeight() > 0f ? 1f - position.y / scrollableHeight() : 1f;
            }
            m_Content.anchoredPosition = position;
            m_OnValueChanged.Invoke(normalizedPosition);
        }
    }
}
