/*
 * Calls LevelController.OnPuzzleTransitionNext and finishes in the same frame, without waiting.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("LevelController")]
	public class SetPuzzleTransitionNext : FsmStateAction
	{
		public override void OnEnter() {
			GameController.Instance.LevelController.OnPuzzleTransitionNext();
			Finish();
		}
	}
}
