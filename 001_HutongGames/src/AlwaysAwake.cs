/*
 * Wakes this object's Rigidbody every frame, so it cannot stay asleep.
 */
using UnityEngine;

public class AlwaysAwake : MonoBehaviour
{
    void Update()
    {
        gameObject.GetComponent<Rigidbody>().WakeUp();
    }
}
