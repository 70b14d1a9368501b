/*
 * Relays tap and focus calls to assignable Action fields; each Send method invokes its Action if
 * one is set. Focus enter and exit also switch the sibling Highlighter's highlight on and off
 * after the Action runs, when highlightOnFocus was true at Start.
 */
using System;
using UnityEngine;

public class EventReceiverInput : MonoBehaviour
{
    public bool highlightOnFocus = true;
    Highlighter highlighter;
    
    void Start()
    {
        // The Highlighter is looked up only here, so highlightOnFocus must be set before Start,
        // and the object needs a Highlighter when it is true.
        if (highlightOnFocus)
        {
            highlighter = GetComponent<Highlighter>();
        }
    }

    public void SendEventReceiveTapDown()
    {
        if (OnEventReceiveTapDown != null)
        {
            OnEventReceiveTapDown();
        }
    }

    public void SendEventReceiveTapHeld()
    {
        if (OnEventReceiveTapHeld != null)
        {
            OnEventReceiveTapHeld();
        }
    }

    public void SendEventReceiveTapUp()
    {
        if (OnEventReceiveTapUp != null)
        {
            OnEventReceiveTapUp();
        }
    }

    public void SendEventReceiveFocusEnter()
    {
        if (OnEventReceiveFocusEnter != null)
        {
            OnEventReceiveFocusEnter();
        }
        if (highlightOnFocus)
        {
            highlighter.highlighted = true;
        }
    }

    public void SendEventReceiveFocusExit()
    {
        if (OnEventReceiveFocusExit != null)
        {
            OnEventReceiveFocusExit();
        }
        if (highlightOnFocus)
        {
            highlighter.highlighted = false;
        }
    }

    public void SendEventReceiveFocusStay()
    {
        if (OnEventReceiveFocusStay != null)
        {
            OnEventReceiveFocusStay();
        }
    }

    /// <summary>
    /// These are public fields rather than events, so any holder can replace or clear the whole
    /// handler chain by assignment.
    /// </summary>
    public Action OnEventReceiveTapDown;
    public Action OnEventReceiveTapHeld;
    public Action OnEventReceiveTapUp;

    public Action OnEventReceiveFocusEnter;
    public Action OnEventReceiveFocusExit;
    public Action OnEventReceiveFocusStay;
}
