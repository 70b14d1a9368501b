// Stand-in for PlayMaker's CallMethod action (calls a named method on a behaviour).
using System;

namespace HutongGames.PlayMaker.Actions
{
	public class CallMethod : FsmStateAction
	{
		public FsmObject behaviour;
		public FsmString methodName;
		public FsmVar[] parameters;
		public FsmVar storeResult;
		public bool everyFrame;

		public override void OnEnter() { throw new NotImplementedException(); }
		public override void OnUpdate() { throw new NotImplementedException(); }
	}
}
