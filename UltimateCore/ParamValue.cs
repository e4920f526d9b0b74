using System.Collections.Generic;
using UnityEngine.Events;

namespace UltimateCore
{
    /// <summary>
    /// The typed part shared by the value params: the value and its default, the OnValueChanged
    /// event whose payload is the param itself (TParam), and the three ways of setting the value:
    /// plain (from code, fires OnValueChanged), without callback, and interactive (a user edit,
    /// recorded for undo).
    /// </summary>
    public abstract class ParamValue<TParam, T> : Param where TParam : ParamValue<TParam, T>
    {
        protected T _value;
        protected T _defaultValue;
        protected readonly UnityEvent<TParam> _onValueChanged = new UnityEvent<TParam>();

        protected ParamValue(ControllablesSet set, string id, string type, string displayName, string groupName, List<string> altGroupNames, bool alsoAddToSet, LevelOption level)
            : base(set, id, type, displayName, groupName, altGroupNames, alsoAddToSet, level)
        {
        }

        /// <summary>
        /// Sets value and default; called by the subclass constructors once their limits are known.
        /// </summary>
        protected void InitValue(T value) => _value = _defaultValue = Sanitize(value);

        /// <summary>
        /// Setting it from code always applies, whether the param is locked or not interactable.
        /// </summary>
        public virtual T Value
        {
            get => _value;
            set => SetValue(value, true, false);
        }

        public UnityEvent<TParam> OnValueChanged => _onValueChanged;

        /// <summary>
        /// The value as the param holds it (clamped, rounded...).
        /// </summary>
        protected virtual T Sanitize(T value) => value;

        /// <summary>
        /// Stores the value; with notify, fires the value events. Returns false when the value did
        /// not change.
        /// </summary>
        protected virtual bool SetValue(T value, bool notify, bool interactive)
        {
            value = Sanitize(value);
            if (EqualityComparer<T>.Default.Equals(value, _value)) return false;
            _value = value;
            if (notify) InvokeValueChanged(interactive);
            ValueChangedInternal();
            return true;
        }

        /// <summary>
        /// A user edit of the value, one undo step unless it is part of a longer edit (a drag).
        /// </summary>
        protected void SetValueInteractive(T value) => ChangeInteractive(() => SetValue(value, true, true));

        /// <summary>
        /// An edit through a widget: refused while the user may not edit the value.
        /// </summary>
        protected void SetValueFromUI(T value)
        {
            if (UserCanEditValue) SetValueInteractive(value);
        }

        protected virtual void InvokeValueChanged(bool interactive) => _onValueChanged.Invoke((TParam)this);

        protected internal override object ValueObject
        {
            get => _value;
            set => SetValue((T)value, true, false);
        }

        protected override bool IsValueDefault => EqualityComparer<T>.Default.Equals(_value, _defaultValue);

        protected override void ResetValue() => SetValue(_defaultValue, true, false);
    }
}
