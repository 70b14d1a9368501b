/*
 * Calls LevelController.OnPuzzleComplete with the deactivateListeners flag, then finishes in the
 * same frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("LevelController")]
	public class SetPuzzleComplete : FsmStateAction
	{
		public bool deactivateListeners = false;

		public override void OnEnter() {
			GameController.Instance.LevelController.OnPuzzleComplete(deactivateListeners);
			Finish();
		}
	}
}
