/*
 * Keeps itself in MenuButtonLanguageToggle's shared listener list only while enabled, and forwards
 * SendEventReceiveLanguageChange to the OnEventReceiveLanguageChange Action if one is assigned.
 */
using System;
using UnityEngine;

public class EventReceiverLanguageChange : MonoBehaviour
{
    public void OnEnable()
    {
        MenuButtonLanguageToggle.languageChangeListeners.Add(this);
    }

    public void OnDisable()
    {
        MenuButtonLanguageToggle.languageChangeListeners.Remove(this);
    }

    public void SendEventReceiveLanguageChange()
    {
        if(OnEventReceiveLanguageChange != null)
        {
            OnEventReceiveLanguageChange();
        }
    }

    public Action OnEventReceiveLanguageChange;
}
