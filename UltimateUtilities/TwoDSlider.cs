using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UltimateUtilities
{
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class TwoDSlider : UnityEngine.UI.Selectable, IDragHandler, IEventSystemHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        [SerializeField]
        float m_MaxValue = 1;

        [SerializeField]
        RectTransform m_HandleRect;

        [Space]
        [SerializeField]
        private float m_MinValue = 0;

        [SerializeField]
        private bool m_WholeNumbers = false;
        [SerializeField]
        protected float m_ValueX = 0;
        [SerializeField]
        protected float m_ValueY = 0;

        [Space]
        [SerializeField]
        private TwoDSliderEvent m_OnValueChanged = new TwoDSliderEvent();

        UnityEngine.Transform m_HandleTransform;
        UnityEngine.RectTransform m_HandleContainerRect;

        // The offset from handle position to mouse down position
        private Vector2 m_Offset = Vector2.zero;

        private UnityEngine.DrivenRectTransformTracker m_Tracker;

        private bool m_DelayedUpdateVisuals = false;

        protected TwoDSlider()
        {}

        static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct //from Unity.UI
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
                return false;

            currentValue = newValue;
            return true;
        }

        static bool SetClass<T>(ref T currentValue, T newValue) where T : class//from Unity.UI
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
                return false;

            currentValue = newValue;
            return true;
        }

        /// <summary>
        /// Get the relative mouse position based off the pointer event data position and adjusts the mouse position if need to multiple displays.
        /// </summary>
        /// <param name="eventData"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static bool GetRelativeMousePositionForDrag(PointerEventData eventData, ref Vector2 position)
        {
            // The display is where the click originated, use it to determine which display to constrain the mouse to.
            int dispIdx = eventData.pointerPressRaycast.displayIndex;
            Vector3 relMousePos = RelativeMouseAtScaled(eventData.position);

            // Only use this adjusted non-clamped position if the display where the click originated is the same one as the mouse is currently determined to be in.
            if (relMousePos.z != dispIdx)
                return false;

            position = dispIdx != 0 ? new Vector2(relMousePos.x, relMousePos.y) : eventData.position;
            return true;
        }

        /// <summary>
        /// Gets the cooridnates for respective secondary display.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Vector3 RelativeMouseAtScaled(Vector2 position)
        {
            if (Display.main.renderingWidth != Display.main.systemWidth || Display.main.renderingHeight != Display.main.systemHeight)
            {
                float targetAspect = (float)Display.main.systemWidth / (float)Display.main.systemHeight;
                Vector2 fromRes = new Vector2(Display.main.renderingWidth, Display.main.renderingHeight);
                Vector2 offset = Vector2.zero;

                if (Screen.fullScreen)
                {
                    float currentAspect = (float)Screen.width / (float)Screen.height;
                    if (Display.main.systemHeight * currentAspect < Display.main.systemWidth)
                    {
                        // Pillarbox
                        fromRes.x = Display.main.renderingHeight * targetAspect;
                        offset.x = (fromRes.x - Display.main.renderingWidth) / 2.0f;
                    }
                    else
                    {
                        // Letterbox
                        fromRes.y = Display.main.renderingWidth / targetAspect;
                        offset.y = (fromRes.y - Display.main.renderingHeight) / 2.0f;
                    }
                }

                Vector2 effective = fromRes - offset;

                if (position.y < -offset.y || position.y > effective.y || position.x < -offset.x || position.x > effective.x)
                {
                    Vector2 virt = position;
                    if (!Screen.fullScreen)
                    {
                        virt.x -= (Display.main.renderingWidth - Display.main.systemWidth) / 2.0f;
                        virt.y -= (Display.main.renderingHeight - Display.main.systemHeight) / 2.0f;
                    }
                    else
                    {
                        virt += offset;
                        virt.x *= Display.main.systemWidth / fromRes.x; // Scaling from target resolution to Fullscreen resolution
                        virt.y *= Display.main.systemHeight / fromRes.y;
                    }

                    Vector3 coord = Display.RelativeMouseAt(virt);
                    if (coord.z != 0)
                    {
                        return coord;
                    }
                }
                return new Vector3(position.x, position.y, 0);
            }

            return UnityEngine.Display.RelativeMouseAt(position);
        }

        /// <summary>
        /// The RectTransform to use for the handle.
        /// </summary>
        public RectTransform handleRect { get { return m_HandleRect; } set { if (SetClass(ref m_HandleRect, value)){ UpdateCachedReferences(); UpdateVisuals(); } }}

        /// <summary>
        /// The minimum allowed value of the slider.
        /// </summary>
        public float minValue { get { return m_MinValue; } set { if (SetStruct(ref m_MinValue, value)) { SetXY(m_ValueX, m_ValueY, true); UpdateVisuals(); } }}

        /// <summary>
        /// The maximum allowed value of the slider.
        /// </summary>
        public float maxValue { get { return m_MaxValue; } set { if (SetStruct(ref m_MaxValue, value)) { SetXY(m_ValueX, m_ValueY, true); UpdateVisuals(); } }}

        /// <summary>
        /// Should the value only be allowed to be whole numbers?
        /// </summary>
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (SetStruct(ref m_WholeNumbers, value)) { SetXY(m_ValueX, m_ValueY, true); UpdateVisuals(); } }}

        /// <summary>
        /// The current value of the slider.
        /// </summary>
        public virtual float valueX
        {
            get
            {
                if (wholeNumbers)
                    return Mathf.Round(m_ValueX);
                return m_ValueX;
            }
            set { SetX(value); }
        }

        /// <summary>
        /// Set the valueX without invoking onValueChanged callback.
        /// </summary>
        /// <param name="input">The new value for the slider.</param>
        public virtual void SetValueXWithoutNotify(float input)
        {
            SetX(input, false);
        }

        /// <summary>
        /// The current normalized value of the slider.
        /// </summary>
        public float normalizedValueX
        {
            get
            {
                if (Mathf.Approximately(minValue, maxValue))
                    return 0;
                return (float)Mathf.InverseLerp(minValue, maxValue, valueX);
            }
            set
            {
                this.valueX = Mathf.Lerp(minValue, maxValue, value);
            }
        }


        /// <summary>
        /// The current value of the slider.
        /// </summary>
        public virtual float valueY
        {
            get
            {
                if (wholeNumbers)
                    return Mathf.Round(m_ValueY);
                return m_ValueY;
            }
            set { SetY(value); }
        }

        /// <summary>
        /// Set the valueY without invoking onValueChanged callback.
        /// </summary>
        /// <param name="input">The new value for the slider.</param>
        public virtual void SetValueYWithoutNotify(float input)
        {
            SetY(input, false);
        }

        /// <summary>
        /// The current normalized value of the slider.
        /// </summary>
        public float normalizedValueY
        {
            get
            {
                if (Mathf.Approximately(minValue, maxValue))
                    return 0;
                return (float)Mathf.InverseLerp(minValue, maxValue, valueY);
            }
            set { this.valueY = Mathf.Lerp(minValue, maxValue, value); }
        }

        /// <summary>
        /// The current value of the slider with both x and y axis.
        /// </summary>
        public virtual Vector2 valueXY
        {
            get
            {
                if (wholeNumbers)
                    return new Vector2(Mathf.Round(m_ValueX), Mathf.Round(m_ValueY));
                return new Vector2(m_ValueX, m_ValueY);
            }
            set
            {
                SetXY(value.x, value.y);
            }
        }

        /// <summary>
        /// Set the valueXY without invoking onValueChanged callback.
        /// </summary>
        /// <param name="input">The new value for the slider.</param>
        public virtual void SetValueWithoutNotify(Vector2 input)
        {
            SetXY(input.x, input.y, false);
        }

        /// <summary>
        /// The current normalized value of the slider.
        /// </summary>
        public Vector2 normalizedValueXY
        {
            get
            {
                if (Mathf.Approximately(minValue, maxValue))
                    return Vector2.zero;
                return new Vector2(
                    Mathf.InverseLerp(minValue, maxValue, valueX),
                    Mathf.InverseLerp(minValue, maxValue, valueY)
                );
            }
            set
            {
                valueXY = new Vector2(
                    Mathf.Lerp(minValue, maxValue, value.x),
                    Mathf.Lerp(minValue, maxValue, value.y)
                );
            }
        }

        /// <summary>
        /// Event fired when the values of the slider change.
        /// </summary>
        public TwoDSliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public virtual void Rebuild(CanvasUpdate executing)
        {
            #if UNITY_EDITOR
            if (executing == CanvasUpdate.Prelayout)
                onValueChanged.Invoke(valueX, valueY);
            #endif
        }

        /// <summary>
        /// See ICanvasElement.LayoutComplete
        /// </summary>
        public virtual void LayoutComplete()
        {}

        /// <summary>
        /// See ICanvasElement.GraphicUpdateComplete
        /// </summary>
        public virtual void GraphicUpdateComplete()
        {}

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateCachedReferences();
            SetXY(m_ValueX, m_ValueY, false);
            // Update rects since other things might affect them even if value didn't change.
            UpdateVisuals();
        }

        protected override void OnDisable()
        {
            m_Tracker.Clear();
            base.OnDisable();
        }

        /// <summary>
        /// Update the rect based on the delayed update visuals.
        /// </summary>
        protected virtual void Update()
        {
            if (m_DelayedUpdateVisuals)
            {
                m_DelayedUpdateVisuals = false;
                SetXY(m_ValueX, m_ValueY, false);
                UpdateVisuals();
            }
        }

        protected override void OnDidApplyAnimationProperties()
        {
            // Has value changed? Various elements of the slider have the old normalisedValue assigned, we can use this to perform a comparison.
            // We also need to ensure the value stays within min/max.

            m_ValueX = ClampValue(m_ValueX);
            m_ValueY = ClampValue(m_ValueY);
            float oldNormalizedValueX = normalizedValueX;
            float oldNormalizedValueY = normalizedValueY;

            if (m_HandleContainerRect != null)
            {
                oldNormalizedValueX = m_HandleRect.anchorMin[0];
                oldNormalizedValueY = m_HandleRect.anchorMin[1];
            }

            UpdateVisuals();

            if (oldNormalizedValueX != normalizedValueX || oldNormalizedValueY != normalizedValueY)
            {
                UISystemProfilerApi.AddMarker("TwoDSlider.value", this);
                onValueChanged.Invoke(m_ValueX, m_ValueY);
            }
            base.OnDidApplyAnimationProperties();
        }

        void UpdateCachedReferences()
        {
            if (m_HandleRect && m_HandleRect != (RectTransform)transform)
            {
                m_HandleTransform = m_HandleRect.transform;
                if (m_HandleTransform.parent != null)
                    m_HandleContainerRect = m_HandleTransform.parent.GetComponent<RectTransform>();
            }
            else
            {
                m_HandleRect = null;
                m_HandleContainerRect = null;
            }
        }
        float ClampValue(float input)
        {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers)
                newValue = Mathf.Round(newValue);
            return newValue;
        }

        // Set the valueX of the slider, and Notify of the change if needed.
        protected virtual void SetX(float input, bool sendCallback = true)
        {
            // Clamp the input

            float newValue = ClampValue(input);

            // If the stepped value doesn't match the last one, it's time to update
            if (m_ValueX == newValue)
                return;

            m_ValueX = newValue;
            UpdateVisuals();
            if (sendCallback)
            {
                UISystemProfilerApi.AddMarker("TwoDSlider.valueX", this);
                m_OnValueChanged.Invoke(m_ValueX, m_ValueY);
            }
        }

        // Set the valueY of the slider, and Notify of the change if needed.
        protected virtual void SetY(float input, bool sendCallback = true)
        {
            // Clamp the input

            float newValue = ClampValue(input);

            // If the stepped value doesn't match the last one, it's time to update
            if (m_ValueY == newValue)
                return;

            m_ValueY = newValue;
            UpdateVisuals();
            if (sendCallback)
            {
                UISystemProfilerApi.AddMarker("TwoDSlider.valueY", this);
                m_OnValueChanged.Invoke(m_ValueX, m_ValueY);
            }
        }

        // Set the valueXY of the slider, and Notify of the change if needed.
        protected virtual void SetXY(float x, float y, bool sendCallback = true)
        {
            // Clamp the input

            float newValueX = ClampValue(x);
            float newValueY = ClampValue(y);

            // If the stepped value doesn't match the last one, it's time to update
            if (m_ValueX == newValueX && m_ValueY == newValueY)
                return;

            m_ValueX = newValueX;
            m_ValueY = newValueY;
            UpdateVisuals();
            if (sendCallback)
            {
                UISystemProfilerApi.AddMarker("TwoDSlider.valueXY", this);
                m_OnValueChanged.Invoke(m_ValueX, m_ValueY);
            }
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            //This can be invoked before OnEnabled is called. So we shouldn't be accessing other objects, before OnEnable is called.
            if (!IsActive())
                return;

            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            m_Tracker.Clear();

            if (m_HandleContainerRect != null)
            {
                m_Tracker.Add(this, m_HandleRect, DrivenTransformProperties.Anchors);
                Vector2 anchorMin = Vector2.zero;
                Vector2 anchorMax = Vector2.one;

                anchorMin[0] = anchorMax[0] = (normalizedValueX);
                anchorMin[1] = anchorMax[1] = (normalizedValueY);

                m_HandleRect.anchorMin = anchorMin;
                m_HandleRect.anchorMax = anchorMax;
            }
        }

        // Update the slider's position based on the mouse.
        void UpdateDrag(PointerEventData eventData, UnityEngine.Camera cam)
        {
            RectTransform clickRect = m_HandleContainerRect;
            if (clickRect != null && clickRect.rect.size[0] > 0)
            {
                Vector2 localCursor = Vector2.zero;
                if (!GetRelativeMousePositionForDrag(eventData, ref localCursor))
                    return;

                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(clickRect, localCursor, cam, out localCursor))
                    return;

                localCursor -= clickRect.rect.position;

                float valX = Mathf.Clamp01((localCursor - m_Offset)[0] / clickRect.rect.size[0]);
                float valY = Mathf.Clamp01((localCursor - m_Offset)[1] / clickRect.rect.size[1]);
                normalizedValueXY = new Vector2(valX, valY);
            }
        }

        private bool MayDrag(PointerEventData eventData)
        {
            return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
        }

        /// <summary>
        ///  Trigger calls to UpdateDrag to enable dragging.
        /// </summary>
        /// <param name="eventData"></param>
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData))
                return;

            onPointerDown?.Invoke(this);
            base.OnPointerDown(eventData);

            m_Offset = Vector2.zero;
            if (m_HandleContainerRect != null && UnityEngine.RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.pointerPressRaycast.screenPosition, eventData.enterEventCamera))
            {
                Vector2 localMousePos;
                if (UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.pointerPressRaycast.screenPosition, eventData.pressEventCamera, out localMousePos))
                    m_Offset = localMousePos;
            }
            else
            {
                // Outside the slider handle - jump to this point instead
                UpdateDrag(eventData, eventData.pressEventCamera);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            onPointerUp?.Invoke(this);
        }

        ///<summary>
        ///  Trigger calls to UpdateDrag to enable dragging.
        /// </summary>
        /// <param name="eventData"></param>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData))
            {
                return;
            }

            UpdateDrag(eventData, eventData.pressEventCamera);
            onDrag?.Invoke(this);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }

        UnityEngine.Transform ICanvasElement.transform
        {
            get { return transform; }
        }

        /// <summary>
        /// Event triggered on pointer down event.
        /// </summary>
        public UnityEvent<TwoDSlider> onPointerDown;
        /// <summary>
        /// Event triggered when dragging the slider.
        /// </summary>
        public UnityEvent<TwoDSlider> onDrag;
        /// <summary>
        /// Event triggered on pointer up event.
        /// </summary>
        public UnityEvent<TwoDSlider> onPointerUp;

        [System.Serializable]
        public class TwoDSliderEvent : UnityEvent<float, float> {}
    }
}
