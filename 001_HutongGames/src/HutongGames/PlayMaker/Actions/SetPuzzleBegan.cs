/*
 * PlayMaker action that packs the puzzle index, optional look-at receiver and required completion
 * listener into a PuzzleMeta, passes it to LevelController.OnPuzzleBegan and finishes immediately.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("LevelController")]
	public class SetPuzzleBegan : FsmStateAction
	{
		[RequiredField]
		public ShapeTargetsComplete completeListener;
		public int puzzleIndex = 0; // optional
		public LookAtReceiver puzzleLookAtReceiver = null; // optional

		public override void OnEnter() {
			LevelController.PuzzleMeta meta = new LevelController.PuzzleMeta();
			meta.puzzleIndex = puzzleIndex;
			meta.puzzleLookAtReceiver = puzzleLookAtReceiver;
			meta.completeListener = completeListener;
			GameController.Instance.LevelController.OnPuzzleBegan(meta);
			Finish();
		}
	}
}
