// Stand-in for UnityEngine.UI controls: Selectable, Button, Toggle, Slider.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint }
        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        /// <summary>
        /// Only the flag is read here; Unity's Selectable also needs every enclosing CanvasGroup to
        /// allow interaction.
        /// </summary>
        public virtual bool IsInteractable() => interactable;
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public partial class ButtonClickedEvent : UnityEvent { }
        private ButtonClickedEvent clicked = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return clicked; } set { clicked = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public partial class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public partial class ToggleEvent : UnityEvent<bool> { }
        private bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get { return on; } set { if (on == value) return; on = value; onValueChanged.Invoke(on); } }
        public void SetIsOnWithoutNotify(bool value) { on = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public partial class Slider : Selectable
    {
        [Serializable] public partial class SliderEvent : UnityEvent<float> { }
        private float v, min, max = 1f;
        public SliderEvent onValueChanged = new SliderEvent();
        public bool wholeNumbers;
        public float minValue { get { return min; } set { min = value; Set(v, false); } }
        public float maxValue { get { return max; } set { max = value; Set(v, false); } }
        public float value { get { return v; } set { Set(value, true); } }
        public void SetValueWithoutNotify(float input) { Set(input, false); }

        private void Set(float input, bool notify)
        {
            float n = Mathf.Clamp(input, min, max);
            if (wholeNumbers) n = Mathf.Round(n);
            if (v == n) return;
            v = n;
            if (notify) onValueChanged.Invoke(n);
        }
    }
}
