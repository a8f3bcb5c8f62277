// Stand-in for TextMesh Pro's input field: keeps the text (cut to its character limit) and focus
// and raises its events (a new text raises onValueChanged, losing focus onEndEdit).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected SubmitEvent m_OnEndEdit = new SubmitEvent();

        public TMP_Text textComponent { get; set; }
        public bool isFocused { get; private set; }
        public string text { get => m_Text; set => SetText(value); }

        void SetText(string input)
        {
            input = input ?? "";
            if (m_CharacterLimit > 0 && input.Length > m_CharacterLimit) input = input.Substring(0, m_CharacterLimit);
            if (input == m_Text) return;
            m_Text = input;
            if (textComponent != null) textComponent.text = input;
            m_OnValueChanged.Invoke(input);
        }

        /// <summary>
        /// Focus is set at once here, while TextMesh Pro defers activation of the field to its next
        /// update.
        /// </summary>
        public void ActivateInputField() { if (IsInteractable()) isFocused = true; }
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();
    }
}
