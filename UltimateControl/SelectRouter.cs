/*
 * Forwards global select requests to a controllables set group if one is assigned, otherwise to a
 * single controllables set, and does nothing when neither is set. Reset and Awake fill in defaults
 * the same way: the target GameObject falls back to this component's own GameObject, and the set
 * is looked up on it only when neither target is already assigned.
 */
using UnityEngine;



namespace UltimateControl
{
    public class SelectRouter : MonoBehaviour
    {
        public GameObject controllablesSetGameObject;

        public UltimateCore.ControllablesSet controllablesSet;

        public UltimateCore.ControllablesSetGroup controllablesSetGroup;



        virtual public void GlobalSelect()
        {
            if (controllablesSetGroup != null)
            {
                controllablesSetGroup.GlobalSelect();
            }
            else if (controllablesSet != null)
            {
                controllablesSet.GlobalSelect();
            }
        }

        virtual public void GlobalSelectInteractive()
        {
            if (controllablesSetGroup != null)
            {
                controllablesSetGroup.GlobalSelectInteractive();
            }
            else if (controllablesSet != null)
            {
                controllablesSet.GlobalSelectInteractive();
            }
        }



        virtual protected void Reset()
        { 
            if (controllablesSetGameObject == null)
            { 
                controllablesSetGameObject = gameObject;
            }

            // Leaves an explicitly assigned group alone, so the group keeps its priority in the
            // select methods above.
            if (controllablesSet == null && controllablesSetGroup == null)
            { 
                controllablesSet = controllablesSetGameObject.GetComponent<UltimateCore.ControllablesSet>();
            }
        }

        virtual protected void Awake()
        {
            // Repeating Reset's defaults here covers components added at runtime, where Unity does
            // not call Reset.
            if (controllablesSetGameObject == null)
            {
                controllablesSetGameObject = gameObject;
            }

            if (controllablesSet == null && controllablesSetGroup == null)
            {
                controllablesSet = controllablesSetGameObject.GetComponent<UltimateCore.ControllablesSet>();
            }
        }
    }
}
