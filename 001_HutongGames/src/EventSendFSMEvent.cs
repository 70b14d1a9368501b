/*
 * Forwards the tap down, held and up events of the sibling EventReceiverInput to a PlayMaker FSM
 * as named events, with one name per phase.
 */
using UnityEngine;

[RequireComponent (typeof(EventReceiverInput))]
public class EventSendFSMEvent : MonoBehaviour
{
	public PlayMakerFSM fsmToSendEvents;

	public string eventNameOnDown;

	public string eventNameOnHeld;

	public string eventNameOnUp;

	void Start () 
	{
		gameObject.GetComponent<EventReceiverInput>().OnEventReceiveTapDown += OnInputDown;
		gameObject.GetComponent<EventReceiverInput>().OnEventReceiveTapHeld += OnInputHeld;
		gameObject.GetComponent<EventReceiverInput>().OnEventReceiveTapUp += OnInputUp;
	}

    void OnInputDown ()
    {
    	_SendEvent(eventNameOnDown);
    }

    void OnInputHeld ()
    {
    	_SendEvent(eventNameOnHeld);
    }

    void OnInputUp ()
    {
    	_SendEvent(eventNameOnUp);
    }

    void _SendEvent (string eventName)
    {
    	if (fsmToSendEvents == null)
    		return;

    	// An empty or null name turns that phase off, so only some of the three names need to be
    	// set.
    	if (string.IsNullOrEmpty(eventName))
    		return;

    	this.fsmToSendEvents.SendEvent(eventName);
    }
}
