// Stand-in for TextMesh Pro: TMP_InputField keeps its text and raises its events; TMP_Dropdown is only a selectable.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();

        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public bool wasCanceled { get; private set; }

        // Setting the text shows it in the text component, hides the placeholder while there is text, and raises onValueChanged.
        public string text
        {
            get => m_Text;
            set
            {
                value ??= string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                if (m_TextComponent != null) m_TextComponent.text = value;
                if (m_Placeholder != null) m_Placeholder.enabled = value.Length == 0;
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField() => Select();
    }

    // Kept like the legacy Dropdown: options, chosen index and onValueChanged.
    public class TMP_Dropdown : Dropdown { }
}
