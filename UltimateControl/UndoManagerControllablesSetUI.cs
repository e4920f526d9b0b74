/*
 * Connects optional undo and redo buttons to the UndoAction and RedoAction of an
 * UndoManagerControllablesSet. Buttons are registered in Awake or whenever the set property
 * changes. They are deregistered from the previous set on change or on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UltimateControl
{
    public class UndoManagerControllablesSetUI : MonoBehaviour
    {
        public Button undoButton;
        public Button redoButton;

        [SerializeField]
        protected UndoManagerControllablesSet _undoManagerControllablesSet;

        /// <summary>
        /// Dereferences UndoAction and RedoAction directly, so the set must be non-null and its
        /// actions already built; null buttons are skipped.
        /// </summary>
        protected virtual void Register()
        {
            if (undoButton != null)
            {
                _undoManagerControllablesSet.UndoAction.RegisterTriggerButton(undoButton);
            }
            if (redoButton != null)
            {
                _undoManagerControllablesSet.RedoAction.RegisterTriggerButton(redoButton);
            }
        }

        protected virtual void Deregister()
        {
            if (undoButton != null)
            {
                _undoManagerControllablesSet.UndoAction.DeregisterTriggerButton(undoButton);
            }
            if (redoButton != null)
            {
                _undoManagerControllablesSet.RedoAction.DeregisterTriggerButton(redoButton);
            }
        }

        public UndoManagerControllablesSet UndoManagerControllablesSet
        {
            get => _undoManagerControllablesSet;
            set
            {
                // Assigning the same set does nothing; otherwise buttons move from the old set to
                // the new one, and assigning null leaves them registered with none.
                if (_undoManagerControllablesSet != value)
                {
                    if (_undoManagerControllablesSet != null)
                    {
                        Deregister();
                    }

                    _undoManagerControllablesSet = value;

                    if (_undoManagerControllablesSet != null)
                    {
                        Register();
                    }
                }
            }
        }

        protected virtual void Awake()
        {
            if (_undoManagerControllablesSet != null)
            {
                // The set's Awake is called before Register, which reads UndoAction and
                // RedoAction; those are only assigned in the set's InitControllables.
                _undoManagerControllablesSet.Awake();
                Register();
            }
        }

        protected virtual void OnDestroy()
        {
	        // Deregisters from whichever set is current at destruction; with no set, nothing was
	        // registered.
	        if (_undoManagerControllablesSet != null)
			{
                Deregister();
			}
        }
    }
}
