/*
 * Does nothing on entry; calls GameController.LoadLevelShow on every update while the state is
 * active.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Level")]
	public class AsyncSwapToLevel : FsmStateAction
	{
		public override void OnEnter()
		{
		}

		public override void OnUpdate()
		{
			GameController.Instance.LoadLevelShow();
		}
	}
}
