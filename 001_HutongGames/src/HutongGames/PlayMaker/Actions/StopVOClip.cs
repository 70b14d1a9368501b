/*
 * Stops voice-over playback through LevelController.VOStop and finishes in the same frame, so the
 * state moves on immediately.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Audio)] 
	[Tooltip("Stop the VO")] 
	public class StopVOClip : FsmStateAction
	{
		public StopVOClip()
		{}
		
		public override void OnEnter() {
			LevelController levelController = GameController.Instance.LevelController;
			levelController.VOStop();
			Finish();
		}
	}
}
