/*
 * Hides the title sequence, activates the credits menu, starts the roll, and finishes without
 * waiting for it to end.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	public class ShowCredits : FsmStateAction
	{
		public override void OnEnter()
		{
			GameController.Instance.MenuTitleSequence.SetActive(false);
			GameController.Instance.MenuCredits.gameObject.SetActive(true);
			GameController.Instance.MenuCredits.RollCredits();
			Finish();
		}
	}
}
