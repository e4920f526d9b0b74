using UnityEngine;

namespace UltimateUtilities
{
// If you want to use an OptimizedScrollView,
// you need to implement this interface.
public interface OptimizedScrollViewController 
{
    // returns the total item count
    int GetItemCount();
    // get the total size of the scroll view
    float GetTotalSize();
    // returns the scroll position that represents
    // the appropriate index
    float GetIndexPosition(int index);
    // returns the index for the indicated scroll value (which indicates the center of the list)
    int FindIndexForScrollValue(float scrollValue);
    // returns the prefab item to instantiate at the given index
    RectTransform GetItemPrefab(int index);
    // optionally do something with the desired item when it is created
    void ItemCreated(RectTransform item, int index);
    // optionally do something with the desired item when it is destroyed
    void ItemWillBeDestroyed(RectTransform item, int index);
}
}
