/*
 * Subscribes to the interaction system's game-object select event in Awake and routes each
 * selected object to interactive global selection. Routing tries, in order, a SelectRouter on the
 * object or an ancestor, then a controllables set, then a set container on the object itself,
 * stopping at the first one found.
 */
using UltimatePhysicsRig;
using UnityEngine;
using UnityEngine.Events;



namespace UltimateControl
{
    public class SelectRouterController : MonoBehaviour
    {
        public InteractionSystem interactionSystem;



        protected void GlobalSelectInteractive(GameObject go)
        {
            if (go != null)
            {
                // GetComponentInParent checks the object itself before its ancestors.
                SelectRouter selectRouter = go.GetComponentInParent<SelectRouter>();

                if (selectRouter != null)
                {
                    selectRouter.GlobalSelectInteractive();

                    return;
                }

                UltimateCore.ControllablesSet controllablesSet = go.GetComponent<UltimateCore.ControllablesSet>();

                if (controllablesSet != null)
                {
                    controllablesSet.GlobalSelectInteractive();

                    return;
                }

                UltimateCore.ControllablesSetContainer controllablesSetContainer = go.GetComponent<UltimateCore.ControllablesSetContainer>();

                if (controllablesSetContainer != null)
                {
                    controllablesSetContainer.GlobalSelectInteractive();

                    return;
                }
            }
        }



        protected void Awake()
        {
            // Without an assigned interaction system no listener is added, so selections are never
            // routed.
            if (interactionSystem != null)
            {
                interactionSystem.onGameObjectSelect.AddListener(GlobalSelectInteractive);
            }
        }
    }
}
