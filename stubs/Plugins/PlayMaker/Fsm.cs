// Stand-in for PlayMaker's state machine core (Fsm, FsmState, FsmEvent, FsmStateAction).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class FsmEvent
	{
		static readonly Dictionary<string, FsmEvent> events = new Dictionary<string, FsmEvent>();

		public FsmEvent(string name)
		{
			Name = name;
			if (!events.ContainsKey(name)) events[name] = this;
		}

		public string Name { get; private set; }

		public static FsmEvent GetFsmEvent(string name)
		{
			FsmEvent e;
			return events.TryGetValue(name, out e) ? e : new FsmEvent(name);
		}
	}

	public class FsmState
	{
		public FsmState(string name)
		{
			Name = name;
			Actions = new FsmStateAction[0];
		}

		public string Name { get; private set; }
		public FsmStateAction[] Actions { get; set; }
		public int ActiveActionIndex { get; internal set; }
	}

	public class Fsm
	{
		public Fsm() { Variables = new FsmVariables(); }

		public MonoBehaviour Owner { get; internal set; }
		public FsmVariables Variables { get; private set; }
		public FsmState ActiveState { get; internal set; }

		public void Event(FsmEvent fsmEvent) { throw new NotImplementedException(); }
		public void Event(string eventName) { throw new NotImplementedException(); }

		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
		{
			if (ownerDefault != null && ownerDefault.OwnerOption == OwnerDefaultOption.SpecifyGameObject)
				return ownerDefault.GameObject;
			return Owner == null ? null : Owner.gameObject;
		}
	}

	public abstract class FsmStateAction
	{
		public Fsm Fsm { get; internal set; }

		public virtual void Reset() {}
		public virtual void OnEnter() {}
		public virtual void OnUpdate() {}
		public virtual void OnExit() {}
		// Editor validation: null or empty means no error.
		public virtual string ErrorCheck() { return null; }

		public void Finish() { throw new NotImplementedException(); }
	}
}
