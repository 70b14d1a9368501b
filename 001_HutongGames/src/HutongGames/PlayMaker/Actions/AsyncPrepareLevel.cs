/*
 * Asks GameController to load the level named by puzzleSetIndex, then finishes immediately.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Level")]
	public class AsyncPrepareLevel : FsmStateAction
	{
		public string puzzleSetIndex;

		public override void OnEnter()
		{
			GameController.Instance.LoadLevel(puzzleSetIndex);
			Finish();
		}
	}
}
