/*
 * Increments GameController's PuzzleIndex by one and finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("LevelController")]
	public class NextPuzzleIndex : FsmStateAction
	{
		public override void OnEnter()
		{
			GameController.Instance.PuzzleIndex++;
			Finish();
		}
	}
}
