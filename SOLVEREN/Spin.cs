/*
 * Turns the object about its local up axis at spinRate turns per second; e.g. 0.1 gives 36 degrees
 * a second.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
    public float spinRate = 0.1f;

    protected bool useFixedUpdate;

    void FixedUpdate()
    {
        if (useFixedUpdate)
            transform.Rotate(Vector3.up, Time.fixedDeltaTime * 360.0f * spinRate);
    }

    void Update()
    {
        if (!useFixedUpdate)
            transform.Rotate(Vector3.up, Time.deltaTime * 360.0f * spinRate);
    }

    /// <summary>
    /// A Rigidbody found at Awake moves the rotation into FixedUpdate.
    /// </summary>
    private void Awake()
    {
        if (GetComponent<Rigidbody>() != null)
        {
            useFixedUpdate = true;
        }
    }
}
