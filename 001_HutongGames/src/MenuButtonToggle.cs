using UnityEngine;

/// <summary>
/// Toggles between multiple text values
/// On EventReceived, sends a string event to FSMDispatchTo
/// </summary>
[RequireComponent (typeof(EventReceiverInput))]
[RequireComponent (typeof(EventReceiverLanguageChange))]
[RequireComponent (typeof(EventReceiverEnableDisable))]
public class MenuButtonToggle : MenuButtonBase {
	
	public string[] toggleTextLookups;
	
	int currentToggleIndex = 0;
	public int CurrentToggleIndex{ 
		get{ 
			return currentToggleIndex;
		}
		set{ 
			currentToggleIndex = value;
			UpdateText();
		}
	}
	
	public string eventToDispatch; // when this button is pressed, dispatch event
	public PlayMakerFSM dispatchTo = null;
	
	protected override void Setup(){
		UpdateText();
	}
	
	protected override void OnEventTap()
	{
		base.OnEventTap();
		
		if(IsEnabled){
			
			// The event is sent before the index advances, so the FSM sees the press, not the new
			// text.
			dispatchTo.SendEvent(eventToDispatch);
			
			// Wraps to 0 past the last entry. toggleTextLookups must not be empty.
			currentToggleIndex ++;
			if(currentToggleIndex >= toggleTextLookups.Length){
				currentToggleIndex = 0;
			}
			UpdateText();
		}
	}
	
	protected override void OnEventLanguageChange(){
		UpdateText();
	}
	
	/// <summary>
	/// currentToggleIndex must stay within toggleTextLookups. The setter does not check it.
	/// </summary>
	void UpdateText(){
		textMesh.text = GameController.localisationData.GetLocalisedText(toggleTextLookups[currentToggleIndex]);
	}
}
