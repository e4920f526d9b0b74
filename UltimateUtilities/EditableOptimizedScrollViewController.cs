using UnityEngine;

namespace UltimateUtilities
{
// Optimized ScrollViews are lists that
// implement the interface OptimizedScrollViewController,
// and create RectTransform tagged monobehaviors.
//
// While editing the list, cache any data necessary for
// updating/sorting the list (e.g. positions).
// We postpone updating the list until the
// player has stopped scrolling (and the list is
// not bouncing), when we call ForceRefreshNow.
public interface EditableOptimizedScrollViewController : OptimizedScrollViewController 
{
    // note this should be implemented such that changes
    // do not take effect until the lists are refreshed
    int FindInsertIndexForPosition(float position);
    /// <summary>
    /// Lets the list turn down an item before InsertItem is called.
    /// </summary>
    bool IsItemCompatible (Respawnable item);
    void InsertItem(Respawnable item, int index);
    /// <summary>
    /// Reserves a gap of the given height at index until ClearTempSpace is called.
    /// </summary>
    void SetTempSpace(float height, int index);
    void ClearTempSpace();
    void RemoveItem(int index);
}
}
