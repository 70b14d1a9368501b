/*
 * Hides its object on start; SendLookAtEvent sends eventName to fsmToSendEvent.
 */
using UnityEngine;

public class LookAtReceiver : MonoBehaviour {
	public PlayMakerFSM fsmToSendEvent;
	public string eventName;
	// Use this for initialization
	void Start () {
		gameObject.SetActive (false);
	}

	public void SendLookAtEvent(){
		fsmToSendEvent.SendEvent (eventName);
	}
}
