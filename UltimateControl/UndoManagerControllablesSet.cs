/*
 * Exposes undo, redo and clearing of the undo history as controllables, and also binds optional
 * input actions to undo and redo. InitControllables builds one boolean parameter that switches
 * GlobalPhysicsUndoManager on or off, plus three actions whose triggers call Undo, Redo and
 * ClearUndo, which forward to the static UndoManager. OnEnable subscribes the input callbacks and
 * OnDisable removes them in matching pairs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UltimateCore;
using UltimateUtilities;

namespace UltimateControl
{
    public class UndoManagerControllablesSet : ControllablesSet
    {
        /// <summary>
        /// Optional; when left null, OnEnable and OnDisable skip that binding and the operation is
        /// reachable only through its action or public method.
        /// </summary>
        public InputActionReference undoActionReference;
        public InputActionReference redoActionReference;

        /// <summary>
        /// Kept across calls and cleared at the start of InitControllables, so a second call
        /// rebuilds the entries instead of appending duplicates.
        /// </summary>
        protected List<Controllable> controllablesList = new List<Controllable>();

        protected ParamBool globalPhysicsUndoEnableParam;

        protected Action undoAction;
        protected Action redoAction;
        protected Action clearUndoAction;

        public void Undo()
        {
            UndoManager.Undo();
        }

        /// <summary>
        /// Ignores the performed callback while a UI input field is active, so the shortcut does
        /// nothing during text entry; calling Undo directly has no such check.
        /// </summary>
        protected void UndoInputAction(InputAction.CallbackContext ctx)
        {
			if (UIUtilities.IsInputFieldActive())
			{
				return;
			}
            UndoManager.Undo();
        }

        public void Redo()
        {
            UndoManager.Redo();
        }

        /// <summary>
        /// Same input-field guard as UndoInputAction, applied to redo.
        /// </summary>
        protected void RedoInputAction(InputAction.CallbackContext ctx)
        {
			if (UIUtilities.IsInputFieldActive())
			{
				return;
			}
            UndoManager.Redo();
        }

        public void ClearUndo()
        {
            UndoManager.ClearStateChanges();
        }

        public ParamBool GlobalPhysicsUndoEnableParam { get => globalPhysicsUndoEnableParam; }
        public Action UndoAction { get => undoAction; }
        public Action RedoAction { get => redoAction; }
        public Action ClearUndoAction { get => clearUndoAction; }

        protected override List<Controllable> InitControllables()
        {
	        controllablesList.Clear();

            // Defaults to true and is kept out of storing, restoring and undo; each change is
            // copied to GlobalPhysicsUndoManager.Enabled by the listener below.
            globalPhysicsUndoEnableParam = new ParamBool("globalPhysicsUndoEnable", "GlobalPhysicsUndoEnable", "Global Physics Undo Enable", true, Controllable.LevelOption.Normal);
            globalPhysicsUndoEnableParam.isStorable = false;
            globalPhysicsUndoEnableParam.isRestorable = false;
            globalPhysicsUndoEnableParam.undoEnabled = false;
            globalPhysicsUndoEnableParam.OnValueChanged.AddListener((ParamBool param) =>
            {
                GlobalPhysicsUndoManager.Enabled = param.Value;
            });
            controllablesList.Add(globalPhysicsUndoEnableParam);

            // The three actions are only created here, so UndoAction, RedoAction and
            // ClearUndoAction return null until this method has run; each trigger forwards to the
            // matching public method.
            undoAction = new Action("Undo", "Undo", "Undo", Controllable.LevelOption.Advanced);
            undoAction.undoEnabled = false;
            undoAction.OnTriggered.AddListener((Action action) =>
            {
                Undo();
            });
            controllablesList.Add(undoAction);

            redoAction = new Action("Redo", "Redo", "Redo", Controllable.LevelOption.Advanced);
            redoAction.undoEnabled = false;
            redoAction.OnTriggered.AddListener((Action action) =>
            {
                Redo();
            });
            controllablesList.Add(redoAction);

            clearUndoAction = new Action("Clear Undo", "Clear Undo", "Clear Undo", Controllable.LevelOption.Advanced);
            clearUndoAction.undoEnabled = false;
            clearUndoAction.OnTriggered.AddListener((Action action) =>
            {
                ClearUndo();
            });
            controllablesList.Add(clearUndoAction);

            return controllablesList;
        }

        protected virtual void OnEnable()
        {
			if (undoActionReference != null)
			{
                undoActionReference.action.Enable();
                // OnDisable removes this same handler, so repeated enable and disable cycles do
                // not stack subscriptions.
                undoActionReference.action.performed += UndoInputAction;
            }
			if (redoActionReference != null)
			{
                redoActionReference.action.Enable();
                redoActionReference.action.performed += RedoInputAction;
            }
        }

        protected override void OnDisable()
        {
	        // The base class's disable work runs first, then each assigned input action is
	        // disabled and unhooked.
	        base.OnDisable();
            if (undoActionReference != null)
			{
                undoActionReference.action.Disable();
                undoActionReference.action.performed -= UndoInputAction;
            }
			if (redoActionReference != null)
			{
                redoActionReference.action.Disable();
                redoActionReference.action.performed -= RedoInputAction;
            }
        }
    }
}
