/*
 * Calls a public, parameterless method on a target behaviour when the sibling EventReceiverInput
 * reports a tap down, held or up, each phase gated by its own flag. The method is found by
 * reflection and cached against the target reference.
 */
using UnityEngine;
using System.Reflection;

[RequireComponent (typeof(EventReceiverInput))]
public class EventSendCallMethod : MonoBehaviour
{
	public MonoBehaviour behaviour;

	public string methodName;

	public bool callOnDown;

	public bool callOnHeld;

	public bool callOnUp;

	Object cachedBehaviour;

	System.Type cachedType;

	MethodInfo cachedMethodInfo;

	object[] parametersArray;

	string errorString;

	void Start () 
	{
		gameObject.GetComponent<EventReceiverInput>().OnEventReceiveTapDown += OnInputDown;
		gameObject.GetComponent<EventReceiverInput>().OnEventReceiveTapHeld += OnInputHeld;
		gameObject.GetComponent<EventReceiverInput>().OnEventReceiveTapUp += OnInputUp;
	}

    void OnInputDown ()
    {
    	if (callOnDown)
	    	DoMethodCall();
    }

    void OnInputHeld ()
    {
    	if (callOnHeld)
	    	DoMethodCall();
    }

    void OnInputUp ()
    {
    	if (callOnUp)
	    	DoMethodCall();
    }

    void DoMethodCall ()
    {
    	if (behaviour == null)
    		return;

    	// The lookup reruns only when behaviour is a different object from the cached one. A
    	// failed lookup still caches the reference, so later calls skip the lookup and stop at the
    	// null check below.
    	if (cachedBehaviour != behaviour && !PrepareMethodCall())
    		return;

    	if (this.cachedMethodInfo == null)
    		return;

    	// Null arguments mean the named method must take no parameters.
    	this.cachedMethodInfo.Invoke(cachedBehaviour, null);
    }

    public bool PrepareMethodCall ()
    {
    	cachedBehaviour = behaviour;
    	cachedType = behaviour.GetType();

		cachedMethodInfo = cachedType.GetMethod(methodName);
		if (cachedMethodInfo == null)
			return false;

		return true;
    }
}
