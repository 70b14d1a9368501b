/*
 * Menu button that sets its label from a localisation key and, on an accepted tap, runs an
 * optional callback and then sends a named event to a PlayMaker FSM.
 */
using UnityEngine;

/// <summary>
/// On Event Received the string event will be passed to the playmaker fsm
/// </summary>
[RequireComponent (typeof(EventReceiverInput))]
[RequireComponent (typeof(EventReceiverLanguageChange))]
[RequireComponent (typeof(EventReceiverEnableDisable))]
public class MenuButtonDispatcher : MenuButtonBase {

	public string labelLookup;
	public string eventToDispatch;
	public PlayMakerFSM dispatchTo = null;
	
	[HideInInspector]
	public System.Action OnEventTapAction;
	
	protected override void Setup(){
		UpdateText();
	}
	
	protected override void OnEventLanguageChange(){
		UpdateText();
	}
	
	protected override void OnEventTap()
	{	
		// The callback runs even when dispatchTo is null. Sending the event and playing the press
		// sound both need a target.
		if(OnEventTapAction != null){
			OnEventTapAction.Invoke();
		}
		
		if(dispatchTo == null){
			return;
		}

		dispatchTo.SendEvent(eventToDispatch);
		OneShotAudioManager.inst.PlayAt(sfxPressed, Vector3.zero, false, 0.272381f, 1, 0, null);
	}
	
	void UpdateText(){
		if(!string.IsNullOrEmpty(labelLookup)){
			textMesh.text = GameController.localisationData.GetLocalisedText(labelLookup);
		}
	}
}
