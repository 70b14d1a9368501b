/*
 * While the state is active, polls every frame for a press of the named input button or the given
 * mouse button, and sends sendEvent on any frame where either goes down.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Input)]
	[Tooltip("Sends an Event when a Mouse button or controller/keyboard button is pressed.")]
	public class ButtonOrMouseDown : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The name of the button. Set in the Unity Input Manager.")]
		public FsmString buttonName;

		[Tooltip("The ID of the mouse button")]
		public FsmInt mouseButtonID;

		[Tooltip("Event to send if the button is pressed.")]
		public FsmEvent sendEvent;

		[Tooltip("Set to True if the button is pressed.")]
		[UIHint(UIHint.Variable)]
		public FsmBool storeResult;

		public override void Reset()
		{
			buttonName = "Fire1";
			mouseButtonID = -1;
			sendEvent = null;
			storeResult = null;
		}

		public override void OnUpdate()
		{
			bool buttonDown = Input.GetButtonDown(buttonName.Value);
			bool mouseButtonDown = Input.GetMouseButtonDown(mouseButtonID.Value);
			if (buttonDown || mouseButtonDown)
			{
				base.Fsm.Event(sendEvent);
			}
			// Records only the named button's press, written every frame so it is false on frames
			// without a press.
			storeResult.Value = buttonDown;
		}
	}
}
