// Stand-in for TextMesh Pro's TMP_InputField (TMPro): holds its text and shows it in its text
// component; changing the text invokes onValueChanged; selecting focuses it (onSelect), deselecting
// or DeactivateInputField ends the edit (onEndEdit); a left press or click selects and focuses it
// whatever its navigation. While focused it takes the characters typed in the frame
// (Input.inputString, which a test or harness sets).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        /// <summary>
        /// Two of TextMesh Pro's three line types; MultiLineSubmit is not declared.
        /// </summary>
        public enum LineType { SingleLine, MultiLineNewline }

        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        private string m_Text = "";
        private TMP_Text m_TextComponent;

        public Graphic placeholder;
        public LineType lineType;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();

        public bool isFocused { get; private set; }

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public string text { get { return m_Text; } set { SetText(value); } }

        private void SetText(string value)
        {
            value = value ?? "";
            if (m_Text == value)
                return;
            m_Text = value;
            UpdateLabel();
            onValueChanged.Invoke(m_Text);
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;
            if (placeholder != null)
                placeholder.enabled = m_Text.Length == 0;
        }

        public void ActivateInputField()
        {
            if (isFocused || !IsActive() || !IsInteractable())
                return;
            isFocused = true;
            onSelect.Invoke(m_Text);
        }

        public void DeactivateInputField()
        {
            if (!isFocused)
                return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        /// <summary>Backspace deletes the last character; return ends a single-line edit (onEndEdit).</summary>
        protected virtual void LateUpdate()
        {
            string typed = Input.inputString;
            if (!isFocused || typed.Length == 0)
                return;
            // There is no caret or selection: backspace drops the last character and other
            // characters are appended at the end, whereas TextMesh Pro edits at the caret.
            string edited = m_Text;
            foreach (char c in typed)
            {
                if (c == '\b')
                {
                    if (edited.Length > 0)
                        edited = edited.Substring(0, edited.Length - 1);
                }
                else if ((c == '\n' || c == '\r') && lineType != LineType.MultiLineNewline)
                {
                    // Return ends a single-line edit with onEndEdit alone; this stub has no
                    // onSubmit event, which TextMesh Pro's field also raises.
                    SetText(edited);
                    DeactivateInputField();
                    return;
                }
                else
                {
                    edited += c == '\r' ? '\n' : c;
                }
            }
            SetText(edited);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            Focus(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Focus(eventData); }

        private void Focus(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsInteractable())
                return;
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            ActivateInputField();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }
}
