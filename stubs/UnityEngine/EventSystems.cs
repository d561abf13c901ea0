// Stand-in for UnityEngine.EventSystems (engine): EventSystem whose raycast reports the host's pointer target, pointer data, handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour { }

    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }

    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public abstract partial class AbstractEventData { }

    public partial class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public GameObject pointerDrag { get; set; }
    }

    public partial struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public Vector2 screenPosition;
    }

    public partial class EventSystem : UIBehaviour
    {
        /// <summary>
        /// Systems are added on enable and removed on disable, and current reads the last one; in
        /// Unity, current is the first enabled system and can also be set.
        /// </summary>
        internal static readonly List<EventSystem> _systems = new();

        /// <summary>The last enabled event system.</summary>
        public static EventSystem current => _systems.Count > 0 ? _systems[^1] : null;

        /// <summary>Set by the host: the object the pointer is over.</summary>
        public static GameObject PointerTarget { get; set; }

        void OnEnable() => _systems.Add(this);
        void OnDisable() => _systems.Remove(this);

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (PointerTarget != null && PointerTarget.activeInHierarchy)
                raycastResults.Add(new RaycastResult { gameObject = PointerTarget, screenPosition = eventData.position });
        }
    }
}
