// Stand-in for TextMesh Pro (TMPro): TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = "";
        public string text { get => m_text; set => m_text = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        /// <summary>
        /// Only two of Unity's content types.
        /// </summary>
        public enum ContentType { Standard, Password }

        [SerializeField] private string m_Text = "";
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private UnityEvent<string> m_OnEndEdit = new UnityEvent<string>();

        // Raised with the text when the player ends an edit (Enter or leaving the field).
        public UnityEvent<string> onEndEdit => m_OnEndEdit;
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        /// <summary>
        /// Raises no event; Unity's setter raises onValueChanged, which this stub lacks, so
        /// SetTextWithoutNotify does the same here.
        /// </summary>
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public void SetTextWithoutNotify(string input) => text = input;
        // No label is drawn, so there is nothing to update.
        public void ForceLabelUpdate() { }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private UnityEvent<int> m_OnValueChanged = new UnityEvent<int>();

        public List<OptionData> options => m_Options;
        public UnityEvent<int> onValueChanged => m_OnValueChanged;
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool notify)
        {
            if (m_Options.Count == 0) return;
            int v = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) m_OnValueChanged.Invoke(v);
        }

        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }

        public void AddOptions(List<string> options)
        {
            foreach (string o in options) m_Options.Add(new OptionData(o));
        }
    }
}
