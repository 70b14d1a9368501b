/*
 * Asks LevelController to refresh reset positions for resettables and then for clones, and
 * finishes immediately.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Resettable")]
	public class UpdateResettableResetPosition : FsmStateAction
	{
		public override void OnEnter()
		{
			GameController.Instance.LevelController.UpdateResettablesResetPositions();
			GameController.Instance.LevelController.UpdateCloneResetPositions();
			Finish();
		}
	}
}
