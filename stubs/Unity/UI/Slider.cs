// Stand-in for the engine's UI slider and scrollbar (UnityEngine.UI), not the engine: values are clamped and
// change events raised as the engine's do; dragging maps the pointer onto the slider's own rect; nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue = 0;
        [SerializeField] float m_MaxValue = 1;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue { get { return m_MinValue; } set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value); } } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value); } } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers != value) { m_WholeNumbers = value; Set(m_Value); } } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            if (sendCallback)
                m_OnValueChanged.Invoke(newValue);
        }

        bool Reversed => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
        int Axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
        float StepSize => m_WholeNumbers ? 1 : (m_MaxValue - m_MinValue) * 0.1f;

        bool MayDrag(PointerEventData eventData) => IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

        void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            RectTransform clickRect = transform as RectTransform;
            if (clickRect == null || clickRect.rect.size[Axis] <= 0)
                return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(clickRect, eventData.position, cam, out Vector2 local))
                return;
            local -= clickRect.rect.position;
            float val = Mathf.Clamp01(local[Axis] / clickRect.rect.size[Axis]);
            normalizedValue = Reversed ? 1f - val : val;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData))
                return;
            base.OnPointerDown(eventData);
            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (MayDrag(eventData))
                UpdateDrag(eventData, eventData.pressEventCamera);
        }

        /// <summary>Arrow keys along the slider's axis step the value by a tenth of the range (1 with whole numbers).</summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            float sign;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: sign = Axis == 0 ? -1 : 0; break;
                case MoveDirection.Right: sign = Axis == 0 ? 1 : 0; break;
                case MoveDirection.Down: sign = Axis == 1 ? -1 : 0; break;
                case MoveDirection.Up: sign = Axis == 1 ? 1 : 0; break;
                default: sign = 0; break;
            }
            if (sign == 0)
            {
                base.OnMove(eventData);
                return;
            }
            Set(value + (Reversed ? -sign : sign) * StepSize);
        }
    }

    public partial class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        [SerializeField] float m_Size = 0.2f;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool sendCallback = true)
        {
            // Input is clamped to 0..1 here; Unity's scrollbar stores it unclamped and leaves
            // clamping to callers, so scroll inertia can carry the value past the ends.
            float newValue = Mathf.Clamp01(input);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            if (sendCallback)
                m_OnValueChanged.Invoke(newValue);
        }
    }
}
