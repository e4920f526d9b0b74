// Stand-in for the engine's UI event system (UnityEngine.EventSystems), not the engine: events are raised
// by whoever calls the handler methods (a test or the program); nothing is ray cast.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: the messages as overridable methods.</summary>
    public partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }

    /// <summary>Keeps the selected object; selecting raises OnDeselect on the old one and OnSelect on the new one.</summary>
    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        [System.NonSerialized] GameObject m_Selected;

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null;
            }
            set { s_Systems.Remove(value); if (value != null) s_Systems.Add(value); }
        }

        public GameObject currentSelectedGameObject => m_Selected;

        public BaseInputModule currentInputModule
        {
            get
            {
                foreach (BaseInputModule m in GetComponents<BaseInputModule>())
                    if (m.isActiveAndEnabled)
                        return m;
                return null;
            }
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selected == m_Selected)
                return;
            GameObject old = m_Selected;
            // The new object is stored before deselect handlers run, so they already see it as
            // currentSelectedGameObject; Unity stores it only after deselecting.
            m_Selected = selected;
            // Handlers on disabled or inactive components are called too, and selecting again from
            // inside a handler recurses; Unity skips handlers that are not active and enabled, and
            // logs an error for nested selection.
            if (old != null)
                foreach (IDeselectHandler h in old.GetComponents<IDeselectHandler>())
                    h.OnDeselect(pointer);
            if (selected != null)
                foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>())
                    h.OnSelect(pointer);
        }

        /// <summary>No pointer is tracked, so it is never over a UI object.</summary>
        public bool IsPointerOverGameObject() => false;

        /// <summary>
        /// Enabling makes this system current, so the last one enabled wins; Unity's appends it to
        /// its list and keeps the earliest enabled system current.
        /// </summary>
        protected override void OnEnable() => current = this;
        protected override void OnDisable() => s_Systems.Remove(this);
    }

    public partial class BaseInputModule : UIBehaviour { }

    public partial class BaseEventData
    {
        protected EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerDrag { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public bool useDragThreshold { get; set; } = true;
        /// <summary>No raycaster modules: screen-space overlay, so no camera.</summary>
        public Camera pressEventCamera => null;
        public Camera enterEventCamera => null;
    }

    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3 }

    public partial class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public MoveDirection moveDir { get; set; }
    }

    public partial struct RaycastResult
    {
        public GameObject gameObject;
        public int displayIndex;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerMoveHandler : IEventSystemHandler { void OnPointerMove(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The input system's UI module: nothing is ray cast, so the last result is empty.</summary>
    public partial class InputSystemUIInputModule : EventSystems.BaseInputModule
    {
        public EventSystems.RaycastResult GetLastRaycastResult(int pointerOrTouchId) => default;
    }
}
