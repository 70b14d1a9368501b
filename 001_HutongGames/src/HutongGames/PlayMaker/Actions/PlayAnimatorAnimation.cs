/*
 * Plays an Animator state by name, forward from its start or backward from its end. It either
 * finishes at once or waits in OnUpdate until the state's normalized time leaves the 0 to 1 range.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Animation)]
	[Tooltip("Play a specific layer within an Animator Component")]
	public class PlayAnimatorAnimation : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The Animator Component")]
		public Animator animatorComponent;

		[RequiredField]
		[Tooltip("Name of the layer to play")]
		public string layerToPlay;

		[Tooltip("Whether to play the animation forward or in reverse")]
		public bool playForward;

		[Tooltip("Whether to fire the finish event when the animation completes")]
		public bool finishOnAnimComplete;

		/// <summary>
		/// Used only by OnUpdate, to read state info from this layer; playback itself passes layer
		/// -1.
		/// </summary>
		[Tooltip("The layer index in the animator (ONLY REQUIRED IF USING finishOnAnimComplete")]
		public int layerIndex;

		private int hashAnim;

		public override void Reset()
		{
			animatorComponent = null;
			layerToPlay = string.Empty;
			playForward = true;
			finishOnAnimComplete = false;
		}

		public override void OnEnter()
		{
			DoRunAnimation();
			if (!finishOnAnimComplete)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			AnimatorStateInfo currentAnimatorStateInfo = animatorComponent.GetCurrentAnimatorStateInfo(layerIndex);
			if (currentAnimatorStateInfo.IsName(layerToPlay))
			{
				// Forward playback ends when normalized time passes 1, reverse playback when it
				// drops below 0. Nothing finishes while another state is current on this layer.
				if (playForward && currentAnimatorStateInfo.normalizedTime > 1f)
				{
					Finish();
				}
				if (!playForward && currentAnimatorStateInfo.normalizedTime < 0f)
				{
					Finish();
				}
			}
		}

		public override void OnExit()
		{
		}

		private void DoRunAnimation()
		{
			if (!(animatorComponent == null))
			{
				hashAnim = Animator.StringToHash(layerToPlay);
				if (playForward)
				{
					animatorComponent.speed = 1f;
					animatorComponent.Play(hashAnim, -1, 0f);
				}
				else
				{
					// A negative speed runs the clip backwards, so it starts at normalized time 1.
					animatorComponent.speed = -1f;
					animatorComponent.Play(hashAnim, -1, 1f);
				}
			}
		}
	}
}
