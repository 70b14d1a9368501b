/*
 * Checks every frame while the state is active. Once LevelController reports that no VO is
 * playing, it finishes and sends finishEvent if one is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.StateMachine)] 
	[Tooltip("Delays a State from finishing until VO has stopped playing.")] 
	public class WaitForVO : FsmStateAction
	{
		public FsmEvent finishEvent;
		
		public WaitForVO()
		{}
		
		public override void Reset() {
			finishEvent = null;
		}
		
		public override void OnUpdate() {
			if (!GameController.Instance.LevelController.IsVOPlaying)
			{
				Finish();
				if (finishEvent != null)
					Fsm.Event(finishEvent);
			}
		}
	}
}
