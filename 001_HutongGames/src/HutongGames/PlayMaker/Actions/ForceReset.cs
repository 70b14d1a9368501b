/*
 * Tells the level controller to force a reset, then finishes immediately.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Resettable")]
	public class ForceReset : FsmStateAction
	{
		public override void OnEnter()
		{
			GameController.Instance.LevelController.ForceReset();
			Finish();
		}
	}
}
