/*
 * Destroys a dragged Respawnable dropped here, rather than raising the base class's
 * OnRespawnableDropped event.
 */
namespace UltimateUtilities
{
    public class RespawnableTrash : RespawnableDropArea
    {
        public override void OnDrop(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (eventData.pointerDrag != null)
            {
                var respawnable = eventData.pointerDrag.GetComponent<Respawnable>();
                if (respawnable != null && respawnable.IsDragging)
                {
                    // Claim runs while the object still exists, before its whole GameObject is
                    // destroyed.
                    respawnable.Claim();
                    UnityEngine.Object.Destroy(respawnable.gameObject);
                }
            }

            ResetHighlight();
        }
    }
}
