/*
 * Wires a puzzle for completion: it sets the current puzzle meta's complete listener, then injects
 * the interactive object into the shape detector.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Level")]
	public class InjectTKInteractiveIntoDetector : FsmStateAction
	{
		public ShapeTargetsComplete targetListener;

		public TKShapeDetector targetTKShapeDetector;

		public TKInterativeObject targetTKInteractiveObject;

		public bool ActOnlyIfPuzzleWasJumpedTo;

		public override void OnEnter()
		{
			// With ActOnlyIfPuzzleWasJumpedTo set, puzzles reached in sequence are left untouched.
			if (ActOnlyIfPuzzleWasJumpedTo && GameController.Instance.LevelController.IsPuzzleInSequence)
			{
				Finish();
				return;
			}
			// These checks only log an error; the method carries on to the assignments either way.
			if (targetListener == null)
			{
				Debug.LogError("InjectTKInteractiveIntoDetector: Target Listener is Null!");
			}
			if (targetTKShapeDetector == null)
			{
				Debug.LogError("InjectTKInteractiveIntoDetector: Target Shape Detector is Null!");
			}
			if (targetTKInteractiveObject == null)
			{
				Debug.LogError("InjectTKInteractiveIntoDetector: Target Interactive Object is Null!");
			}
			GameController.Instance.LevelController.PuzzleMetaCurrent.completeListener = targetListener;
			targetTKShapeDetector.InjectTKShape(targetTKInteractiveObject);
			Finish();
		}

		public override void OnUpdate()
		{
		}
	}
}
