/*
 * Clears the tutorial image through GameController.TutorialDisplay on entry and finishes at once;
 * ErrorCheck never reports a problem.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.GUI)]
	[Tooltip("Clear the Tutorial Image")]
	public class ClearTutorialImage : FsmStateAction
	{
		public override void Reset()
		{
		}

		public override void OnEnter()
		{
			GameController.TutorialDisplay.ClearTutorial();
			Finish();
		}

		public override string ErrorCheck()
		{
			return string.Empty;
		}
	}
}
