// Stand-in for the engine's canvas and UI layout components, not the engine: plain data; nothing is laid out
// or drawn.
namespace UnityEngine
{
    public partial class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1;
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public partial class LayoutElement : EventSystems.UIBehaviour
    {
        [SerializeField] float m_PreferredHeight = -1;
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    public partial class ContentSizeFitter : EventSystems.UIBehaviour
    {
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    /// <summary>The legacy text field: focus follows selection in the event system.</summary>
    public partial class InputField : Selectable
    {
        [field: System.NonSerialized] public bool isFocused { get; private set; }
        public override void OnSelect(EventSystems.BaseEventData eventData) { base.OnSelect(eventData); isFocused = true; }
        public override void OnDeselect(EventSystems.BaseEventData eventData) { isFocused = false; base.OnDeselect(eventData); }
    }
}
