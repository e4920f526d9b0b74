using System.Collections.Generic;
using UnityEngine;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// Answers OptimizedScrollView queries from precomputed data. Subclasses must fill
    /// indexToPosition with one ascending entry per item and set _totalSize.
    /// </summary>
    public abstract class GenericOptimizedScrollViewController : ControllablesSet, OptimizedScrollViewController
    {
        #region Item heights, backdrops and positions
        // Precalculated data for linkables
        // They all have a variable height because backdrops can be bigger and extend accross rows
        protected List<float> indexToPosition = new List<float>(); // Will contain all y poisitions for each linkable
        protected float _totalSize = 0;
        #endregion

        #region OptimizedScrollViewController
        public abstract RectTransform GetItemPrefab(int index);
        public abstract void ItemCreated(RectTransform item, int index);
        public abstract void ItemWillBeDestroyed(RectTransform item, int index);

        /// <summary>
        /// The item count is the number of positions, so positions must be rebuilt whenever the
        /// items change.
        /// </summary>
        public virtual int GetItemCount()
        {
            return indexToPosition.Count;
        }

        public virtual float GetTotalSize()
        {
            return _totalSize;
        }

        public virtual float GetIndexPosition(int index)
        {
            return indexToPosition[index];
        }

        /// <summary>
        /// Maps a 0 to 1 scroll value to an item index, starting from a proportional guess and
        /// walking forward or back. With positions 5, 40 and 75, a total of 110 and a scroll value
        /// of 0.5, the target is 55 and the guess is index 1. Because 75 is not below 55 and 40 is
        /// not above it, the result is 1. An empty list returns 0.
        /// </summary>
        public virtual int FindIndexForScrollValue(float scrollValue)
        {
            int firstLinkableIndex = 0;
            if (indexToPosition.Count > 0)
            {
                // The clamp keeps the proportional guess inside the list.
                scrollValue = Mathf.Clamp01(scrollValue);
                float position = scrollValue * _totalSize;

                // Start looking at the index in the right proportion from 0 to linkableCount - 1
                // No constraints to make sure that comparisons always work with the subsequent element
                firstLinkableIndex = Mathf.FloorToInt(scrollValue * (indexToPosition.Count - 1));

                // Initialize first position
                float currentPos = indexToPosition[firstLinkableIndex];
                float nextPos;
                if (firstLinkableIndex < indexToPosition.Count - 1)
                {
                    nextPos = indexToPosition[firstLinkableIndex + 1];
                }
                else
                {
                    // At the last item there is no next position, so the forward walk is skipped.
                    nextPos = currentPos;
                }

                if (nextPos < position)
                {
                    for (; firstLinkableIndex < indexToPosition.Count - 1 && indexToPosition[firstLinkableIndex + 1] < position; ++firstLinkableIndex)
                    {
                    }
                }
                else if (currentPos > position)
                {
                    while (firstLinkableIndex > 0 && currentPos > position)
                    {
                        firstLinkableIndex--;
                        currentPos = indexToPosition[firstLinkableIndex];
                    }
                }
            }
            return firstLinkableIndex;
        }
        #endregion

        #region Controllables
        // To be filled in child classes
        protected override List<Controllable> InitControllables()
        {
            // Supplies no controllables; subclasses that expose any must override this.
            return null;
        }
        #endregion
    }
}
