/*
 * Holds a colour and keeps a colour picker in step with it. JSON stores the four channels as one
 * text, and the picker's drag events bracket its colour changes into one interactive edit.
 */
using UnityEngine;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// A colour param, edited with a colour picker, stored as "r,g,b,a".
    /// </summary>
    public class ParamColor : ParamValue<ParamColor, Color>
    {
        public ParamColor(ControllablesSet set, string id, string type, string displayName, Color value, string groupName = "", LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, groupName, null, true, level)
        {
            InitValue(value);
        }

        public override int ValueType => ParamValueType.Color;

        /// <summary>
        /// The channel order r, g, b, a must match the indices read back in ValueFromJSON.
        /// </summary>
        protected override string ValueToJSON() => UIBindings.JoinFloats(_value.r, _value.g, _value.b, _value.a);

        protected override bool ValueFromJSON(string text)
        {
            float[] c = UIBindings.SplitFloats(text, 4);
            // A null result makes RestoreFromJSON fall back to the default when
            // setMissingToDefault is set.
            if (c == null) return false;
            Value = new Color(c[0], c[1], c[2], c[3]);
            return true;
        }

        /// <summary>
        /// The picker shows the colour; its edits set it, and a drag in it is one undo step.
        /// </summary>
        public void RegisterColorPicker(ColorPicker colorPicker) =>
            _ui.Register("ColorPicker", colorPicker, p =>
            {
                // The picker is written only when its colour differs, so a refresh that finds it
                // already current leaves it untouched.
                if (p.CurrentColor != _value) p.CurrentColor = _value;
                p.Interactable = UserCanEditValue;
            }, p =>
            {
                // The listeners are kept in locals so that the detach action returned below
                // removes these same three delegates.
                UnityEngine.Events.UnityAction<Color> changed = SetValueFromUI;
                UnityEngine.Events.UnityAction begin = BeginInteractiveChange;
                UnityEngine.Events.UnityAction end = EndInteractiveChange;
                p.OnColorChanged.AddListener(changed);
                // Between drag begin and drag end, every OnColorChanged joins the one outer edit,
                // which gives a single undo step for the whole drag.
                p.OnDragBegin.AddListener(begin);
                p.OnDragEnd.AddListener(end);
                return () =>
                {
                    p.OnColorChanged.RemoveListener(changed);
                    p.OnDragBegin.RemoveListener(begin);
                    p.OnDragEnd.RemoveListener(end);
                };
            });

        public void DeregisterColorPicker(ColorPicker colorPicker) => _ui.Deregister("ColorPicker", colorPicker);
    }
}
