/*
 * Turns a held snap-back slider into a signal from -1 to 1. Drag begin and drag end reach
 * OnBeginInteractiveChange and OnEndInteractiveChange, which raise the owner's begin and end
 * events, and the end forces the value back to 0.
 */
using UnityEngine.Events;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// A relative "nudge" control with no stored value: Value is the deflection (-1 to 1) of its
    /// snap-back slider while the user holds it, 0 otherwise. The owner reads it each frame between
    /// OnBeginInteractiveValueChange and OnEndInteractiveValueChange, and records its own undo.
    /// </summary>
    public class ParamFloatAdjuster : ParamValue<ParamFloatAdjuster, float>
    {
        /// <summary>
        /// Not clamped here; Sanitize clamps it to 0 to 7 each time it is used.
        /// </summary>
        protected int _precision;
        protected readonly UnityEvent<ParamFloatAdjuster> _onBeginInteractiveValueChange = new UnityEvent<ParamFloatAdjuster>();
        protected readonly UnityEvent<ParamFloatAdjuster> _onEndInteractiveValueChange = new UnityEvent<ParamFloatAdjuster>();

        public ParamFloatAdjuster(ControllablesSet set, string id, string type, string displayName, int precision, string groupName)
            : base(set, id, type, displayName, groupName, null, true, LevelOption.Simple)
        {
            _precision = precision;
            isStorable = false;
            isRestorable = false;
            // With undo off, RecordsOwnUndo is false, so the base begin and end create and
            // register no ParamStateChange.
            undoEnabled = false;
        }

        public override int ValueType => ParamValueType.FloatAdjuster;

        public UnityEvent<ParamFloatAdjuster> OnBeginInteractiveValueChange => _onBeginInteractiveValueChange;
        public UnityEvent<ParamFloatAdjuster> OnEndInteractiveValueChange => _onEndInteractiveValueChange;

        /// <summary>
        /// For example, with precision 2, 1.7 gives 1 and -0.456 gives -0.46.
        /// </summary>
        protected override float Sanitize(float value) => (float)System.Math.Round(UnityEngine.Mathf.Clamp(value, -1f, 1f), UnityEngine.Mathf.Clamp(_precision, 0, 7));

        protected override void OnBeginInteractiveChange()
        {
            base.OnBeginInteractiveChange();
            _onBeginInteractiveValueChange.Invoke(this);
        }

        protected override void OnEndInteractiveChange()
        {
            // The reset comes before the end event, so that event's listeners already read 0.
            SetValue(0f, true, true);
            base.OnEndInteractiveChange();
            _onEndInteractiveValueChange.Invoke(this);
        }

        /// <summary>
        /// Reached only if isStorable is set back to true, because Param's StoreJSON otherwise
        /// returns null first.
        /// </summary>
        protected override string ValueToJSON() => "0";

        /// <summary>
        /// Accepts any text and leaves the value alone, so restore never resets it.
        /// </summary>
        protected override bool ValueFromJSON(string text) => true;

        public void RegisterValueSlider(SnapbackSlider slider) =>
            _ui.Slider("ValueSlider", slider, () => Value, () => new UnityEngine.Vector2(-1f, 1f), SetValueFromUI, () => UserCanEditValue, false, BeginInteractiveChange, EndInteractiveChange);
        public void DeregisterValueSlider(SnapbackSlider slider) => _ui.Deregister("ValueSlider", slider);
    }
}
