/*
 * PlayMaker action that drives the owner's KeyPoseAnimator to the chosen pose index, and can stay
 * in the state until the animator calls back on completion.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory(ActionCategory.Animation)]
	public class KeyPoseAnimatorSetIndex : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;
		[RequiredField]
		public FsmInt keyPoseIndex;
		public bool finishOnAnimationComplete = false;
		public bool setRigidbodiesAsKinematicOnAnimate = false;

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			KeyPoseAnimator anim = go.GetComponent<KeyPoseAnimator>();
			if (anim == null) {
				return;
			}
			anim.OnAnimationComplete = OnAnimationComplete;
			anim.setRigidbodiesAsKinematicOnAnimate = setRigidbodiesAsKinematicOnAnimate;
			bool animationComplete = anim.AnimateToPose(keyPoseIndex.Value);

			// Stays active only when waiting is requested and AnimateToPose returned true;
			// OnAnimationComplete then calls Finish later.
			if (!finishOnAnimationComplete || !animationComplete) {
				Finish();
			}
		}

		void OnAnimationComplete(int index) {
			if (finishOnAnimationComplete) {
				Finish();
			}
		}
	}
}
