// Stand-in for TextMesh Pro's input field: keeps the text (cut to characterLimit) and focus and
// raises its events (text typed in sets text; Submit raises onSubmit and ends the edit).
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
        [SerializeField] protected SubmitEvent m_OnSubmit = new SubmitEvent();

        public TMP_Text textComponent { get; set; }
        public bool isFocused { get; private set; }
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Mathf.Max(0, value); text = m_Text; } }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public string text { get => m_Text; set => SetText(value, true); }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string input, bool sendCallback)
        {
            input = input ?? "";
            if (m_CharacterLimit > 0 && input.Length > m_CharacterLimit) input = input.Substring(0, m_CharacterLimit);
            if (input == m_Text) return;
            m_Text = input;
            if (textComponent != null) textComponent.text = input;
            if (sendCallback) m_OnValueChanged.Invoke(input);
        }

        public void ActivateInputField() { if (IsInteractable()) isFocused = true; }
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
    }
}
