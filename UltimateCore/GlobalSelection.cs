using UnityEngine.Events;

namespace UltimateCore
{
    /// <summary>
    /// The global selection of one kind of object (set, group, container): at most one selected
    /// app-wide, with the events the panels follow. OnSelect fires on every change with the new
    /// selection (null when cleared); the NonInteractive and Interactive events tell whether the
    /// change came from code or from the user.
    /// </summary>
    internal class GlobalSelection<T> where T : class
    {
        public T selected;
        public readonly UnityEvent<T> onSelect = new UnityEvent<T>();
        public readonly UnityEvent<T> onSelectNonInteractive = new UnityEvent<T>();
        public readonly UnityEvent<T> onSelectInteractive = new UnityEvent<T>();
        public readonly UnityEvent<T> onRequestedUIVisibility = new UnityEvent<T>();

        public bool IsSelected(T item) => ReferenceEquals(selected, item);

        /// <summary>
        /// Selects or deselects item; refresh is called on the old and the new selection so their
        /// widgets show it. Nothing happens when the state does not change.
        /// </summary>
        public void Set(T item, bool select, bool interactive, System.Action<T> refresh)
        {
            if (select == IsSelected(item)) return;
            T previous = selected;
            selected = select ? item : null;
            if (previous != null) refresh(previous);
            refresh(item);
            onSelect.Invoke(selected);
            (interactive ? onSelectInteractive : onSelectNonInteractive).Invoke(selected);
        }
    }
}
