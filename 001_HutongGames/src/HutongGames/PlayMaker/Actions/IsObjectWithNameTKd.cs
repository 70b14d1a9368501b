/*
 * Tests whether PlayerController.TKObject has the name given in name. It stores the result and
 * sends trueEvent or falseEvent, once on entry or every frame when everyFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	public class IsObjectWithNameTKd : FsmStateAction
	{
		/// <summary>
		/// A plain string set in the inspector, not an FSM variable.
		/// </summary>
		public string name;

		public FsmEvent trueEvent;

		public FsmEvent falseEvent;

		[UIHint(UIHint.Variable)]
		public FsmBool store;

		public bool everyFrame;

		public override void Reset()
		{
			trueEvent = null;
			falseEvent = null;
			store = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoIsKinematic();
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoIsKinematic();
		}

		/// <summary>
		/// Compares by name only, so any object with the same name counts.
		/// </summary>
		private void DoIsKinematic()
		{
			// When there is no TKObject the result stays false, so falseEvent is sent.
			bool flag = false;
			GameObject tKObject = GameController.Instance.PlayerController.TKObject;
			if (tKObject != null)
			{
				flag = name == tKObject.name;
			}
			store.Value = flag;
			base.Fsm.Event(flag ? trueEvent : falseEvent);
		}
	}
}
