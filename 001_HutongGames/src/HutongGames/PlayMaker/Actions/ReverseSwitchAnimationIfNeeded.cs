/*
 * Finishes at once when switchRef is in its starting position; otherwise plays its triggered
 * animation and finishes in that animation's completion callback.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Character")]
	public class ReverseSwitchAnimationIfNeeded : FsmStateAction
	{
		public Switch switchRef;

		public override void OnEnter()
		{
			if (switchRef.IsInStartingPosition) {
				Finish();
			} else {
				switchRef.triggeredAnim.PlayLevelRootAnimation(true, delegate {
					Finish();
				});
			}
		}
	}
}
