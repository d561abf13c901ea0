// Stand-in for UnityEngine.UI (engine; draws nothing): Selectable, Button, Toggle, Graphic, Image, ScrollRect, layout groups.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        public partial class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public partial class Toggle : Selectable, IPointerClickHandler
    {
        public partial class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new();
        [SerializeField] bool _isOn;

        public bool isOn { get => _isOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (_isOn == value) return;
            _isOn = value;
            if (notify) onValueChanged.Invoke(value);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable) isOn = !isOn;
        }
    }

    public abstract partial class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public abstract partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public partial class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        /// <summary>
        /// In this stub the position is only a stored number that starts at 1. In Unity it is
        /// computed from the content and viewport bounds, and setting it moves the content.
        /// </summary>
        public float verticalNormalizedPosition { get; set; } = 1;
    }

    public abstract partial class LayoutGroup : UIBehaviour { }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
