using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// A controllable value with a default, stored to and restored from JSON, with an override flag
    /// (whether the value is in force, as for volume parameters) and undo of interactive edits.
    /// </summary>
    public abstract class Param : Controllable
    {
        #region Types

        /// <summary>
        /// The phases in which a container restores its sets: early (structure, such as panels or
        /// poses), normal (values) and late.
        /// </summary>
        public enum RestoreTime
        {
            Early,
            Normal,
            Late,
            PARAM_VALUES = Normal,
        }

        /// <summary>
        /// The value type constants under the names the detail panel uses; equal to ParamValueType.
        /// </summary>
        public static class ValueTypeEnum
        {
            public const int INT = ParamValueType.Int;
            public const int INT_OVERRIDE = ParamValueType.IntOverride;
            public const int FLOAT = ParamValueType.Float;
            public const int FLOAT_OVERRIDE = ParamValueType.FloatOverride;
            public const int FLOAT_ADJUSTER = ParamValueType.FloatAdjuster;
            public const int ANGLE = ParamValueType.Angle;
            public const int BOOL = ParamValueType.Bool;
            public const int BOOL_OVERRIDE = ParamValueType.BoolOverride;
            public const int STRING = ParamValueType.String;
            public const int STRING_OVERRIDE = ParamValueType.StringOverride;
            public const int STRING_CHOOSER = ParamValueType.StringChooser;
            public const int STRING_CHOOSER_OVERRIDE = ParamValueType.StringChooserOverride;
            public const int VECTOR2 = ParamValueType.Vector2;
            public const int VECTOR3 = ParamValueType.Vector3;
            public const int VECTOR3_RELATIVE = ParamValueType.Vector3Relative;
            public const int VECTOR4 = ParamValueType.Vector4;
            public const int QUATERNION = ParamValueType.Quaternion;
            public const int COLOR = ParamValueType.Color;
            public const int COLOR_OVERRIDE = ParamValueType.ColorOverride;
            public const int FILE_PATH = ParamValueType.FilePath;
            public const int TEXTURE = ParamValueType.Texture;
            public const int TEXTURE_OVERRIDE = ParamValueType.TextureOverride;
        }

        #endregion

        #region Fields

        /// <summary>
        /// False: the set's store skips this param.
        /// </summary>
        public bool isStorable = true;

        /// <summary>
        /// False: the set's restore leaves this param alone.
        /// </summary>
        public bool isRestorable = true;

        /// <summary>
        /// True: stored even when at its default.
        /// </summary>
        public bool alwaysStore;

        protected bool _overrideEnabled = true;
        protected bool _defaultOverrideEnabled = true;
        protected readonly UnityEvent<Param> _onOverrideEnabledChanged = new UnityEvent<Param>();

        protected int _interactiveDepth;
        protected ParamStateChange _interactiveStateChange;

        #endregion

        protected Param(ControllablesSet set, string id, string type, string displayName, string groupName, List<string> altGroupNames, bool alsoAddToSet, LevelOption level)
            : base(set, id, type, displayName, groupName, altGroupNames, alsoAddToSet, level)
        {
        }

        /// <summary>
        /// One of the ParamValueType constants; the UIs pick a row view by it.
        /// </summary>
        public abstract int ValueType { get; }

        #region Value (untyped)

        /// <summary>
        /// The value, boxed. Setting it is a plain (non-interactive) change; undo uses it.
        /// </summary>
        protected internal abstract object ValueObject { get; set; }

        protected abstract bool IsValueDefault { get; }

        /// <summary>
        /// True when value and override flag are at their defaults.
        /// </summary>
        protected internal bool IsDefault => IsValueDefault && _overrideEnabled == _defaultOverrideEnabled;

        protected abstract void ResetValue();

        /// <summary>
        /// Puts value and override flag back to their defaults.
        /// </summary>
        public void SetValueToDefault()
        {
            OverrideEnabled = _defaultOverrideEnabled;
            ResetValue();
        }

        protected abstract string ValueToJSON();

        /// <summary>
        /// Sets the value from its stored text; false when the text does not parse.
        /// </summary>
        protected abstract bool ValueFromJSON(string text);

        /// <summary>
        /// Called after every change of value or override flag: refreshes the widgets and tells the
        /// set, which keeps its active params group.
        /// </summary>
        protected void ValueChangedInternal()
        {
            RefreshUI();
            _set?.ParamValueChanged(this);
        }

        #endregion

        #region Override

        /// <summary>
        /// Whether the value is in force. Params that are not overrides keep it true.
        /// </summary>
        public bool OverrideEnabled
        {
            get => _overrideEnabled;
            set
            {
                if (_overrideEnabled != value)
                {
                    _overrideEnabled = value;
                    _onOverrideEnabledChanged.Invoke(this);
                    ValueChangedInternal();
                }
            }
        }

        public bool DefaultOverrideEnabled
        {
            get => _defaultOverrideEnabled;
            set => _defaultOverrideEnabled = value;
        }

        public UnityEvent<Param> OnOverrideEnabledChanged => _onOverrideEnabledChanged;

        /// <summary>
        /// Whether the user may change the value through its widgets: interactable, not locked and
        /// overridden.
        /// </summary>
        protected bool UserCanEditValue => UserCanEdit && _overrideEnabled;

        #endregion

        #region Interactive changes and undo

        /// <summary>
        /// Starts a user edit (a drag, a typed value). Nested calls join the outer edit. Unless undo
        /// is off or custom, the begin state is captured for one undo step.
        /// </summary>
        protected void BeginInteractiveChange()
        {
            if (_interactiveDepth++ == 0) OnBeginInteractiveChange();
        }

        protected void EndInteractiveChange()
        {
            if (_interactiveDepth > 0 && --_interactiveDepth == 0) OnEndInteractiveChange();
        }

        /// <summary>
        /// Runs a change as one user edit.
        /// </summary>
        protected void ChangeInteractive(System.Action change)
        {
            BeginInteractiveChange();
            change();
            EndInteractiveChange();
        }

        protected virtual bool RecordsOwnUndo => undoEnabled && !useCustomInteractiveUndo;

        protected virtual void OnBeginInteractiveChange()
        {
            if (RecordsOwnUndo)
            {
                _interactiveStateChange = new ParamStateChange(this);
                _interactiveStateChange.CaptureBeginState();
            }
        }

        /// <summary>
        /// Registers the undo step when the edit changed anything.
        /// </summary>
        protected virtual void OnEndInteractiveChange()
        {
            if (_interactiveStateChange != null)
            {
                _interactiveStateChange.CaptureEndState();
                if (_interactiveStateChange.HasChange) UndoManager.RegisterStateChange(_interactiveStateChange);
                _interactiveStateChange = null;
            }
        }

        #endregion

        #region JSON

        /// <summary>
        /// The stored form {"value": text[, "overrideEnabled": bool]}, or null when the param is not
        /// storable, does not match the tag expression, or is at its default (unless forced).
        /// </summary>
        public virtual JSONClass StoreJSON(BooleanExpression tagMatchExpression, bool forceStore)
        {
            if (!isStorable || (tagMatchExpression != null && !tagMatchExpression.Evaluate(_tags))) return null;
            if (!forceStore && !alwaysStore && IsDefault) return null;
            JSONClass jc = new JSONClass();
            jc["value"] = ValueToJSON();
            if (_overrideEnabled != _defaultOverrideEnabled) jc["overrideEnabled"] = _overrideEnabled ? "true" : "false";
            return jc;
        }

        public virtual void EarlyRestoreFromJSON(JSONClass jc, BooleanExpression tagMatchExpression = null, bool setMissingToDefault = true)
        {
        }

        /// <summary>
        /// Restores value and override flag; a missing entry (jc null) resets to the defaults when
        /// setMissingToDefault.
        /// </summary>
        public virtual void RestoreFromJSON(JSONClass jc, BooleanExpression tagMatchExpression = null, bool setMissingToDefault = true)
        {
            if (tagMatchExpression != null && !tagMatchExpression.Evaluate(_tags)) return;
            if (jc != null && jc.HasKey("value"))
            {
                OverrideEnabled = jc.HasKey("overrideEnabled") ? jc["overrideEnabled"].Value == "true" : _defaultOverrideEnabled;
                if (!ValueFromJSON(jc["value"].Value) && setMissingToDefault) ResetValue();
            }
            else if (setMissingToDefault)
            {
                SetValueToDefault();
            }
        }

        public virtual void LateRestoreFromJSON(JSONClass jc, BooleanExpression tagMatchExpression = null, bool setMissingToDefault = true)
        {
        }

        #endregion

        #region UI registration

        public void RegisterDefaultButton(Button button) => _ui.Button("DefaultButton", button, () => ChangeInteractive(SetValueToDefault), () => UserCanEdit);
        public void DeregisterDefaultButton(Button button) => _ui.Deregister("DefaultButton", button);
        public void RegisterNotDefaultValueIndicator(RectTransform indicator) => _ui.Shown("NotDefaultValueIndicator", indicator, () => !IsDefault);
        public void DeregisterNotDefaultValueIndicator(RectTransform indicator) => _ui.Deregister("NotDefaultValueIndicator", indicator);
        public void RegisterOverrideEnabledToggle(Toggle toggle) => _ui.Toggle("OverrideEnabledToggle", toggle, () => OverrideEnabled, v => ChangeInteractive(() => OverrideEnabled = v), () => UserCanEdit);
        public void DeregisterOverrideEnabledToggle(Toggle toggle) => _ui.Deregister("OverrideEnabledToggle", toggle);

        #endregion
    }
}
