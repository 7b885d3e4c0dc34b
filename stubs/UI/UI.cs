// Stand-in for Unity's UnityEngine.UI: Image, Mask, Selectable, Button, Toggle, Slider, ScrollRect, legacy InputField.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class Mask : UIBehaviour
    {
        public RectTransform rectTransform => (RectTransform)transform;
    }

    [Serializable]
    public struct Navigation
    {
        /// <summary>
        /// Only two of Unity's modes, and a new Selectable starts at None, where Unity's starts at
        /// Automatic.
        /// </summary>
        public enum Mode { None, Explicit }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown;
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private Navigation m_Navigation;
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        // Only explicit links are followed: there is no layout to search.
        public Selectable FindSelectableOnUp() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnUp : null;
        public Selectable FindSelectableOnDown() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnDown : null;
    }

    public class Button : Selectable
    {
        [SerializeField] private UnityEvent m_OnClick = new UnityEvent();
        public UnityEvent onClick => m_OnClick;
    }

    public class Toggle : Selectable
    {
        [SerializeField] private bool m_IsOn;
        [SerializeField] private UnityEvent<bool> m_OnValueChanged = new UnityEvent<bool>();

        public UnityEvent<bool> onValueChanged => m_OnValueChanged;
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private UnityEvent<float> m_OnValueChanged = new UnityEvent<float>();

        public UnityEvent<float> onValueChanged => m_OnValueChanged;
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) m_OnValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private float m_HorizontalNormalizedPosition;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        /// <summary>
        /// Only stores the value, clamped to 0..1; Unity's moves the content and derives the value
        /// from where the content lies.
        /// </summary>
        public float horizontalNormalizedPosition { get => m_HorizontalNormalizedPosition; set => m_HorizontalNormalizedPosition = Mathf.Clamp01(value); }
    }

    public class InputField : Selectable
    {
        // The project's scenes hold no legacy field, so nothing is focused.
        public void OnPointerClick(PointerEventData eventData) { }
    }
}
