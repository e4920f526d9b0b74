using System.Collections.Generic;
using UnityEngine;

namespace UltimateCore
{
    /// <summary>
    /// The undo history, app-wide (static API; the component only gives it a place in the scene).
    /// Registering a change drops the changes that were undone; Undo and Redo walk the history.
    /// Changes registered while a change is being undone or redone are ignored.
    /// </summary>
    public class UndoManager : MonoBehaviour
    {
        /// <summary>
        /// The oldest changes are dropped beyond this many.
        /// </summary>
        protected const int MaxStateChanges = 1000;

        protected static readonly List<StateChange> _stateChanges = new List<StateChange>();
        protected static int _doneCount;
        protected static bool _applying;

        public static bool CanUndo => _doneCount > 0;
        public static bool CanRedo => _doneCount < _stateChanges.Count;

        /// <summary>
        /// Adds a change that has been made (it counts as done).
        /// </summary>
        public static void RegisterStateChange(StateChange stateChange)
        {
            if (stateChange == null || _applying) return;
            _stateChanges.RemoveRange(_doneCount, _stateChanges.Count - _doneCount);
            _stateChanges.Add(stateChange);
            if (_stateChanges.Count > MaxStateChanges) _stateChanges.RemoveAt(0);
            _doneCount = _stateChanges.Count;
        }

        public static void Undo()
        {
            if (!CanUndo) return;
            Apply(_stateChanges[--_doneCount], true);
        }

        public static void Redo()
        {
            if (!CanRedo) return;
            Apply(_stateChanges[_doneCount++], false);
        }

        protected static void Apply(StateChange stateChange, bool undo)
        {
            _applying = true;
            try
            {
                if (undo) stateChange.Undo();
                else stateChange.Do();
            }
            finally
            {
                _applying = false;
            }
        }

        public static void ClearStateChanges()
        {
            _stateChanges.Clear();
            _doneCount = 0;
        }

        /// <summary>
        /// The transform's path of names from its root ("Figure/Hips/Spine"), to find it again after
        /// it was destroyed and made again.
        /// </summary>
        public static string GetTransformPath(Transform transform)
        {
            if (transform == null) return null;
            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent) path = parent.name + "/" + path;
            return path;
        }

        /// <summary>
        /// The transform at a path made by GetTransformPath, or null.
        /// </summary>
        public static Transform FindTransform(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string[] names = path.Split('/');
            GameObject root = GameObject.Find(names[0]);
            Transform transform = root != null ? root.transform : null;
            for (int i = 1; i < names.Length && transform != null; i++) transform = transform.Find(names[i]);
            return transform;
        }
    }
}
