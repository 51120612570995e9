// Stand-in for TextMeshPro (namespace TMPro): text components, the input field and the dropdown.
// Text keeps its values (no glyphs are drawn); the input field and dropdown run for real and fire
// their events.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Both enums have no members here. TextMeshPro's versions name values such as
    /// TextAlignmentOptions.Center and TextOverflowModes.Ellipsis.
    /// </summary>
    public enum TextAlignmentOptions { }
    public enum TextOverflowModes { }

    public abstract class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text { get => m_text; set => m_text = value ?? string.Empty; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }

        public float alpha
        {
            get => color.a;
            set { Color c = color; c.a = value; color = c; }
        }

        public void SetText(string sourceText) => text = sourceText;

        /// <summary>
        /// Size the text would take. No font is loaded: each character is taken as half the font size
        /// wide and each line as 1.2 font sizes high.
        /// </summary>
        public Vector2 GetPreferredValues(string text)
        {
            string[] lines = (text ?? string.Empty).Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * m_fontSize * 0.5f, lines.Length * m_fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable, IUpdateSelectedHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        private bool m_Focused;
        private int m_CaretPosition;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public bool shouldHideMobileInput { get; set; }

        /// <summary>Setting the text fires onValueChanged when it changes, as typing does.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                m_CaretPosition = Math.Min(m_CaretPosition, m_Text.Length);
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Focuses the field for typing.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_Focused = true;
            m_CaretPosition = m_Text.Length;
        }

        /// <summary>Ends typing: a focused field sends onEndEdit with its text.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            // clearSelection is ignored here. The real TMP_InputField uses it to clear the
            // selected text range.
            if (!m_Focused) return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }

        /// <summary>
        /// shift is ignored, so no selection is extended. The real field extends the selection when
        /// shift is held.
        /// </summary>
        public void MoveToStartOfLine(bool shift, bool ctrl)
        {
            int lineStart = m_CaretPosition > 0 ? m_Text.LastIndexOf('\n', m_CaretPosition - 1) + 1 : 0;
            m_CaretPosition = ctrl ? 0 : lineStart;
        }

        /// <summary>While focused and selected, takes the frame's key presses: characters, Backspace, Return (ends editing).</summary>
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            // Keys other than characters, Backspace and Return/Enter are dropped here. The real
            // field also acts on keys such as Delete, the arrow keys and Escape.
            if (!m_Focused) return;
            var e = new Event();
            while (m_Focused && Event.PopEvent(e))
            {
                if (e.rawType != EventType.KeyDown) continue;
                if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter) DeactivateInputField();
                else if (e.keyCode == KeyCode.Backspace && m_CaretPosition > 0)
                {
                    int at = --m_CaretPosition;
                    text = m_Text.Remove(at, 1);
                }
                else if (e.character != '\0' && !char.IsControl(e.character))
                {
                    int at = m_CaretPosition;
                    text = m_Text.Insert(at, e.character.ToString());
                    m_CaretPosition = at + 1;
                }
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            onDeselect.Invoke(m_Text);
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        [SerializeField] private int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();

        /// <summary>The chosen option, clamped to the options; a change fires onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (options.Count == 0) return;
                int v = Mathf.Clamp(value, 0, options.Count - 1);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string o in options) this.options.Add(new OptionData(o));
        }
    }
}
