/*
 * Reports GameController.IsDemo through store and by sending trueEvent or falseEvent, once on
 * entry or every frame when everyFrame is set.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	public class IsDemo : FsmStateAction
	{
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
			DoIsDemo();
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoIsDemo();
		}

		private void DoIsDemo()
		{
			// Read again on each update while everyFrame keeps the action running.
			bool isDemo = GameController.Instance.IsDemo;
			store.Value = isDemo;
			base.Fsm.Event(isDemo ? trueEvent : falseEvent);
		}
	}
}
