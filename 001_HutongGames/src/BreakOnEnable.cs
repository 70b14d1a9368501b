/*
 * Logs this object's name and pauses the editor whenever it is enabled.
 */
using UnityEngine;

public class BreakOnEnable : MonoBehaviour
{
    void OnEnable()
    {
        Debug.Log(name + " was enabled!");
        Debug.Break();
    }
}
