/*
 * Raises OnEventDisable, if anything subscribed, whenever Unity disables this component or its
 * object.
 */
using System;
using UnityEngine;

public class ActionOnDisable : MonoBehaviour
{
    void OnDisable()
    {
        if (OnEventDisable != null)
        {
            OnEventDisable();
        }
    }

    public event Action OnEventDisable;
}
