/*
 * Marks its game object in Awake so that scene loads keep it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SOLVEREN
{ 
    public class DontDestroyOnLoad : MonoBehaviour
    {
        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
