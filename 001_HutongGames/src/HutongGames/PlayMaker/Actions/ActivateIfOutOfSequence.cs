/*
 * Sets target's active state only when the current puzzle is not in sequence; either way it
 * finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	public class ActivateIfOutOfSequence : FsmStateAction
	{
		public GameObject target;

		public bool active = true;

		public override void OnEnter()
		{
			if (GameController.Instance.LevelController.IsPuzzleInSequence)
			{
				Finish();
				return;
			}
			if (target != null)
			{
				target.SetActive(active);
			}
			Finish();
		}
	}
}
