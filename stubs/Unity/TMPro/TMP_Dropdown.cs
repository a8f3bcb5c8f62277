// Stand-in for TextMesh Pro's dropdown: keeps the option list and the chosen index
// (SetValueWithoutNotify raises no event).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Unlike TextMesh Pro's dropdown, this stub has no value property and no option list to open,
    /// so the index changes only through SetValueWithoutNotify or ClearOptions, and onValueChanged
    /// is never invoked here.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] protected List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] protected int m_Value;
        [SerializeField] protected DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText { get; set; }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public void SetValueWithoutNotify(int input)
        {
            input = Mathf.Clamp(input, 0, Mathf.Max(0, m_Options.Count - 1));
            if (input == m_Value) return;
            m_Value = input;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : "";
        }
        public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
    }
}
