/*
 * Wraps a ControllablesSet with a display name and a BooleanExpression, and shows both as text on
 * registered TMP_Text widgets through its own UIBindings. Every selection widget registered here
 * is handed straight to the wrapped set, so the filter keeps no state for those widgets and they
 * behave as if registered on the set directly. Nothing in this class evaluates the expression; it
 * only exposes its Expression string for display.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UltimateCore
{
    /// <summary>
    /// A named tag filter over a ControllablesSet: the controllables whose tags match a
    /// BooleanExpression. Its selection widgets act on the filtered set.
    /// </summary>
    public class ControllablesSetFilter
    {
        protected readonly ControllablesSet _controllablesSet;
        protected readonly string _displayName;
        protected readonly BooleanExpression _booleanExpression;
        /// <summary>
        /// Holds only the two text bindings, keyed "DisplayNameText" and "BooleanExpressionText"; a
        /// deregister call must use the same key as its register call to find the widget.
        /// </summary>
        protected readonly UIBindings _ui = new UIBindings();

        public ControllablesSetFilter(ControllablesSet controllablesSet, string displayName, BooleanExpression booleanExpression)
        {
            _controllablesSet = controllablesSet;
            _displayName = displayName;
            _booleanExpression = booleanExpression;
        }

        public ControllablesSet ControllablesSet => _controllablesSet;

        /// <summary>
        /// The text comes from a lambda rather than a stored string, so it is read whenever the
        /// binding reads it; since _displayName is readonly, it stays the name given to the
        /// constructor.
        /// </summary>
        public void RegisterDisplayNameText(TMP_Text text) => _ui.Text("DisplayNameText", text, () => _displayName);
        public void DeregisterDisplayNameText(TMP_Text text) => _ui.Deregister("DisplayNameText", text);
        /// <summary>
        /// Reads _booleanExpression.Expression each time the binding reads the text, so the widget
        /// shows whatever that object returns at that moment, not a copy taken at registration.
        /// </summary>
        public void RegisterBooleanExpressionText(TMP_Text text) => _ui.Text("BooleanExpressionText", text, () => _booleanExpression.Expression);
        public void DeregisterBooleanExpressionText(TMP_Text text) => _ui.Deregister("BooleanExpressionText", text);

        /// <summary>
        /// From here down, each pair forwards to the same-named method on the set. A widget
        /// registered through this filter can therefore be deregistered through the set, or the
        /// other way round, because both calls reach the set's own registry.
        /// </summary>
        public void RegisterGlobalSelectButton(Button button) => _controllablesSet.RegisterGlobalSelectButton(button);
        public void DeregisterGlobalSelectButton(Button button) => _controllablesSet.DeregisterGlobalSelectButton(button);
        public void RegisterGlobalDeselectButton(Button button) => _controllablesSet.RegisterGlobalDeselectButton(button);
        public void DeregisterGlobalDeselectButton(Button button) => _controllablesSet.DeregisterGlobalDeselectButton(button);
        public void RegisterToggleGlobalSelectButton(Button button) => _controllablesSet.RegisterToggleGlobalSelectButton(button);
        public void DeregisterToggleGlobalSelectButton(Button button) => _controllablesSet.DeregisterToggleGlobalSelectButton(button);
        public void RegisterGlobalSelectedIndicator(RectTransform indicator) => _controllablesSet.RegisterGlobalSelectedIndicator(indicator);
        public void DeregisterGlobalSelectedIndicator(RectTransform indicator) => _controllablesSet.DeregisterGlobalSelectedIndicator(indicator);
        public void RegisterGlobalSelectedToggle(Toggle toggle) => _controllablesSet.RegisterGlobalSelectedToggle(toggle);
        public void DeregisterGlobalSelectedToggle(Toggle toggle) => _controllablesSet.DeregisterGlobalSelectedToggle(toggle);
        public void RegisterSelectButton(Button button) => _controllablesSet.RegisterSelectButton(button);
        public void DeregisterSelectButton(Button button) => _controllablesSet.DeregisterSelectButton(button);
        public void RegisterDeselectButton(Button button) => _controllablesSet.RegisterDeselectButton(button);
        public void DeregisterDeselectButton(Button button) => _controllablesSet.DeregisterDeselectButton(button);
        public void RegisterToggleSelectButton(Button button) => _controllablesSet.RegisterToggleSelectButton(button);
        public void DeregisterToggleSelectButton(Button button) => _controllablesSet.DeregisterToggleSelectButton(button);
        public void RegisterSelectedIndicator(RectTransform indicator) => _controllablesSet.RegisterSelectedIndicator(indicator);
        public void DeregisterSelectedIndicator(RectTransform indicator) => _controllablesSet.DeregisterSelectedIndicator(indicator);
        public void RegisterSelectedToggle(Toggle toggle) => _controllablesSet.RegisterSelectedToggle(toggle);
        public void DeregisterSelectedToggle(Toggle toggle) => _controllablesSet.DeregisterSelectedToggle(toggle);
    }
}
