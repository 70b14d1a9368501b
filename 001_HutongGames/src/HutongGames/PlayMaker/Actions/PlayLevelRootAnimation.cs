/*
 * Queues an animation clip on a LevelController track and decides when the action finishes: when
 * the clip completes, immediately, or, for Instant clips, possibly at the end of the frame. It can
 * also send a named event to GameController's VOFSM, either on entry or after the clip completes.
 */
using System.Collections;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Animation)]
	[Tooltip("Play a specific layer within an Animator Component")]
	public class PlayLevelRootAnimation : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Animation clip data")]
		public AnimationClip clipData;

		[RequiredField]
		public string track = "Track1";

		[Tooltip("Whether to reverse the animation")]
		public bool reverse;

		[Tooltip("Animation type")]
		public LevelController.ANType animationType;

		[Tooltip("If all other animations on this layer ")]
		public bool playImmediately;

		[Tooltip("Whether to fire the finish event when the animation completes")]
		public bool finishOnAnimComplete;

		public bool HACK_SkipIfInSequence;

		[Tooltip("Optional parameter - event to dispatch to current VOFSM after completion")]
		public string eventToVOFSM = string.Empty;

		public float delay;

		public override void Reset()
		{
			track = "Track1";
			clipData = null;
			reverse = false;
			animationType = LevelController.ANType.Sequence;
			playImmediately = false;
			finishOnAnimComplete = false;
			eventToVOFSM = string.Empty;
		}

		public override void OnEnter()
		{
			// With HACK_SkipIfInSequence set, nothing is queued while the puzzle is in sequence.
			if (HACK_SkipIfInSequence && GameController.Instance.LevelController.IsPuzzleInSequence)
			{
				Finish();
				return;
			}
			LevelController levelController = GameController.Instance.LevelController;
			// OnAnimationComplete is passed as the completion callback, so Finish is also reached
			// when the clip completes.
			levelController.ANQueueClip(track, clipData, playImmediately, reverse, animationType, delay, OnAnimationComplete);
			if (!finishOnAnimComplete)
			{
				if (eventToVOFSM != string.Empty)
				{
					GameController.Instance.VOFSM.SendEvent(eventToVOFSM);
				}
				if (animationType != LevelController.ANType.Instant)
				{
					Finish();
				}
				else
				{
					// For Instant clips, if the very next action in this state is another Instant
					// PlayLevelRootAnimation, this one finishes now. Otherwise finishing waits for
					// the end of the frame, through a coroutine on the FSM owner.
					bool flag = true;
					int num = base.Fsm.ActiveState.ActiveActionIndex + 1;
					FsmStateAction[] actions = base.Fsm.ActiveState.Actions;
					if (num < actions.Length)
					{
						PlayLevelRootAnimation playLevelRootAnimation = actions[num] as PlayLevelRootAnimation;
						if (playLevelRootAnimation != null && playLevelRootAnimation.animationType == LevelController.ANType.Instant)
						{
							flag = false;
						}
					}
					if (flag)
					{
						base.Fsm.Owner.StartCoroutine(WaitForFrame());
					}
					else
					{
						Finish();
					}
				}
			}
		}

		private IEnumerator WaitForFrame()
		{
			yield return new WaitForEndOfFrame();
			Finish();
		}

		private void OnAnimationComplete()
		{
			// When finishOnAnimComplete is off, the event was already sent on entry, so it is not
			// sent again here.
			if (finishOnAnimComplete && eventToVOFSM != string.Empty)
			{
				GameController.Instance.VOFSM.SendEvent(eventToVOFSM);
			}
			Finish();
		}

		public override string ErrorCheck()
		{
			return (!(clipData == null)) ? null : "Clip cannot be null";
		}
	}
}
