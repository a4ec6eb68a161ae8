// Stands in for Unity; not the engine. TextMesh Pro: text is kept, never laid out or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        string current = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int caretPosition { get; set; }
        public bool isFocused { get; private set; }
        public string text
        {
            get => current;
            set
            {
                value ??= "";
                if (value == current) return;
                current = value;
                caretPosition = Math.Min(caretPosition, value.Length);
                onValueChanged.Invoke(value);
            }
        }
        /// <summary>
        /// Focus is set at once here, whereas TextMesh Pro's field becomes focused only on its next
        /// update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        /// <summary>
        /// shift and ctrl are ignored, whereas the real field extends the selection when shift is
        /// held.
        /// </summary>
        public void MoveToEndOfLine(bool shift, bool ctrl) => caretPosition = current.Length;
        void OnDisable() => isFocused = false;
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class OptionData { public string text { get; set; } public OptionData() { } public OptionData(string text) { this.text = text; } }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        int current;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value
        {
            get => current;
            set
            {
                if (options.Count > 0) value = Mathf.Clamp(value, 0, options.Count - 1);
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
