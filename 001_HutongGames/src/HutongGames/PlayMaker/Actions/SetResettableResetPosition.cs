/*
 * Moves a Resettable's stored reset point to the target transform's position. It can be limited to
 * the case where the puzzle was not reached in sequence.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Resettable")]
	public class SetResettableResetPosition : FsmStateAction
	{
		public Resettable resettable;
		public Transform transform;
		public bool ActOnlyIfPuzzleWasJumpedTo = false;
		public bool HackAlignToIdentity = false;

		public override void OnEnter()
		{
			if (ActOnlyIfPuzzleWasJumpedTo)
			{
				if (GameController.Instance.LevelController.IsPuzzleInSequence)
				{
					Finish();
					return;
				}
			}

			// The world position is converted into the resettable's parent space to match a local
			// position.
			resettable.resetLocalPosition = resettable.transform.parent.InverseTransformPoint(transform.position);
			if (HackAlignToIdentity) {
				resettable.resetLocalRotation = Quaternion.identity;
			}
			Finish();
		}
	}
}
