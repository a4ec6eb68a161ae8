// Stands in for Unity; not the engine. Selectables: Button, Toggle, Slider; ScrollRect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>
        /// Any pointer button triggers the click here, whereas Unity's Button answers only the left
        /// button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && interactable) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && interactable) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float min, max = 1f, current;
        bool whole;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => min; set { min = value; Set(current); } }
        public float maxValue { get => max; set { max = value; Set(current); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(current); } }
        public float value { get => current; set => Set(value); }

        void Set(float v)
        {
            v = Mathf.Clamp(v, min, max);
            if (whole) v = Mathf.Round(v);
            if (v == current) return;
            current = v;
            onValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; } = 1f;
    }
}
