/*
 * Reads CollisionDetector.CollisionHappened, stores it in store and sends trueEvent or falseEvent
 * to match, once on entry or every frame when everyFrame is set.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	public class CheckCollisionDetector : FsmStateAction
	{
		public FsmEvent trueEvent;

		public FsmEvent falseEvent;

		[UIHint(UIHint.Variable)]
		public FsmBool store;

		public bool everyFrame;

		public CollisionDetector collisionDetector;

		public override void Reset()
		{
			trueEvent = null;
			falseEvent = null;
			store = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoHasCollided();
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoHasCollided();
		}

		private void DoHasCollided()
		{
			// An event is sent on each check, so with everyFrame the matching event fires every
			// frame.
			bool collisionHappened = collisionDetector.CollisionHappened;
			store.Value = collisionHappened;
			base.Fsm.Event(collisionHappened ? trueEvent : falseEvent);
		}
	}
}
