/*
 * Copies TK power flags and tuning values onto the PlayerController. Any field left as None is
 * skipped, so the player keeps its current value for that setting.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Character")]
	public class SetTKPowers : FsmStateAction
	{
		[UIHint(UIHint.FsmBool)]
		public FsmBool setTKAllowed;

		[UIHint(UIHint.FsmBool)]
		public FsmBool setTKThrowAllowed;

		[UIHint(UIHint.FsmBool)]
		public FsmBool setTKLiftHeavyAllowed;

		[UIHint(UIHint.FsmFloat)]
		public FsmFloat TKThrowForce;

		[UIHint(UIHint.FsmBool)]
		public FsmBool setTKZDepthAllowed;

		
		[UIHint(UIHint.FsmFloat)]
		public FsmFloat kTKRange;

		[UIHint(UIHint.FsmFloat)]
		public FsmFloat setTKMaxDistance;

		/// <summary>
		/// The three float fields start bound to a variable with no name, so they count as None
		/// until one is chosen. The bool fields are not reset here.
		/// </summary>
		public override void Reset() {
			kTKRange = new FsmFloat();
			kTKRange.UseVariable = true;
			setTKMaxDistance = new FsmFloat();
			setTKMaxDistance.UseVariable = true;
			TKThrowForce = new FsmFloat();
			TKThrowForce.UseVariable = true;
		}

		public override void OnEnter()
		{
			PlayerController player = GameController.Instance.PlayerController;
			// Each IsNone check makes that setting optional; only fields given a value or variable
			// reach the player.
			if (!setTKAllowed.IsNone) {
				player.powerTKAllowed = setTKAllowed.Value;
			}
			if (!setTKThrowAllowed.IsNone) {
				player.powerTKThrowAllowed = setTKThrowAllowed.Value;
			}
			if (!setTKLiftHeavyAllowed.IsNone) {
				player.powerTKHeavyPickupAllowed = setTKLiftHeavyAllowed.Value;
			}
			if (!TKThrowForce.IsNone) {
				player.kThrowForce = TKThrowForce.Value;
			}
			if (!setTKZDepthAllowed.IsNone) {
				player.powerTKZDepthAllowed = setTKZDepthAllowed.Value;
			}
			if (!kTKRange.IsNone) {
				player.kTKRange = kTKRange.Value;
			}
			if (!setTKMaxDistance.IsNone) {
				player.kTKMaxDistance = setTKMaxDistance.Value;
			}

			Finish();
		}
	}
}
