/*
 * Starts Unity Addressables initialization when a manager component wakes, and lets other code run
 * work once it finishes. Callers either register a callback or yield in a coroutine until a static
 * flag flips. Callbacks added before completion are queued in a static event, invoked once and
 * then cleared; callbacks added afterwards run at once.
 */
using System.Collections;
using System.Collections.Generic;

//For making MonoBehaviours:
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

//For using UnityEngine.AddressableAssets:
using UnityEngine.AddressableAssets;
//For using AsyncOperationHandle<SceneInstance> for Addressables.LoadSceneAsync
using UnityEngine.SceneManagement;
using UnityEngine.ResourceManagement.AsyncOperations;


//For Aysnc StartCoroutine methods:
//For using TextMeshProUGUI variables in scripts:
using TMPro;
//For using Image variables in scripts:
using UnityEngine.UI;



namespace UltimateUtilities
{
    public class AddressablesManager : MonoBehaviour
    {
        public static AddressablesManager singleton;

        protected static bool addressablesWasInit = false;
        protected static UnityEvent onInitialized;

        /// <summary>
        /// If initialization has already finished, the callback runs synchronously in the caller.
        /// Otherwise it is queued, and the event is created lazily on the first queued callback.
        /// </summary>
        public static void AddCallAfterInit(UnityAction callback)
        {
            if (addressablesWasInit == true)
            {
                callback.Invoke();
            }
            else
            {
                if (onInitialized == null)
                {
                    onInitialized = new UnityEvent();
                }
                onInitialized.AddListener(callback);
            }
        }

        public static bool IsAvailable
        {
            get
            {
                return singleton != null;
            }
        }

        /// <summary>
        /// Polls once per frame, so it only works when run through StartCoroutine on some active
        /// MonoBehaviour.
        /// </summary>
        public static IEnumerator WaitForInitialized()
        {
            while (addressablesWasInit == false)
            {
                yield return null;
            }
        }

        protected virtual IEnumerator InitAddressables()
        {
            // Yielding the operation suspends the coroutine until Addressables initialization
            // completes.
            yield return Addressables.InitializeAsync();

            // The flag is set before invoking, so a callback that calls AddCallAfterInit runs
            // immediately instead of being queued again.
            addressablesWasInit = true;
            onInitialized?.Invoke();
            // Clearing the listeners ensures each queued callback fires exactly once.
            onInitialized?.RemoveAllListeners();
        }

        protected virtual void Awake()
        {
            // A later instance overwrites the singleton, and each instance starts its own
            // initialization coroutine.
            singleton = this;
            StartCoroutine(InitAddressables());
        }
    }
}
